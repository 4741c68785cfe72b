/*
 * A backstack screen holding title and description text references; its back button handler pops
 * the top entry from the injected UI service's backstack.
 */
using Assets.Scripts.Services;
using Zenject;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class HoverMessageBehaviour : BackstackHandlerBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;

        private UiService _uiService;
        private GameModelService _gameModelService;
        private TimeService _timeService;

        [Inject]
        public void Inject(UiService uiService)
        {
            _uiService = uiService;
        }

        public void HandleBackButtonClick()
        {
            _uiService.PopBackstack();
        }
    }
}
