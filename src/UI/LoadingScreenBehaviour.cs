/*
 * Runs the startup loading screen: it blocks the backstack, moves a slider from 0.15 to 1 over two
 * seconds and waits for a LoadedPlayerModelEvent. A successful event lets the screen close once
 * the slider is full, popping itself, unblocking the backstack and starting the tutorial if one is
 * showing. A failed event shows a disconnect or wrong-version caption and, after ten unscaled
 * seconds of pulsing the progress bar, asks the startup manager to log in again and restarts the
 * animation.
 */
using System;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI
{
    public class LoadingScreenBehaviour : BackstackHandlerBehaviour
    {
        private const float LOADING_DURATION = 2.0f;
        private const float LOADING_FIRST_TIME = 0.15f;
        private const float RELOAD_TIME = 10.0f;
        public Image ProgressbarImage;
        public Text Caption;
        public Text AccountIDText;
        public Slider LoadingSlider;

        private UiService _uiService;
        private StartupManager _startupManager;
        private LocalizationService _localizationService;
        private EventService _eventService;
        private TutorialService _tutorialService;

        private SubscriptionHolder _subscriptions;
        private IBackendClient _backendClient;

        private float _loadingTimer;
        private float _reloadTimer;
        private bool _hasLoaded;

        [Inject]
        public void Inject(EventService eventService, UiService uiService, StartupManager startupManager,
            LocalizationService localizationService, TutorialService tutorialService, IBackendClient backendClient)
        {
            _uiService = uiService;
            _startupManager = startupManager;
            _localizationService = localizationService;
            _eventService = eventService;
            _tutorialService = tutorialService;
            _backendClient = backendClient;
            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<LoadedPlayerModelEvent>(handleLoadedPlayerModel);
        }

        public void Start()
        {
            start();
        }

        public void ShowAccountID()
        {
            var id = _backendClient.GetAccountID();
            if (!string.IsNullOrEmpty(id))
            {
                AccountIDText.text = "Account ID: " + _backendClient.GetAccountID();
            }
        }
        
        private void start()
        {
            // start also runs on every reload, so each retry blocks the backstack again and
            // restarts the slider from 0.15.
            _uiService.BlockBackstack(true);
            _loadingTimer = LOADING_DURATION;
            LoadingSlider.value = LOADING_FIRST_TIME;
            Caption.text = _localizationService.Localize("loading-connecting");
            AccountIDText.text = string.Empty;
        }

        private void disconnect(string error)
        {
            // The exact error text picks the caption; any other error, including an empty one,
            // gets the generic disconnect caption.
            if (error == "Wrong version")
            {
                Caption.text = _localizationService.Localize("loading-wrong-version");
            }
            else
            {
                Caption.text = _localizationService.Localize("loading-disconnect");
            }

            _reloadTimer = RELOAD_TIME;
        }

        private void reload()
        {
            _startupManager.StartLogin();
            start();
        }

        private void Update()
        {
            updateLoadingTimer();
            updateReloadTimer();
        }

        private void updateLoadingTimer()
        {
            if (_loadingTimer > 0)
            {
                _loadingTimer -= Time.deltaTime;
                // The lerp fraction goes from 0 to 1 as the timer counts down; with 0.5 s left it
                // is 1 - 0.25 = 0.75, giving 0.15 + 0.85 * 0.75 = 0.7875.
                LoadingSlider.value = Mathf.Lerp(LOADING_FIRST_TIME, 1f, 1 - _loadingTimer / LOADING_DURATION);
                if (_loadingTimer <= 0)
                {
                    // Snapping to zero sends later frames to the else branch, so closing can
                    // happen only after the bar has filled.
                    _loadingTimer = 0;
                }
            }
            else if (_hasLoaded)
            {
                close();
            }
        }

        private void updateReloadTimer()
        {
            if (_reloadTimer > 0)
            {
                var color = ProgressbarImage.color;
                // The alpha swings between 0.1 and 0.9 with the cosine of four times the remaining
                // seconds; at 10 s left cos(40) is about -0.67, giving an alpha near 0.23.
                color.a = Mathf.Lerp(0.1f, 0.9f, (Mathf.Cos(_reloadTimer * 4) + 1) / 2);
                ProgressbarImage.color = color;
                LoadingSlider.value = 1.0f;
                // Unscaled time keeps the retry countdown running whatever the time scale is.
                _reloadTimer -= Time.unscaledDeltaTime;
                if (_reloadTimer <= 0)
                {
                    _reloadTimer = 0;
                    // When the countdown ends the login starts again and the slider, caption and
                    // account text return to their starting state.
                    reload();
                }
            }
        }

        private bool handleLoadedPlayerModel(LoadedPlayerModelEvent e)
        {
            if (e.Error == null)
            {
                _hasLoaded = true;
            }
            else
            {
                Debug.LogWarning("No connection!\n" + e.Error + "\nRetrying in " + RELOAD_TIME + " seconds");
                disconnect(e.Error);
            }

            return true;
        }

        private void close()
        {
            _uiService.PopBackstack();
            _uiService.BlockBackstack(false);            

            if (_tutorialService.Showing)
            {
                _eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.Start));
            }
        }
    }
}
