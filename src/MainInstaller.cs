/*
 * Zenject installer that registers the scene's objects and the game's services in the container.
 * It first binds the scene references set in the inspector as instances. It then picks the game
 * client from the GameManager's DebugMode flag and binds the remaining services, managers and
 * factories as single instances per container. Bindings marked NonLazy are created when the
 * container starts; the rest are created the first time something requests them.
 */
using Assets.Scripts.AI;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using Assets.Scripts.UI;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts
{
    public class MainInstaller : MonoInstaller<MainInstaller>
    {
        public Camera MainCamera;
        public Canvas DefaultCanvas;
        public GameObject DamageNumbersCanvas;
        public RectTransform CameraVisibleRect;

        public CameraZonesBehaviour CameraZones;
        public LoadingSplashBehaviour LoadingSplash;
        public YandexMetricaAdapter YandexMetricaAdapter;

        public override void InstallBindings()
        {
            // Each inspector reference is bound as an instance, so it is injected wherever its
            // type is requested.
            Container.BindInstance(MainCamera);
            Container.BindInstance(DefaultCanvas);
            Container.BindInstance(DamageNumbersCanvas);
            Container.BindInstance(CameraVisibleRect);
            Container.BindInstance(LoadingSplash);
            Container.BindInstance(CameraZones);
            Container.BindInstance(YandexMetricaAdapter);

            bool debugMode = false;

            getGameManagerFlag(ref debugMode);

            // Debug mode binds the test client; otherwise the retrying proxy is bound.
            // BindInterfacesAndSelfTo makes either one resolvable through each interface it
            // implements as well as its own type.
            if (debugMode)
            {
                Container.BindInterfacesAndSelfTo<TestPlayfabClient>().AsSingle();
            }
            else
            {
                Container.BindInterfacesAndSelfTo<PlayfabClientRetryingProxy>().AsSingle();
            }

            Container.Bind<PurchaseManager>().AsSingle();

            Container.Bind<TutorialService>().AsSingle();
            // The GameManager is the scene's object, bound as an instance (null without one).
            var gameManager = GameObject.Find("GameManager");
            Container.BindInstance(gameManager != null ? gameManager.GetComponent<GameManager>() : null);
            Container.Bind<StartupManager>().AsSingle();

            Container.BindInterfacesAndSelfTo<DefendersManager>().AsSingle().NonLazy();
            Container.Bind<WeaponsManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<TimeService>().AsSingle();
            Container.Bind<EventService>().AsSingle();
            Container.BindInterfacesAndSelfTo<CameraService>().AsSingle();
            Container.Bind<InputController>().AsSingle();
            Container.BindInterfacesAndSelfTo<InputService>().AsSingle();
            Container.Bind<PreferensesService>().AsSingle();
            Container.Bind<LocalizationService>().AsSingle();
            Container.Bind<BalanceService>().AsSingle();
            Container.Bind<EnemyWaveGenerator>().AsSingle();
            Container.Bind<MagicManager>().AsSingle();

            Container.Bind<ShopManager>().AsSingle();
            Container.Bind<GameModelService>().AsSingle();
            Container.Bind<UiService>().AsSingle();

            // ObjectFactory and UiFactory are separate singletons, each with its own prototype
            // cache.
            Container.Bind<ObjectFactory>().AsSingle();
            Container.Bind<BulletFactory>().AsSingle();
            Container.Bind<UiFactory>().AsSingle();
            Container.Bind<ExternalPrefabFactory>().AsSingle();
            Container.Bind<SpriteCache>().AsSingle();

            Container.Bind<EffectsManager>().AsSingle();
            Container.Bind<TargetSearcherFactory>().AsSingle();

            Container.Bind<GameGrid>().AsSingle();

            Container.Bind<BattleManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<DamageNumbersManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ImpactManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SpellManager>().AsSingle().NonLazy();
        }

        /// <summary>
        /// Leaves debugMode false when the scene has no object named GameManager.
        /// </summary>
        private void getGameManagerFlag(ref bool debugMode)
        {
            var go = GameObject.Find("GameManager");
            if (go != null)
            {
                var gm = go.GetComponent<GameManager>();
                debugMode = gm.DebugMode;
            }
        }
    }
}
