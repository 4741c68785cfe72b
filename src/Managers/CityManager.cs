/*
 * Fills the town scene with a few characters and simple objects read from JSON resources and
 * places them on named marks taken from the scene hierarchy. Start runs in a fixed order:
 * subscribe, load the model lists, collect the marks, then spawn and start the actors. The marks
 * must be collected before spawning, because start positions are looked up by name. When a battle
 * starts the actors are destroyed, and any other battle state spawns a new set. Each actor gets
 * this manager in StartAction and can look up marks through GetPosition.
 */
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

    public class CityManager : MonoBehaviour
    {
        public GameObject Walker;
        public Transform Rooms;
        public Transform SpecialPlaces;

        private List<ITownObjects> _simpleObjects = new List<ITownObjects>();
        private List<ITownObjects> _objectsB = new List<ITownObjects>();
        private List<ITownObjects> _characters = new List<ITownObjects>();
        private ObjectFactory _factory;
        private EventService _eventService;
        private SubscriptionHolder _subscriptions;
        private Dictionary<string, Vector3> _specialPlaces;
        /// <summary>
        /// Upper limits only: fewer actors spawn when the JSON lists fewer entries.
        /// </summary>
        private readonly int CHARACTERS_COUNT = 2;
        private readonly int SIMPLE_OBJECTS_COUNT = 2;
        private List<string> _availRooms;
        private List<TownCharacterModel> _availCharacters;
        private List<TownSimpleModel> _availSimpleObjects;

        /// <summary>
        /// Zenject supplies the dependencies through this method; Start relies on both, so
        /// injection must come first.
        /// </summary>
        [Inject]
        public void Inject(ObjectFactory factory, EventService eventService)
        {
            _factory = factory;
            _eventService = eventService;
        }

        public void Start()
        {
            initEvents();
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
        /// Actors are destroyed but the lists are kept until initObjects replaces them.
        /// </summary>
        private void stopAll()
        {
            foreach (ITownObjects actor in _characters)
            {
                actor.Destroy();
            }

            foreach (ITownObjects actor in _simpleObjects)
            {
                actor.Destroy();
            }
        }

        private void loadJson()
        {
            TextAsset charactersJson = Resources.Load<TextAsset>("TownModels/C");
            _availCharacters = JsonConvert.DeserializeObject<List<TownCharacterModel>>(charactersJson.text);

            TextAsset simpleObjectsJson = Resources.Load<TextAsset>("TownModels/A");
            _availSimpleObjects = JsonConvert.DeserializeObject<List<TownSimpleModel>>(simpleObjectsJson.text);

            // The JSON text has already been parsed, so the assets can be released right away.
            Resources.UnloadAsset(charactersJson);
            Resources.UnloadAsset(simpleObjectsJson);
        }

        private void initObjects()
        {
            _characters = new List<ITownObjects>();
            _simpleObjects = new List<ITownObjects>();

            // Takes entries in the order they appear in the JSON, up to the cap.
            for (int i = 0; i < CHARACTERS_COUNT; ++i)
            {
                if (_availCharacters.Count <= i)
                {
                    break;
                }

                TownCharacterModel model = _availCharacters[i];

                // Characters are snapped to the world position of the grid cell holding their
                // mark, while simple objects below use the raw mark position.
                FactoryDescriptionBuilder builder = FactoryDescriptionBuilder.Object(EFactoryType.Town)
                    .Prefab(model.Kind)
                    .Model(model)
                    .PositionStyle(EPositionSettings.OverrideWorldPosition)
                    .AtPosition(getCurrentGridPosition(_specialPlaces[model.StartPosition]));
                GameObject newActor = _factory.Create(builder.Build());
                _characters.Add(newActor.GetComponent<ITownObjects>());
            }

            for (int i = 0; i < SIMPLE_OBJECTS_COUNT; ++i)
            {
                if (_availSimpleObjects.Count <= i)
                {
                    break;
                }

                TownSimpleModel model = _availSimpleObjects[i];

                FactoryDescriptionBuilder builder = FactoryDescriptionBuilder.Object(EFactoryType.Town)
                    .Model(model)
                    .Prefab(model.Kind)
                    .PositionStyle(EPositionSettings.OverrideWorldPosition)
                    .AtPosition(_specialPlaces[model.StartPosition]);
                GameObject newActor = _factory.Create(builder.Build());
                _simpleObjects.Add(newActor.GetComponent<ITownObjects>());
            }
        }

        private void startActions()
        {
            foreach (ITownObjects actor in _characters)
            {
                actor.StartAction(this);
            }
            foreach (ITownObjects actor in _simpleObjects)
            {
                actor.StartAction(this);
            }
        }

        private Vector3 getCurrentGridPosition(Vector3 position)
        {
            GridCoordinates coordinates = GridHelper.ToGrid(position);
            return GridHelper.ToWorld(coordinates);
        }

        private void initRooms()
        {
            _availRooms = new List<string>();
            _specialPlaces = new Dictionary<string, Vector3>();
            // Only children of Rooms whose names are in this list add marks; all other rooms are
            // skipped.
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
                    int markCount = room.childCount;

                    for (int j = 0; j < markCount; ++j)
                    {
                        Transform mark = room.GetChild(j);
                        // Dictionary.Add throws on a duplicate name, so mark names must be unique
                        // across the listed rooms and SpecialPlaces.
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

        public Vector3 GetPosition(string key)
        {
            // An unknown key throws KeyNotFoundException.
            return _specialPlaces[key];
        }

        private bool handleBattleStateChange(BattleStateChangeEvent e)
        {
            // Started clears the town; Won, Lose and Leave each spawn a fresh set of actors.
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
