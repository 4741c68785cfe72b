/*
 * Scene object that survives scene loads and, on Awake, prepares the pathfinding grid and
 * localization before it starts the login flow. It needs Inject to have run before Awake, since
 * Awake uses every injected service. Start then configures the analytics SDK, and MainInstaller
 * reads DebugMode to pick the game client.
 */
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Assets.Scripts
{
    public class GameManager : MonoBehaviour
    {
        public bool DebugMode;
        public bool FreshPlayer;
        public bool ShowTutorial;
        public bool FreshTutorial;

        public Canvas DefaultCanvas;
        public bool RequestsLogs = true;

        [Inject]
        public void Inject(
            PreferensesService preferensesService,
            LocalizationService localizationService,
            GameGrid gameGrid,
            StartupManager startupManager)
        {
            _preferensesService = preferensesService;
            _localizationService = localizationService;
            _gameGrid = gameGrid;
            _startupManager = startupManager;
        }

        public void Awake()
        {
            DontDestroyOnLoad(this);
            // Turning off collisions between the Characters layer and itself lets characters pass
            // through each other.
            Physics2D.IgnoreLayerCollision(SceneLayers.Characters, SceneLayers.Characters, true);

            _gameGrid.BuildPathInformation();

            // Localization is loaded in the language stored in preferences, before login starts.
            _localizationService.LoadLocalization(_preferensesService.Language);
            _startupManager.StartLogin();
            // Keeps the device screen on while the game runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        public void Start()
        {
            AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID("YOUR_ANDROID_PACKAGE_NAME_HERE");
            AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
        }

        private PreferensesService _preferensesService;
        private LocalizationService _localizationService;
        private GameGrid _gameGrid;
        private StartupManager _startupManager;
    }
}
