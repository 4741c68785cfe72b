/*
 * Shows a tutorial popup with the text from a TrainerMessageParams passed as the backstack
 * parameter, and pops itself from the backstack when closed. If Parameter is missing or of another
 * type, Start shows nothing.
 */
using Assets.Scripts.Services;
using Assets.Scripts.UI.Tutorial;
using Zenject;

namespace Assets.Scripts.UI
{
    public class TrainerMessageBehaviour : BackstackHandlerBehaviour
    {
        public TutorialPopupTextBehaviour PopupPanel;
        
        private UiService _uiService;
        private GameModelService _gameModelService;
        private TimeService _timeService;

        [Inject]
        public void Inject(UiService uiService)
        {
            _uiService = uiService;
        }

        private void Start()
        {
            var parameter = Parameter as TrainerMessageParams;
            if (parameter != null)
            {
                PopupPanel.Show(parameter.Text, string.Empty, false);
            }
        }

        public void HandleCloseButtonClick()
        {
            _uiService.PopBackstack();
        }
    }
}
