/*
 * Runs the startup load as one chain of backend callbacks: login, an optional reset for a fresh
 * player, balance data, the player model, shop content and then resource-shop content. Each step
 * starts the next only when the previous one reported no error, and any failure stops the chain at
 * that step. On success everything is stored in GameModelService, the tower, spells and defenders
 * are initialized, game time resumes and LoadedPlayerModelEvent goes out without an error. The
 * _loading flag covers the whole chain and is cleared at either end.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.UI;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Server {
    /// <summary>
    /// Loads data from backend to the client.
    /// </summary>
    public class StartupManager {
        private TimeService _timeService;

        private IBackendClient _backendClient;
        private BalanceService _balanceService;
        private GameModelService _gameModelService;
        private TowerControllerBehaviour _towerControllerBehaviour;
        private SpellManager _spellManager;
        private DefendersManager _defendersManager;
        private UiService _uiService;
        private EventService _eventService;
        private ShopManager _shopManager;
        private TutorialService _tutorialService;

        /// <summary>
        /// True from StartLogin until the chain ends in success or error; a second StartLogin in
        /// that time only logs.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Stays null when no loading screen was added, so each use checks it.
        /// </summary>
        private LoadingScreenBehaviour _loadingScreenBehaviour;

        [Inject]
        public void Inject(
            TimeService timeService,
            IBackendClient backendClient,
            SpellManager spellManager,
            DefendersManager defendersManager,
            BalanceService balanceService,
            TowerControllerBehaviour towerControllerBehaviour,
            GameModelService gameModelService,
            EventService eventService,
            UiService uiService,
            ShopManager shopManager,
            TutorialService tutorialService) {
            _timeService = timeService;
            _backendClient = backendClient;
            _balanceService = balanceService;
            _towerControllerBehaviour = towerControllerBehaviour;
            _gameModelService = gameModelService;
            _spellManager = spellManager;
            _defendersManager = defendersManager;
            _eventService = eventService;
            _uiService = uiService;
            _shopManager = shopManager;
            _tutorialService = tutorialService;

            // The loading screen is requested at injection time, before StartLogin is ever called.
            showLoadingScreen();
        }

        public void StartLogin() {
            if (!_loading) {
                // Game time is paused for the whole load and resumed only in
                // loadedPlayerModelData.
                _timeService.Active = false;
                _loading = true;
                _backendClient.Login(handleLogin);
            } else {
                Debug.LogError("Trying to load second time while loading is in progress");
            }
        }
        
        private void showLoadingScreen() {
            // Shown only when the UI is at level 0; AddToBackstack may return null, which leaves
            // the behaviour unset.
            if (_uiService.Level == 0) {
                GameObject loadingScreen = _uiService.AddToBackstack("LoadingScreen", null);
                if (loadingScreen != null) {
                    _loadingScreenBehaviour = loadingScreen.GetComponent<LoadingScreenBehaviour>();
                }
            }
        }

        private void handleLogin(string error) {
            if (error != null) {
                sendError(error);
                return;
            }

            GameObject gameManagerGameObject = GameObject.Find("GameManager");
            // Without a GameManager object the player counts as not fresh and the reset is
            // skipped.
            bool freshPlayer = gameManagerGameObject != null ? gameManagerGameObject.GetComponent<GameManager>().FreshPlayer : false;
            if (freshPlayer) {
                // A failed reset is only logged; balance loading continues either way.
                _backendClient.ResetReadonlyPlayerData(err => {
                    if (err != null) {
                        Debug.LogError(err);
                    }
                    _backendClient.LoadBalanceData(handleLoadBalanceData);
                });
            }
            else {
                _backendClient.LoadBalanceData(handleLoadBalanceData);
            }
        }

        private void handleLoadBalanceData(string error, BalanceData balanceData) {
            if (error != null) {
                sendError(error);
                return;
            }

            // Balance data is initialized before the player model is requested, so every later
            // step runs with it in place.
            _balanceService.Init(balanceData);
            _backendClient.LoadPlayerModel(handleLoadPlayerModel);
        }

        private void handleLoadPlayerModel(string error, LoadPlayerModelResult result) {
            if (error != null) {
                sendError(error);
                return;
            }

            // Stored before the tower, spell and defender initializers run; the health and
            // resource events below carry values taken from this model.
            _gameModelService.PlayerModel = result.PlayerModel;
            _gameModelService.HealingParameters = result.HealingParameters;
            _eventService.SendMessage(new TowerHealthChangedEvent(result.PlayerModel.Properties.Health.Value,
                result.PlayerModel.Properties.Health.MaxValue));
            _towerControllerBehaviour.Initialize();
            _spellManager.Initialize(result.SpellsPersistentLastUpdated);
            _defendersManager.Initialize(result.DefendersPersistentLastUpdated);
            var playerProperties = _gameModelService.PlayerModel.Properties;
            _eventService.SendMessage(new UIMainResourcesChangeEvent(
                playerProperties.Gold, playerProperties.Food, playerProperties.Scrolls));

            // The shop request goes through ShopManager, and its callback continues the chain.
            _shopManager.Load(handleLoadShopContent);
        }

        private void handleLoadShopContent(string error, Models.ShopContent shopContent) {
            if (error != null) {
                sendError(error);
                return;
            }

            _gameModelService.ShopContent = shopContent;
            // Resource-shop content is requested only after regular shop content has been stored.
            _shopManager.ResourcesLoad(handleLoadResourcesShopContent);
        }

        private void handleLoadResourcesShopContent(string error, Models.ResourcesShopContent resShopContent) {
            if (error != null) {
                sendError(error);
                return;
            }

            _gameModelService.ResourcesShopContent = resShopContent;
            loadedPlayerModelData();
        }

        private void loadedPlayerModelData() {
            // Time resumes only here; an error leaves it as StartLogin set it.
            _timeService.Active = true;

            // A null error in the event marks success.
            _eventService.SendMessage(new LoadedPlayerModelEvent(null));
            _loading = false;
        }

        /// <summary>
        /// Reports failure through the same event with the error text; the loading screen, when
        /// there is one, shows the account id.
        /// </summary>
        private void sendError(string error) {
            _eventService.SendMessage(new LoadedPlayerModelEvent(error));
            if (_loadingScreenBehaviour != null) {
                _loadingScreenBehaviour.ShowAccountID();
            }
            // Clearing the flag lets StartLogin begin a new attempt.
            _loading = false;
        }
    }
}
