/*
 * Lays out the player's tower from resource templates and answers queries about its floors.
 * Initialize loads the upgrade level list and must run before any build. Each build picks the
 * highest level the player has reached, then spawns background sprites, one room per matched tower
 * zone, and decorations. The rooms go into a repository that the floor queries read. Selectable
 * combat rooms also get a selector frame and an indication panel that link back to the floor.
 * Subscriptions made at injection are released in OnDestroy.
 */
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Tower;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.Utility;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Zones
{
    /// <summary>
    /// Builds the tower for the player's level from the JSON templates, rebuilds it on
    /// TowerUpgradedEvent, and refills tower health on every battle state except Started.
    /// </summary>
    public class TowerControllerBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Prefab cloned as the frame of each selectable room; it must carry a
        /// DefenceZoneSelectorBehaviour.
        /// </summary>
        public GameObject DefenceZoneFrame;
        /// <summary>
        /// Prefab cloned as the info panel of each selectable room; it must carry a
        /// DefenceZoneIndicationPanelBehaviour.
        /// </summary>
        public GameObject DefenceZoneIndicationPanel;
        /// <summary>
        /// Background parts and decorations of the current build, destroyed at the start of the
        /// next build.
        /// </summary>
        private List<GameObject> _towerBacks = new List<GameObject>();
        private List<GameObject> _zoneIndication = new List<GameObject>();
        /// <summary>
        /// Selectors of the current build in room creation order; the list is replaced on each
        /// build.
        /// </summary>
        private List<DefenceZoneSelectorBehaviour> _selectors = new List<DefenceZoneSelectorBehaviour>();
        public List<GameObject> PrefabDecorations;
        /// <summary>
        /// Upgrade level thresholds, read once by Initialize and scanned on every build.
        /// </summary>
        private GraphicUpdates _levelReader;
        /// <summary>
        /// Size of one template grid cell. A room at cell (2, 3) lands 104 and 156 units from the
        /// tower origin.
        /// </summary>
        private const int CELL_PIXEL_SIZE = 52;
        private GameModelService _gameModelService;
        /// <summary>
        /// Creates a floor object from each zone model and keeps it; all floor queries read from
        /// here.
        /// </summary>
        private GameObjectRepository _repo;
        private ExternalPrefabFactory _externalPrefabFactory;
        private ObjectFactory _objectFactory;
        private EventService _eventService;
        /// <summary>
        /// Holds both event subscriptions so that OnDestroy can drop them together.
        /// </summary>
        private SubscriptionHolder _subscriptions;

        [Inject]
        public void Inject(ObjectFactory objectFactory, GameModelService gameModelService, ExternalPrefabFactory externalPrefabFactory, EventService eventService)
        {
            _objectFactory = objectFactory;
            _repo = new GameObjectRepository(objectFactory);
            _gameModelService = gameModelService;
            _externalPrefabFactory = externalPrefabFactory;
            _eventService = eventService;
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
            _subscriptions.Subscribe<TowerUpgradedEvent>(handleTowerUpgraded);
        }

        public void Initialize()
        {
            // The TowerUpgradeLevels text asset must exist under Resources, because ToString is
            // called directly on what Load returns.
            _levelReader = JsonUtility.FromJson<GraphicUpdates>(Resources.Load<TextAsset>("Templates/TowerUpgradeLevels").ToString());
            buildTower();
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        /// <summary>
        /// Every floor the repository holds, non-combat rooms included, as a new list.
        /// </summary>
        public List<GameObject> GetAllFloors()
        {
            return _repo.GetAll().ToList();
        }

        /// <summary>
        /// Keeps only selectable combat floors with at least one attached character whose health is
        /// above zero. Objects without a DefenceZoneBehaviour are dropped.
        /// </summary>
        public List<GameObject> GetFloorsWithCharacters()
        {
            return _repo.GetAll().Where(f =>
            {
                var zone = f.GetComponent<DefenceZoneBehaviour>();
                return zone != null && isDefenceZoneSelectable(zone.TowerZone) && zone.GetAttachedCharacters().Any(c => c.GetComponent<CharacterBehaviour>().Model.Health.Value > 0);
            }).ToList();
        }

        /// <summary>
        /// Selectors whose linked floor passes GetFloorsWithCharacters, in selector creation order.
        /// </summary>
        public List<DefenceZoneSelectorBehaviour> GetSelectorFloors()
        {
            List<DefenceZoneSelectorBehaviour> result = new List<DefenceZoneSelectorBehaviour>();
            var allFloors = GetFloorsWithCharacters();
            foreach (var selector in _selectors)
            {
                if (allFloors.Contains(selector.DefenceZone))
                {
                    result.Add(selector);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the given floor followed by its neighbours in repository order, the one before
        /// and then the one after. For floors [A, B, C], B gives [B, A, C] and A gives [A, B]. A
        /// floor not in the repository gives null. A neighbour object without a
        /// DefenceZoneBehaviour is added as null.
        /// </summary>
        public List<DefenceZoneBehaviour> GetSplashFloors(DefenceZoneBehaviour floor)
        {
            List<DefenceZoneBehaviour> result = new List<DefenceZoneBehaviour>();
            result.Add(floor);
            List<DefenceZoneBehaviour> allFloors = _repo.GetAll().Select(f => f.GetComponent<DefenceZoneBehaviour>()).ToList();
            int index = allFloors.IndexOf(floor);
            if (index < 0 || index >= allFloors.Count)
            {
                return null;
            }
            if (index - 1 >= 0)
            {
                result.Add(allFloors[index - 1]);
            }
            if (index + 1 < allFloors.Count)
            {
                result.Add(allFloors[index + 1]);
            }
            return result;
        }

        private void buildTower()
        {
            // Removes the previous floors (with their selectors), backgrounds and panels before
            // building again, because this also runs on every tower upgrade.
            _repo.RemoveAll();
            clearTowerBackList();
            _towerBacks = new List<GameObject>();
            _zoneIndication = new List<GameObject>();
            _selectors = new List<DefenceZoneSelectorBehaviour>();

            // Takes the last threshold not above the player's level, which assumes Levels is
            // ascending. With levels [1, 5, 10] and player level 7, the loop sets 1, then 5, and
            // breaks at 10, so level is 5. Below the first threshold, level stays 0.
            int level = default(int);
            var playerLevel = _gameModelService.PlayerModel.Properties.Level;
            foreach (var currentLevel in _levelReader.Levels)
            {
                if (playerLevel >= currentLevel)
                {
                    level = currentLevel;
                }
                else
                {

                    break;
                }
            }

            _eventService.SendMessage(new TowerSpriteChangeEvent(level));
            // Loads TowerTemplates_ followed by the chosen level, e.g. TowerTemplates_5. Such an
            // asset must exist for every listed level, and for 0 when the player is below the
            // first threshold.
            var reader = JsonConvert.DeserializeObject<TowerBlankReader>(Resources.Load<TextAsset>("Templates/TowerTemplates_" + level).text);
            int i = 0;
            foreach (var backPart in reader.BackgroundParts)
            {
                var backBuilder = FactoryDescriptionBuilder.Object(EFactoryType.TowerBack)
                    .Parent(gameObject)
                    .AtPosition(new Vector3(backPart.X, backPart.Y, 0));
                var go = _objectFactory.Create(backBuilder.Build());
                // Sorting order follows template order, so later background parts draw over
                // earlier ones.
                go.GetComponent<SpriteRenderer>().sortingOrder = i;
                _towerBacks.Add(go);
                go.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("TowerParts/" + backPart.PartName);
                i++;
            }

            // unplacedZones holds the indices of tower zones not yet placed. Each template room takes the
            // first unplaced zone of the same type, so two rooms of one type get the zones in
            // model order. A room with no matching zone left is skipped, and a zone whose type no
            // room names is never built.
            List<int> unplacedZones = new List<int>();

            int n = 0;
            for (int j = 0; j < _gameModelService.PlayerModel.TowerZones.Count; j++)
            {
                unplacedZones.Add(j);
            }

            foreach (Room room in reader.Rooms)
            {
                // The count is read again for each room, since the previous room may have removed
                // an entry.
                n = unplacedZones.Count;
                for (int j = 0; j < n; j++)
                {
                    if (room.RoomName == _gameModelService.PlayerModel.TowerZones[unplacedZones[j]].ZoneType)
                    {
                        var zone = _gameModelService.PlayerModel.TowerZones[unplacedZones[j]];
                        // Template cells are scaled by CELL_PIXEL_SIZE and offset by the tower
                        // origin. RoomPositionX 2 with TowerPositionX 100 gives x = 204.
                        Vector3 roomPosition = new Vector3(reader.TowerPositionX + room.RoomPositionX * CELL_PIXEL_SIZE, reader.TowerPositionY + room.RoomPositionY * CELL_PIXEL_SIZE, 0);
                        createRoom(zone, roomPosition);
                        // The break is needed because unplacedZones has just been modified. Indices are
                        // unique, so removing by value removes exactly entry j.
                        unplacedZones.Remove(unplacedZones[j]);
                        break;
                    }
                }
            }

            foreach (Decoration decoration in reader.Decorations)
            {
                var decorationBuilder = FactoryDescriptionBuilder.Object(EFactoryType.TowerFloor)
                    .Prefab(decoration.PrefabName)
                    .Parent(gameObject)
                    .AtPosition(new Vector3(decoration.PositionX, decoration.PositionY, 0));
                var go = _objectFactory.Create(decorationBuilder.Build());
                // Decorations draw on the Rooms sorting layer at order 1. They are tracked with
                // the backgrounds so that the next build destroys them.
                go.GetComponent<SpriteRenderer>().sortingLayerName = "Rooms";
                go.GetComponent<SpriteRenderer>().sortingOrder = 1;
                _towerBacks.Add(go);
            }
        }

        private void createRoom(TowerZoneModel zone, Vector3 roomPosition)
        {
            var builder = FactoryDescriptionBuilder.FromModel(zone)
                .Parent(gameObject)
                .PositionStyle(EPositionSettings.OverridePosition)
                .AtPosition(roomPosition);
            // The repository creates the floor for this zone and keeps it for the floor queries;
            // frames and panels below hang off the returned object.
            var defenceZone = _repo.Create(zone, builder);
            if (isDefenceZoneSelectable(zone))
            {
                //Create floor frame
                var factoryFrame = FactoryDescriptionBuilder.Prototype(DefenceZoneFrame)
                    .Parent(defenceZone)
                    .UseDefaultPrefabPosition()
                    .Build();
                var frame = _externalPrefabFactory.Create(factoryFrame);
                // Bow frames sit at the room origin; every other type is shifted one cell to the
                // left in local space.
                switch (zone.ZoneType)
                {
                    case Models.Enums.EZoneType.Bow:
                        frame.transform.localPosition = new Vector3(0, 0, 0);
                        break;
                    default:
                        frame.transform.localPosition = new Vector3(-CELL_PIXEL_SIZE, 0, 0);
                        break;
                }

                var selectorBehaviour = frame.GetComponent<DefenceZoneSelectorBehaviour>();
                selectorBehaviour.DefenceZone = defenceZone; // Setup link between zone and view
                // Named after the zone type, e.g. RifleFloorSelector.
                selectorBehaviour.name = zone.ZoneType.ToString() + "FloorSelector";
                _selectors.Add(selectorBehaviour);

                // Create floor info panel
                var factoryIndicationPanel = FactoryDescriptionBuilder.Prototype(DefenceZoneIndicationPanel)
                    .Parent(gameObject)
                    .UseDefaultPrefabPosition()
                    .Build();
                var zoneIndicationPanel = _externalPrefabFactory.Create(factoryIndicationPanel);
                _zoneIndication.Add(zoneIndicationPanel);
                // The panel x is half a cell left of the tower plus 6, so a tower at x 0 gives -20
                // (integer division makes the half cell 26). The panel y is half a cell above the
                // floor, so a floor at y 100 gives 126.
                zoneIndicationPanel.transform.position = new Vector3(transform.position.x - CELL_PIXEL_SIZE / 2 + 6, defenceZone.transform.position.y + CELL_PIXEL_SIZE / 2, 0);
                zoneIndicationPanel.GetComponent<DefenceZoneIndicationPanelBehaviour>().DefenceZone = defenceZone; // Setup link between zone and view
            }
        }

        /// <summary>
        /// Destroys the background, decoration and panel objects, then empties both lists. Floors
        /// and their frames are left alone here.
        /// </summary>
        private void clearTowerBackList()
        {
            foreach (GameObject go in _towerBacks)
            {
                GameObject.Destroy(go);
            }

            foreach (GameObject go in _zoneIndication)
            {
                GameObject.Destroy(go);
            }

            _towerBacks.Clear();
            _zoneIndication.Clear();
        }

        private bool handleTowerUpgraded(TowerUpgradedEvent e)
        {
            // The build starts from scratch and re-reads the player's level, so crossing a
            // threshold since the last build switches to another template.
            buildTower();
            return true;
        }

        private bool handleBattleStateChange(BattleStateChangeEvent e)
        {
            // Any state change other than Started refills health to its maximum and broadcasts
            // the new value.
            if (e.State != EBattleState.Started)
            {
                var playerProperties = _gameModelService.PlayerModel.Properties;
                playerProperties.Health.Value = playerProperties.Health.MaxValue;
                _eventService.SendMessage(new TowerHealthChangedEvent(playerProperties.Health.Value, playerProperties.Health.MaxValue));
            }

            return true;
        }

        /// <summary>
        /// A zone is selectable when it is built (level above zero), is not a stub, and is Bow,
        /// Rifle, Ballista or Mortar. Only such zones get frames and panels and count in the floor
        /// queries.
        /// </summary>
        private static bool isDefenceZoneSelectable(TowerZoneModel model) => model.Level > 0 && !model.IsStub && (model.ZoneType == Models.Enums.EZoneType.Bow || model.ZoneType == Models.Enums.EZoneType.Rifle || model.ZoneType == Models.Enums.EZoneType.Ballista || model.ZoneType == Models.Enums.EZoneType.Mortar);
    }
}
