/*
 * At Start, replaces the attached Text's content with the localization service's result, using the
 * authored text as the key; the service must be injected before Start.
 */
using Assets.Scripts.Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(Text))]
    public class LocalizableTextBehaviour : MonoBehaviour
    {
        private LocalizationService _localizationService;

        [Inject]
        public void Inject(LocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        public void Start()
        {
            var text = GetComponent<Text>();
            text.text = _localizationService.Localize(text.text);
        }
    }
}
