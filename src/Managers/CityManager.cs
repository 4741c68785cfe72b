using System;
using System.Collections.Generic;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Newtonsoft.Json;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Factories;
using Zenject;

namespace Assets.Scripts.Managers
{
    using UnityEngine;

    /// <summary>
    /// Runs the town's idle actors: they are created at start and after each battle, and destroyed
    /// when a battle becomes Active.
    /// </summary>
    public class CityManager : MonoBehaviour
    {
        public GameObject Walker;
        public Transform Rooms;
        public Transform SpecialPlaces;

        private List<ITownObjects> _objectsA = new List<ITownObjects>();
        private List<ITownObjects> _objectsB = new List<ITownObjects>();
        private List<ITownObjects> _objectsC = new List<ITownObjects>();
        private ObjectFactory _factoryA;
        private EventService _eventService;
        private SubscriptionHolder _subscriptions;
        private Dictionary<string, Vector3> _specialPlaces;
        /// <summary>
        /// At most this many entries are taken from each list, in file order; shorter lists just
        /// spawn fewer.
        /// </summary>
        private readonly int COUNT_C = 2;
        private readonly int COUNT_A = 2;
        private List<string> _availRooms;
        private List<TownCharacterModel> _availObjectsC;
        private List<TownSimpleModel> _availObjectsA;

        [Inject]
        public void Inject(ObjectFactory factoryA, EventService eventService)
        {
            _factoryA = factoryA;
            _eventService = eventService;
        }

        public void Start()
        {
            initEvents();
            // The JSON must be loaded and the rooms indexed before restartTown, which reads both.
            loadJson();
            initRooms();
            restartTown();
        }

        private void initEvents()
        {
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
        }

        private void restartTown()
        {
            initObjects();
            startActions();
        }

        /// <summary>
        /// Only destroys the actors; the lists are replaced on the next initObjects.
        /// </summary>
        private void stopAll()
        {
            foreach (ITownObjects actor in _objectsC)
            {
                actor.Destroy();
            }

            foreach (ITownObjects actor in _objectsA)
            {
                actor.Destroy();
            }
        }

        private void loadJson()
        {
            TextAsset jsonC = Resources.Load<TextAsset>("TownModels/C");
            _availObjectsC = JsonConvert.DeserializeObject<List<TownCharacterModel>>(jsonC.text);

            TextAsset jsonA = Resources.Load<TextAsset>("TownModels/A");
            _availObjectsA = JsonConvert.DeserializeObject<List<TownSimpleModel>>(jsonA.text);

            // Unloading is safe once the text has been deserialized into models.
            Resources.UnloadAsset(jsonC);
            Resources.UnloadAsset(jsonA);
        }

        private void initObjects()
        {
            _objectsC = new List<ITownObjects>();
            _objectsA = new List<ITownObjects>();

            for (int i = 0; i < COUNT_C; ++i)
            {
                if (_availObjectsC.Count <= i)
                {
                    break;
                }

                // StartPosition must be a key collected by initRooms, or the lookup throws
                // KeyNotFoundException.
                TownCharacterModel model = _availObjectsC[i];

                FactoryDescriptionBuilder builder = FactoryDescriptionBuilder.Object(EFactoryType.Town)
                    .Prefab(model.Kind)
                    .Model(model)
                    .PositionStyle(EPositionSettings.OverrideWorldPosition)
                    .AtPosition(getCurrentGridPosition(_specialPlaces[model.StartPosition]));
                GameObject newActor = _factoryA.Create(builder.Build());
                _objectsC.Add(newActor.GetComponent<ITownObjects>());
            }

            for (int i = 0; i < COUNT_A; ++i)
            {
                if (_availObjectsA.Count <= i)
                {
                    break;
                }

                TownSimpleModel model = _availObjectsA[i];

                FactoryDescriptionBuilder builder = FactoryDescriptionBuilder.Object(EFactoryType.Town)
                    .Model(model)
                    .Prefab(model.Kind)
                    .PositionStyle(EPositionSettings.OverrideWorldPosition)
                    .AtPosition(_specialPlaces[model.StartPosition]);
                GameObject newActor = _factoryA.Create(builder.Build());
                _objectsA.Add(newActor.GetComponent<ITownObjects>());
            }
        }

        private void startActions()
        {
            foreach (ITownObjects actor in _objectsC)
            {
                actor.StartAction(this);
            }
            foreach (ITownObjects actor in _objectsA)
            {
                actor.StartAction(this);
            }
        }

        private Vector3 getCurrentGridPosition(Vector3 position)
        {
            GridCoordinates coordinates = GridHelper.ToGrid(position);
            Vector3 gridPos = GridHelper.ToWorld(coordinates);
            return gridPos;
        }

        /// <summary>
        /// Only marks under rooms named in this list are indexed, plus every child of
        /// SpecialPlaces. A duplicate mark name anywhere throws on Add.
        /// </summary>
        private void initRooms()
        {
            _availRooms = new List<string>();
            _specialPlaces = new Dictionary<string, Vector3>();
            _availRooms.Add("Druid");
            _availRooms.Add("Archer");
            _availRooms.Add("Shroom");
            _availRooms.Add("Cider");
            _availRooms.Add("Healer");
            _availRooms.Add("Merchant");

            int count = Rooms.childCount;

            for (int i = 0; i < count; ++i)
            {
                Transform room = Rooms.GetChild(i);

                if (_availRooms.Contains(room.name))
                {
                    int c = room.childCount;

                    for (int j = 0; j < c; ++j)
                    {
                        Transform mark = room.GetChild(j);
                        _specialPlaces.Add(mark.name, mark.position);
                    }
                }
            }

            count = SpecialPlaces.childCount;

            for (int i = 0; i < count; ++i)
            {
                Transform place = SpecialPlaces.GetChild(i);
                _specialPlaces.Add(place.name, place.position);
            }
        }

        /// <summary>
        /// Throws for unknown keys rather than returning a default.
        /// </summary>
        public Vector3 GetPosition(string key)
        {
            return _specialPlaces[key];
        }

        private bool handleBattleStateChange(BattleStateChangeEvent e)
        {
            if (EBattleState.Started == e.State)
            {
                stopAll();
            }
            else
            {
                restartTown();
            }

            return true;
        }
    }
}
