/*
 * Drives the in-battle HUD from event-service messages. A battle start builds one banner per wave,
 * shows the health panel and starts a countdown; a WaveDestroyedEvent moves the banners on; tower
 * health goes to HealthPanel; tutorial status decides whether the pause button may show. The
 * tactical pause toggles TimeService.Active, and while paused Update pulses the pause button's
 * size. The pause menu swaps between ThreeButtons, the menu and the leave confirmation. The
 * countdown ticks only while TimeService is active, and when it expires it asks the wave
 * controller to stop the battle.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Controllers;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class BattlePanelBehaviour : MonoBehaviour
    {
        public GameObject CountdownTimer;
        public GameObject BannerGroup;
        public BattleBannerBehaviour BannerPrefab;
        public Text CountdownTimerText;
        public HealthPanelBehaviour HealthPanel;
        public Image PauseBack;
        public Image PauseButton;
        public Sprite PauseBackUn;
        public Sprite PauseBackPause;
        public Sprite Pause;
        public Sprite Unpause;
        public Image MenuButton;
        public GameObject MenuObject;
        public GameObject PauseText;
        public GameObject LeaveWindowObject;
        public GameObject ThreeButtons;

        private const float PAUSE_ANIMATION = 0.8f;
        private const float WAVE_TIME = 600f; // 10 min

        private ExternalPrefabFactory _externalPrefabFactory;
        private SubscriptionHolder _subscriptions;
        private TimeService _timeService;
        private WavesControllerBehaviour _waveController;
        private EventService _eventService;
        private TutorialService _tutorialService;
        private SoundManager _soundManager;
        private RectTransform _backPauseRect;
        /// <summary>
        /// Banner i stands for wave i + 1, so the list order must match the wave order given to
        /// initBanners.
        /// </summary>
        private List<BattleBannerBehaviour> _banners = new List<BattleBannerBehaviour>();
        /// <summary>
        /// Pulse state for the pause background: _animationProgress is the lerp parameter of the
        /// current half, and _direction is true while the background grows.
        /// </summary>
        private float _animationProgress;
        private bool _direction;
        private Vector2 _rememberPauseBackSize;
        private bool _pause;
        /// <summary>
        /// _wave is 1-based; 0 means no battle.
        /// </summary>
        private int _wave;
        private int _wavesCount;
        private GameTimer _countdownTimer;
        private bool _battleStarted;

        [Inject]
        public void Inject(SoundManager soundManager, EventService eventService, ExternalPrefabFactory externalPrefabFactory, TimeService timeService, WavesControllerBehaviour waveController, TutorialService tutorialService)
        {
            _soundManager = soundManager;
            _externalPrefabFactory = externalPrefabFactory;
            _timeService = timeService;
            _waveController = waveController;
            _eventService = eventService;
            _tutorialService = tutorialService;
            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<WaveDestroyedEvent>(handleWaveDestroyed);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
            _subscriptions.Subscribe<TowerHealthChangedEvent>(handleTowerHealthChanged);
            _subscriptions.Subscribe<TutorialStatusEvent>(handleTutorialStatusChanged);
            HealthPanel.gameObject.SetActive(false);
            CountdownTimer.SetActive(false);
            _backPauseRect = PauseBack.GetComponent<RectTransform>();
            _rememberPauseBackSize = _backPauseRect.sizeDelta;
            // _battleStarted is still false when Inject runs, so this call always hides the pause
            // button; it reappears when a battle starts.
            setVisiblePauseButton(_tutorialService.CanUseTacticalPause());
        }

        public void PauseButtonPressed()
        {
            _pause = !_pause;
            _timeService.Active = !_pause;
            // A pause restarts the pulse from 80% of full size; an unpause, where no pulse runs,
            // gives the button back its full size.
            _backPauseRect.sizeDelta = _pause ? _rememberPauseBackSize * PAUSE_ANIMATION : _rememberPauseBackSize;
            // Restarts the pulse in its growing half. Update animates only while _pause is set.
            _direction = true;
            _animationProgress = 0f;
            PauseButton.sprite = _pause ? Unpause : Pause;
            PauseBack.sprite = _pause ? PauseBackUn : PauseBackPause;
            MenuButton.gameObject.SetActive(_pause);
            PauseText.SetActive(_pause);
            _eventService.SendMessage(new TacticalPauseEvent(_pause));
            _soundManager.SoundPlayByType("Button_4");
        }

        public void MenuButtonPressed()
        {
            ThreeButtons.SetActive(true);
            PauseBack.gameObject.SetActive(false);
            MenuButton.gameObject.SetActive(false);
            MenuObject.SetActive(true);
            _soundManager.SoundPlayByType("Button_4");
        }

        public void BackButtonPressed()
        {
            ThreeButtons.SetActive(false);
            // The menu is reachable only while paused, so the game stays paused here. The pause
            // button comes back only if the tutorial allows tactical pause.
            if (_tutorialService.CanUseTacticalPause())
            {
                PauseBack.gameObject.SetActive(true);
            }

            MenuButton.gameObject.SetActive(true);
            MenuObject.SetActive(false);
            _soundManager.SoundPlayByType("Button_4");
        }

        public void SettingsButtonPressed()
        {
        }

        public void NoButtonPressed()
        {
            _soundManager.SoundPlayByType("Button_4");
            ThreeButtons.SetActive(true);
            LeaveWindowObject.SetActive(false);
        }

        public void YesButtonPressed()
        {
            _soundManager.SoundPlayByType("Button_4");
            // The countdown is cleared first so it cannot call StopBattle after the player has
            // left. clearPauseMenu then unpauses time and broadcasts TacticalPauseEvent(false)
            // before the wave controller leaves the battle.
            CountdownTimerText.text = string.Empty;
            _countdownTimer = null;
            clearPauseMenu();
            _waveController.LeaveBattle();
            if (_tutorialService.Showing)
            {
                _eventService.SendMessage(new TutorialStatusEvent(ETutorialStatus.Break));
            }
        }

        public void LeaveButtonPressed()
        {
            _soundManager.SoundPlayByType("Button_4");
            ThreeButtons.SetActive(false);
            LeaveWindowObject.SetActive(true);
        }

        private void clearPauseMenu()
        {
            // With _pause forced to false, the ternaries below always pick the unpaused sprites.
            _pause = false;
            PauseButton.sprite = _pause ? Unpause : Pause;
            PauseBack.sprite = _pause ? PauseBackUn : PauseBackPause;
            _timeService.Active = !_pause;
            _eventService.SendMessage(new TacticalPauseEvent(_pause));
            ThreeButtons.SetActive(false);
            PauseBack.gameObject.SetActive(false);
            MenuButton.gameObject.SetActive(false);
            MenuObject.SetActive(false);
            LeaveWindowObject.SetActive(false);
            PauseText.SetActive(false);
        }

        private void initBanners(List<AI.EnemyWave> waves)
        {
            _wavesCount = waves.Count;
            for (var i = 0; i < _wavesCount; i++)
            {
                // Each banner is instantiated from BannerPrefab under BannerGroup at the prefab's
                // own position.
                FactoryDescription desc = FactoryDescriptionBuilder.Prototype(BannerPrefab.gameObject)
                    .Parent(BannerGroup)
                    .UseDefaultPrefabPosition()
                    .Build();
                GameObject bannerObject = _externalPrefabFactory.Create(desc);
                _banners.Add(bannerObject.GetComponent<BattleBannerBehaviour>());
            }
            for (var i = 0; i < _wavesCount; i++)
            {
                BattleBannerBehaviour banner = _banners[i];
                // The int overload of Random.Range excludes its upper bound, so each banner gets
                // Level 1, 2 or 3.
                banner.Level = UnityEngine.Random.Range(1, 4);
                banner.State = BattleWaveState.Idle;
            }
        }

        private void destroyBanners()
        {
            // Both the GameObject and the component are passed to Destroy, which takes effect at
            // the end of the frame. The list is replaced so stale references are dropped.
            foreach (var bannerBehaviour in _banners)
            {
                Destroy(bannerBehaviour.gameObject);
                Destroy(bannerBehaviour);
            }
            _banners = new List<BattleBannerBehaviour>();
            _wavesCount = 0;
        }

        /// <summary>
        /// Banners before wave index are Defeated, the one at index is Active, and later ones are
        /// Idle. Example with 4 waves and setWave(2): Defeated, Active, Idle, Idle. setWave(5)
        /// marks all four Defeated.
        /// </summary>
        private void setWave(int index)
        {
            _wave = index;
            for (var i = 0; i < _wavesCount; i++)
            {
                if (i + 1 > _wave)
                {
                    _banners[i].State = BattleWaveState.Idle;
                }
                else if (i + 1 == _wave)
                {
                    _banners[i].State = BattleWaveState.Active;
                }
                else
                {
                    _banners[i].State = BattleWaveState.Defeated;
                }
            }
        }

        private bool handleWaveDestroyed(WaveDestroyedEvent waveDestroyedEvent)
        {
            // This depends on the battle start having set _wave to 1; each destroyed wave moves
            // the Active banner one place.
            setWave(_wave + 1);
            return true;
        }

        private bool handleBattleStateChange(BattleStateChangeEvent battleStateChangeEvent)
        {
            switch (battleStateChangeEvent.State)
            {
                case EBattleState.Started:
                    _battleStarted = true;
                    destroyBanners();
                    initBanners(battleStateChangeEvent.Waves);
                    setWave(1);
                    HealthPanel.gameObject.SetActive(true);
                    CountdownTimer.SetActive(true);
                    _countdownTimer = new GameTimer(_timeService, WAVE_TIME);
                    if (_tutorialService.CanUseTacticalPause())
                    {
                        PauseBack.gameObject.SetActive(true);
                    }

                    break;
                // Any state other than Started ends the battle display. The countdown is dropped
                // so it cannot stop a battle that is no longer running.
                default:
                    _battleStarted = false;
                    _countdownTimer = null;
                    destroyBanners();
                    setWave(0);
                    HealthPanel.gameObject.SetActive(false);
                    CountdownTimer.SetActive(false);
                    PauseBack.gameObject.SetActive(false);
                    break;
            }

            return true;
        }

        private bool handleTowerHealthChanged(TowerHealthChangedEvent e)
        {
            HealthPanel.SetHealth(e.Health, e.MaxHealth, e.HealingValue);
            return true;
        }

        private bool handleTutorialStatusChanged(TutorialStatusEvent e)
        {
            setVisiblePauseButton(_tutorialService.CanUseTacticalPause());
            return true;
        }

        private void setVisiblePauseButton(bool visible)
        {
            // The button shows only when the tutorial allows it and a battle is running, so
            // tutorial changes between battles keep it hidden.
            PauseBack.gameObject.SetActive(visible && _battleStarted);
        }

        private void Update()
        {
            if (_pause)
            {
                if (_direction)
                {
                    Vector2 target = _rememberPauseBackSize;
                    Vector2 start = _rememberPauseBackSize * PAUSE_ANIMATION;
                    // Each half of the pulse lasts about one second of unscaled time, independent
                    // of Time.timeScale. Only x is compared, and Lerp clamps, so x reaches the
                    // target exactly. Example: a 100×50 background pulses between 80×40 and
                    // 100×50.
                    _animationProgress += Time.unscaledDeltaTime;
                    Vector2 progress = Vector2.Lerp(start, target, _animationProgress);

                    if (progress.x >= target.x)
                    {
                        progress = target;
                        _direction = false;
                        _animationProgress = 0f;
                    }

                    PauseBack.GetComponent<RectTransform>().sizeDelta = progress;
                }
                else
                {
                    Vector2 target = _rememberPauseBackSize * PAUSE_ANIMATION;
                    Vector2 start = _rememberPauseBackSize;
                    _animationProgress += Time.unscaledDeltaTime;
                    Vector2 progress = Vector2.Lerp(start, target, _animationProgress);

                    if (progress.x <= target.x)
                    {
                        progress = target;
                        _direction = true;
                        _animationProgress = 0f;
                    }

                    PauseBack.GetComponent<RectTransform>().sizeDelta = progress;
                }
            }

            // While TimeService is inactive, as during a tactical pause, the countdown neither
            // ticks nor redraws.
            if (!_timeService.Active)
            {
                return;
            }
            updateCountdownTimer();
        }

        private void updateCountdownTimer()
        {
            if (_countdownTimer != null)
            {
                // The cast truncates the time and the format pads to two digits, so 125.7 seconds
                // shows "02:05". The text is drawn before this frame's timer Update.
                int time = (int) _countdownTimer.GetCurrentTime();
                CountdownTimerText.text =
                    string.Format("{0:00}:{1:00}", time / 60,  time % 60);
                // When the timer reports completion, it is cleared at once so StopBattle is called
                // only one time.
                if (_countdownTimer.Update())
                {
                    _countdownTimer = null;
                    CountdownTimerText.text = string.Empty;
                    _waveController.StopBattle();
                }
            }
        }
    }
}
