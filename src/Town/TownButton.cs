/*
 * Drives a tappable town building sprite that blinks, opens a main UI menu when tapped and takes
 * part in the tutorial. EventService events drive its state: closing a menu restarts the blink,
 * battle start hides it, tapping this button opens the menu for its Type and hides it, and tapping
 * another TownButton hides it too. Update shows the image again each time the GameTimer expires
 * and re-arms it. While the tutorial highlights buttons, _changableRenderEnable is false, and the
 * show/hide helpers then leave the renderer and collider alone.
 */
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.UI;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Town
{
    public class TownButton : MonoBehaviour
    {
        public ETownButtonType Type;

        // default values
        private const float BLINK_DEFAULT_TIME = 30f;
        /// <summary>
        /// Delay in seconds after a reset before the first blink.
        /// </summary>
        private const float BLINK_ON_ENTER_TOWN_DELAY = 1f;

        // Injected
        private TimeService _timeService;
        private GameModelService _gameModelService;
        private EventService _eventService;
        private SubscriptionHolder _subscriptions;
        private MainUiBehaviour _mainUI;
        private TutorialService _tutorialService;

        // cached
        private Animator _animator;
        private BoxCollider2D _collider;
        private SpriteRenderer _renderer;
        private GameTimer _timer;
        /// <summary>
        /// True while the tutorial waits for this button to be tapped. loadSprite then picks the
        /// tutorial sprite folder.
        /// </summary>
        private bool _waitingClick;

        // from parameters
        private string _blinkAnimation;
        private float _blinkTime;

        // settings
        private bool _changableRenderEnable = true;
        /// <summary>
        /// Becomes part of the Tower sprite path. TowerSpriteChangeEvent replaces it.
        /// </summary>
        private int _towerSpriteIndex = 1;


        [Inject]
        public void Inject(
            GameModelService gameModelService,
            EventService eventService,
            MainUiBehaviour mainUI,
            TimeService timeService,
            TutorialService tutorialService)
        {
            _timeService = timeService;
            _mainUI = mainUI;
            _gameModelService = gameModelService;
            _eventService = eventService;
            _tutorialService = tutorialService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<TowerSpriteChangeEvent>(handleRebuildTower);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
            _subscriptions.Subscribe<ObjectTouchedEvent>(handleObjectTouched);
            _subscriptions.Subscribe<UiMenuClosedEvent>(handleMenuClosed);
            _subscriptions.Subscribe<TutorialStatusEvent>(handleTutorialStatus);

            // _blinkTime is set only here. With the default of 30, Update re-arms the timer every
            // 33 s.
            _blinkTime = BLINK_DEFAULT_TIME;
            _blinkAnimation = "ButtonAnimation";
        }

        public void Awake()
        {
            _renderer = GetComponent<SpriteRenderer>();
            _collider = GetComponent<BoxCollider2D>();
            _animator = GetComponent<Animator>();

            // resetBlinkSettings and the tutorial check use injected services, so Inject must have
            // run before Awake.
            resetBlinkSettings();
            // While a tutorial is showing, the blink animation is not started here. The reset
            // timer can still start it later.
            if (!_tutorialService.Showing)
            {
                enableImage();
            }
        }

        public void Update()
        {
            // Each expiry plays the blink and re-arms the timer for _blinkTime + 3 seconds, for
            // example 30 + 3 = 33 s.
            if (_timer != null && _timer.Update())
            {
                enableImage();
                _timer = new GameTimer(_timeService, _blinkTime + 3);
            }
        }

        private bool handleMenuClosed(UiMenuClosedEvent e)
        {
            resetBlinkSettings();
            return true;
        }

        private bool handleTutorialStatus(TutorialStatusEvent e)
        {
            switch (e.Status)
            {
                case ETutorialStatus.Start:
                    // Show current button
                    if (Type != ETownButtonType.Tower)
                    {
                        // Tower buttons keep their sprite. The other buttons reload theirs using
                        // the current waiting flag.
                        loadSprite(_waitingClick);
                    }
                    break;
                case ETutorialStatus.ShowTownButton:
                    // Locks rendering. Only the button whose GameObject name equals e.TownButton
                    // stays visible and tappable, and it shows its tutorial sprite.
                    _changableRenderEnable = false;
                    var waiting = e.TownButton == name;
                    _waitingClick = waiting;
                    _renderer.enabled = waiting;

                    // The collider is optional here, so its absence is tolerated.
                    if (_collider)
                    {
                        _collider.enabled = waiting;
                    }
                    loadSprite(true);
                    _animator.Play("ButtonTutorialSelected");
                    break;
                // Unlocks rendering, stops waiting, restores the default sprite and restarts the
                // blink cycle.
                case ETutorialStatus.HideTownButton:
                    _changableRenderEnable = true;
                    _waitingClick = false;
                    loadSprite();
                    _animator.Play(_blinkAnimation);
                    resetBlinkSettings();
                    break;
                    // disableImage hides the button and clears the timer. resetBlinkSettings then
                    // turns the renderer and collider back on, fully transparent, with a 1 s
                    // timer.
                    case ETutorialStatus.Finish:
                    _changableRenderEnable = true;
                    disableImage();
                    resetBlinkSettings();
                    break;
            }
            return true;
        }


        private bool handleRebuildTower(TowerSpriteChangeEvent e)
        {
            // A button still waiting for a tutorial tap keeps the tutorial sprite.
            _towerSpriteIndex = e.NewSpriteIndex;
            loadSprite(_waitingClick);
            return true;
        }
        
        private bool handleObjectTouched(ObjectTouchedEvent e)
        {
            // Esc from UI
            if (e.UiTouched)
            {
                // A tap on UI hides only the sprite. Passing false leaves the collider on, so the
                // button can still be tapped.
                disableImage(false);
                return true;
            }
            if (e.Object == null)
            {
                return true;
            }
            if (e.Object == gameObject)
            {
                // The tap is ignored unless the tutorial allows this sprite, which it checks by
                // GameObject name.
                if (_tutorialService.CanPressSprite(gameObject.name))
                {
                    switch (Type)
                    {
                        case ETownButtonType.Barracks:
                            _mainUI.HandleRoosterButtonClick();
                            break;
                        case ETownButtonType.Camp:
                            _mainUI.HandleCampButtonClick();
                            break;
                        case ETownButtonType.Tower:
                            _mainUI.HandleTowerMenuButtonClick();
                            break;
                    }
                    // Tells the tutorial which sprite was tapped, by name, then hides the button
                    // and stops its blink timer.
                    _eventService.SendMessage(new TutorialButtonEvent(ETutorialClickType.Sprite, name));
                    disableImage();
                }
            }
            else
            {
                // Click on other button
                var button = e.Object.GetComponent<TownButton>();
                // Only taps on another TownButton hide this one. Taps on other objects change
                // nothing.
                if (button != null)
                {
                    disableImage();
                }
            }
            return true;
        }

        private bool handleBattleStateChange(BattleStateChangeEvent e)
        {
            switch (e.State)
            {
                // Only Started is handled. Other battle states leave the button as it is.
                case Services.Events.EBattleState.Started:
                    disableImage();
                    break;
            }
            return true;
        }

        private bool loadSprite(bool waitingClick = false)
        {
            // Enum names become folder names. Tower, index 2, not waiting gives
            // "TownButtons/Default/Tower/2"; Camp while waiting gives "TownButtons/Tutorial/Camp".
            var path = "TownButtons/" + (waitingClick ? "Tutorial/" : "Default/") + Type + (Type == ETownButtonType.Tower ? "/" + _towerSpriteIndex : "");
            // Resources.Load returns null when no asset exists at the path, which leaves the
            // renderer without a sprite.
            GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(path);
            return true;
        }

        private void enableImage()
        {
            // While rendering is locked by the tutorial, the blink is not played.
            if (!_changableRenderEnable)
            {
                return;
            }
            _animator.Play(_blinkAnimation);
            _renderer.enabled = true;
        }

        private void disableImage(bool collider = true)
        {
            // The timer is cleared even while locked, so blinking stops until the next reset.
            _timer = null;
            if (!_changableRenderEnable)
            {
                return;
            }
            _renderer.enabled = false;
            if (collider)
            {
                _collider.enabled = false;
            }
        }

        private void resetBlinkSettings()
        {
            // The timer is set before the lock check, so it runs even while locked. enableImage
            // then does nothing until rendering is unlocked.
            _timer = new GameTimer(_timeService, BLINK_ON_ENTER_TOWN_DELAY);
            if (!_changableRenderEnable)
            {
                return;
            }
            _renderer.enabled = true;
            _collider.enabled = true;
            // The renderer and collider are on, but the colour is white with alpha 0, so the
            // sprite is invisible until its colour changes.
            _renderer.color = new Color(1, 1, 1, 0);
        }
    }
}
