/*
 * Drives the main screen's buttons and resource counters through the event service. Button
 * handlers push a screen onto the UI backstack, most of them only when Level is zero, and announce
 * it with a UiMenuOpenedEvent, which hides the map, shop and settings buttons and sets the
 * resource bar from the event's flag. A UiMenuClosedEvent shows them all again, a battle start
 * hides them, and resource-change events update whichever counters carry a value. Subscriptions
 * made at injection are released in OnDestroy.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using Assets.Scripts.Utility;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.UI.TowerMenu;

namespace Assets.Scripts.UI
{
    public class MainUiBehaviour : MonoBehaviour
    {
        public GameObject ResourcesBar;
        public GameObject MapButton;
        public GameObject ShopButton;
        public GameObject SettingsButton;
        public Text GoldText;
        public Text FoodText;
        public Text ScrollsText;

        private SubscriptionHolder _subscriptions;

        private EventService _eventService;
        private SoundManager _soundManager;
        private UiService _uiService;
        private TutorialService _tutorialService;


        [Inject]
        public void Inject(SoundManager soundManager, EventService eventService, UiService uiService, TutorialService tutorialService)
        {
            _soundManager = soundManager;
            _eventService = eventService;
            _uiService = uiService;
            _tutorialService = tutorialService;
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
            _subscriptions.Subscribe<UiMenuClosedEvent>(handleUiMenuClosed);
            _subscriptions.Subscribe<UiMenuOpenedEvent>(handleUiMenuOpened);
            _subscriptions.Subscribe<UIMainResourcesChangeEvent>(handleUIMainResourcesChange);
        }


        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        public void HandleTowerMenuButtonClick()
        {
            // A tap is ignored unless the UI service's Level is 0, so tapping again while Level is
            // above 0 opens nothing.
            if (_uiService.Level == 0)
            {
                _uiService.AddToBackstack("TowerMenu\\Menu");
                _eventService.SendMessage(new UiMenuOpenedEvent());
            }
        }

        public void HandleCampButtonClick()
        {
            if (_uiService.Level == 0)
            {
                _uiService.AddToBackstack("Shop\\Shop");
                // The false argument to the event is the only difference from the tower menu's
                // announcement.
                _eventService.SendMessage(new UiMenuOpenedEvent(false));
            }
        }

        public void HandleRoosterButtonClick()
        {
            if (_uiService.Level == 0)
            {
                var parameter = new RosterParams(false, -1);
                _uiService.AddToBackstack("TowerMenu\\Roster", parameter);
                _eventService.SendMessage(new UiMenuOpenedEvent());
            }
        }

        public void HandleShopButtonClick()
        {
            // The shop button is gated by the tutorial service, not by Level, so it can open while
            // Level is above 0 if the tutorial allows it.
            if (_tutorialService.CanPressButton("ShopButton"))
            {
                _uiService.AddToBackstack("Shop\\ResourcesShop");
                _eventService.SendMessage(new UiMenuOpenedEvent(false));
            }
        }

        public void HandleSettingsButtonClick()
        {
            if (_uiService.Level == 0)
            {
                // Settings sends no UiMenuOpenedEvent, so this class leaves the main buttons as
                // they are.
                _uiService.AddToBackstack("Settings");
            }
        }

        private bool handleBattleStateChange(BattleStateChangeEvent battleStateChangeEvent)
        {
            switch (battleStateChangeEvent.State)
            {
                // While a battle runs the main controls stay hidden until a menu-closed event
                // shows them again.
                case EBattleState.Started:
                    MapButton.SetActive(false);
                    ShopButton.SetActive(false);
                    ResourcesBar.SetActive(false);
                    SettingsButton.SetActive(false);
                    break;
                default:
                    LogUtil.Debug("Battle was finished with state {0}", battleStateChangeEvent.State);
                    break;
            }
            return true;
        }

        private bool handleUiMenuClosed(UiMenuClosedEvent e)
        {
             // Both menu handlers play the same click sound, so the sound comes with the open or
             // close event, not with each button.
             _soundManager.SoundPlayByType("Button_3");
            MapButton.SetActive(true);
            ShopButton.SetActive(true);
            ResourcesBar.SetActive(true);
            SettingsButton.SetActive(true);

            return true;
        }

        private bool handleUiMenuOpened(UiMenuOpenedEvent e)
        {
            _soundManager.SoundPlayByType("Button_3");
            MapButton.SetActive(false);
            ShopButton.SetActive(false);
            SettingsButton.SetActive(false);
            // The resource bar follows the event's flag, while the three buttons are always
            // hidden.
            ResourcesBar.SetActive(e.ShowResourcesBar);
            return true;
        }

        private bool handleUIMainResourcesChange(UIMainResourcesChangeEvent e)
        {
            if (e.Gold.HasValue)
            {
                // Each counter is written only when its nullable value is present, so an event
                // carrying only gold leaves food and scrolls unchanged.
                GoldText.text = e.Gold.ToString();
            }

            if (e.Food.HasValue)
            {
                FoodText.text = e.Food.ToString();
            }

            if (e.Scrolls.HasValue)
            {
                ScrollsText.text = e.Scrolls.ToString();
            }

            return true;
        }
    }
}
