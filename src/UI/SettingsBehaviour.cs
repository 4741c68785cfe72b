/*
 * Settings screen that loads the sound and music levels from the sound manager into two sliders,
 * writes slider changes back, shows the account ID and closes by popping the UI backstack.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Services;
using Zenject;

namespace Assets.Scripts.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class SettingsBehaviour : BackstackHandlerBehaviour
    {
        public Slider SoundSlider;
        public Slider MusicSlider;
        public Text AccountIDText;

        private UiService _uiService;
        private SoundManager _soundManager;
        private IBackendClient _backendClient;

        [Inject]
        public void Inject(UiService uiService, SoundManager soundManager, IBackendClient backendClient)
        {
            _uiService = uiService;
            _soundManager = soundManager;
            _backendClient = backendClient;
            // Called from injection, so the sliders and ID label are filled as soon as the
            // dependencies arrive.
            initialize();
        }

        public void HandleBackButtonClick()
        {
            _uiService.PopBackstack(null);
        }

        public void HandleSoundsSlider()
        {
            _soundManager.SetSoundSettingValue(SoundSlider.value);
        }

        public void HandleMusicSlider()
        {
            _soundManager.SetMusicSettingValue(MusicSlider.value);
        }

        private void initialize()
        {
            // Index 0 holds the sound level and index 1 the music level.
            float[] values = _soundManager.GetSettingsValues();
            SoundSlider.value = values[0];
            MusicSlider.value = values[1];
            string id = _backendClient.GetAccountID();
            // Without an ID the label keeps its scene text.
            if (!string.IsNullOrEmpty(id))
            {
                AccountIDText.text = "ID: " + id;
            }
        }
    }
}
