/*
 * Shows a missions map: on opening it loads missions either from the tutorial or from the backend,
 * lays them out on a 10 by 10 cell grid, and builds a clickable icon for each. Map positions and
 * icon names are persisted in PlayerPrefs under "Missions" so a mission keeps its place across
 * openings, and entries for missions no longer offered are pruned on each load. Per-type battle
 * restrictions decide whether a mission uses the "_un" icon variant. Types with no battles left
 * get a cooldown timer that Update ticks while the map is open, and icons are restored when a
 * timer reports true. Clicking an icon fills an info window, from which a battle is started
 * through the waves controller.
 */
using System.Collections.Generic;
using Assets.Scripts.Controllers;
using Assets.Scripts.UI;
using Newtonsoft.Json;
using UnityEngine.EventSystems;
using Action = System.Action;

namespace Assets.Scripts.Managers
{
    using System;

    using Factories;
    using Interfaces;
    using Models;
    using Models.Enums;
    using Services;
    using Services.Events;
    using Services.Events.Ui;
    using Utility;
    using Zenject;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Generates Missions onto map via random places
    /// </summary>
    public class UIMissionsManager : MonoBehaviour
    {
        public WavesControllerBehaviour WavesControllerBehaviour;
        /// <summary>
        /// The map counts as open when the first of these is active; open and close activate or
        /// deactivate every element together.
        /// </summary>
        public GameObject[] SceneObjects;
        public Transform ObjectsTransform;
        /// <summary>
        /// Cloned once per mission; the code expects it to carry an Image, a Button, and children
        /// named "stars" and "text".
        /// </summary>
        public GameObject Object; // template
        public GameObject InfoWindow;
        public Text MissionType;
        public Text MissionDescription;
        public Image Banner;
        public Image[] Fractions;
        public Text Power;
        /// <summary>
        /// Paired by index with RewardsText; reward i of a mission uses slot i in both arrays, so a
        /// mission needs no more rewards than there are slots.
        /// </summary>
        public Image[] RewardsImage;
        public Text[] RewardsText;
        public Text RestrictTop;
        public Text RestrictBot;
        public Image IconFace;
        /// <summary>
        /// Its children are matched by index to the "stars" children of the clicked map icon, so it
        /// must have no more children than that object.
        /// </summary>
        public Transform IconStars;
        public Text IconText;
        public Image BackButton;
        public Image StartButton;

        private SpriteCache _spriteCache;
        private IBackendClient _backendClient;
        private ExternalPrefabFactory _factory;
        private GameModelService _gameModelService;
        private LocalizationService _localizationService;
        private TimeService _timeService;
        private CameraService _cameraService;
        private EventService _eventService;
        private TutorialService _tutorialService;
        private SoundManager _soundManager;

        // Stores information about already seen missions
        // Format JSON: List<MissionPrefs> with key "Missions"
        // if missions not exist in backend response than it is removed from Prefs

        private Mission _openedMission; // currently opened
        /// <summary>
        /// Cooldown timers keyed by restriction type, one per type whose battle count was zero or
        /// less at load; cleared when the map closes.
        /// </summary>
        private Dictionary<string, GameTimer> _timers = new Dictionary<string, GameTimer>();
        /// <summary>
        /// Set by open and cleared by close; Update does nothing while false.
        /// </summary>
        private bool _opened;

        /// <summary>
        /// Indexed [x, y]. 1 marks a cell free for a new mission, 0 a border or taken cell, -1 a
        /// fixed cell that closeCells and openCells never change.
        /// </summary>
        private int[,] _mapGrid;
        /// <summary>
        /// Pixel size of one grid cell, recomputed in Start from this object's rect; the initial
        /// values are what a 960 by 540 rect gives.
        /// </summary>
        private int _GRID_SIZE_X = 96;
        private int _GRID_SIZE_Y = 54;

        /// <summary>
        /// Cells per side; cell ids are x + GRID_LENGTH * y, so ids run from 0 to 99.
        /// </summary>
        private readonly int GRID_LENGTH = 10;
        /// <summary>
        /// Horizontal spacing of star children, used to centre the visible ones; STARS_Y_SPACE
        /// holds a reference icon height (x) and the star offset for that height (y), scaled
        /// proportionally.
        /// </summary>
        private readonly int STARS_SPACE = 30;
        private readonly Vector2 STARS_Y_SPACE = new Vector2(21f, 60f);

        /// <summary>
        /// Replaced wholesale by each load; a mission whose type has an entry with Count at or
        /// below zero cannot be started.
        /// </summary>
        private List<Restrict> _currentRestricts = new List<Restrict>();
        private List<Mission> _currentMissions = new List<Mission>();
        /// <summary>
        /// Links each spawned icon to its mission id so icons can be found for refreshing and
        /// destroyed on close.
        /// </summary>
        private List<UIMissionOnMap> _missionsObjects = new List<UIMissionOnMap>();

        [Inject]
        public void Inject(
            SoundManager soundManager,
            SpriteCache spriteCache,
            IBackendClient backendClient,
            ExternalPrefabFactory factory,
            GameModelService gameModelService,
            LocalizationService localizationService,
            TimeService timeService,
            CameraService cameraService,
            EventService eventService,
            TutorialService tutorialService
        )
        {
            _soundManager = soundManager;
            _localizationService = localizationService;
            _gameModelService = gameModelService;
            _spriteCache = spriteCache;
            _backendClient = backendClient;
            _factory = factory;
            _timeService = timeService;
            _cameraService = cameraService;
            _eventService = eventService;
            _tutorialService = tutorialService;
        }

        void Start()
        {
            // Cell size must be known before any mission is placed, since positions are cell
            // indices times cell size.
            calculateGrid();
        }

        ///
        /// Handler
        ///
        public void MapClicked()
        {
            // The tutorial can block the map button, in which case the click is ignored.
            if (!_tutorialService.CanPressButton("MapButton"))
            {
                return;
            }

            // Toggle: an already visible map is closed without playing the open sound.
            if (SceneObjects[0].activeInHierarchy)
            {
                close();
            }
            else
            {
                _soundManager.SoundPlayByType("Button_3");
                open();
            }
        }

        public void ButtonClicked(int id)
        {
            _soundManager.SoundPlayByType("Button_4");

            // Scans every mission; an id with no match leaves the info window closed.
            foreach (Mission mission in _currentMissions)
            {
                if (mission.Id == id)
                {
                    _openedMission = mission;
                    openMissionInfo();
                }
            }
        }

        public void StartBattleButtonClicked()
        {
            bool canStart = true;
            // Any restriction for this mission type with no battles left blocks the start, and the
            // button then does nothing.
            foreach (Restrict restrict in _currentRestricts)
            {
                if (restrict.Type == _openedMission.Type && restrict.Count <= 0)
                {
                    canStart = false;
                }
            }

            if (canStart)
            {
                _soundManager.SoundPlayByType("Button_4");
                closeMissionInfo();
                // close does not clear _openedMission, so it is still set when handed to the waves
                // controller.
                close();

                WavesControllerBehaviour.StartBattle(_openedMission);
            }
        }

        public void CloseMissionButtonClicked()
        {
            _soundManager.SoundPlayByType("Button_4");
            closeMissionInfo();
            // Cleared only here; after a battle starts, the last opened mission stays referenced.
            _openedMission = null;
        }

        ///
        /// Private
        ///
        public void Update()
        {
            // Timers only tick while the map is open; close clears them anyway.
            if (!_opened) return;

            // A dictionary cannot change while its keys are enumerated, so the finished type is
            // remembered, the loop stops and the key is removed afterwards; at most one timer
            // finishes per frame.
            string remove = string.Empty;
            foreach (string type in _timers.Keys)
            {
                // On a true result the matching restriction is refilled and its missions' icons
                // are switched back to the usable variants.
                if (_timers[type].Update())
                {
                    foreach (Restrict restrict in _currentRestricts)
                    {
                        if (restrict.Type == type)
                        {
                            remove = type;
                            restrictsUpdated(restrict.Type);
                            // Restores the full battle allowance, so the label below shows, for
                            // example, 3 / 3.
                            restrict.Count = restrict.MaxCount;
                            if (_openedMission != null && _openedMission.Type == type)
                            {
                                RestrictTop.text = _localizationService.Localize("missioninfo-battles");
                                RestrictBot.text = restrict.Count + " / " + restrict.MaxCount;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // While still cooling down, an open info window for this type shows the
                    // remaining time, refreshed every frame.
                    if (_openedMission != null && _openedMission.Type == type)
                    {
                        RestrictTop.text = _localizationService.Localize("missioninfo-remains");
                        RestrictBot.text = TimeUtil.CooldownToString(_timers[type].GetCurrentTime());
                    }
                }

                if (!string.IsNullOrEmpty(remove))
                {
                    break;
                }
            }

            if (!string.IsNullOrEmpty(remove))
            {
                _timers.Remove(remove);
            }
        }

        /// <summary>
        /// Runs when a type's cooldown ends: for each mission of that type it swaps the map icon to
        /// "icon_&lt;Type&gt;" and the stars to the plain star, rewrites the stored icon in
        /// PlayerPrefs so the next load keeps it, and refreshes the info window if it shows that
        /// mission.
        /// </summary>
        private void restrictsUpdated(string type)
        {
            foreach (Mission mission in _currentMissions)
            {
                if (mission.Type == type)
                {
                    // Stops at the first icon with the mission's id.
                    for (int i = 0; i < _missionsObjects.Count; i++)
                    {
                        if (_missionsObjects[i].Id == mission.Id)
                        {
                            GameObject back = _missionsObjects[i].MissionObject;
                            string newIcon = "icon_" + mission.Type;
                            back.GetComponent<Image>().sprite = _spriteCache.GetSprite("MissionIcons/" + newIcon);
                            // Sizing depends on the sprite just assigned, so it must follow each
                            // sprite change.
                            scaleToNativeSize(back.GetComponent<Image>(), 4);

                            Sprite starsSprite = _spriteCache.GetSprite("MissionIcons/icon_star");
                            var starsParent = back.transform.Find("stars");
                            int starsCount = starsParent.childCount;
                            for (int j = 0; j < starsCount; j++)
                            {
                                starsParent.GetChild(j).GetComponent<Image>().sprite = starsSprite;
                            }
                            
                            // Prefs are read, patched and written once per affected mission, so
                            // several missions of one type each cause a save.
                            var listAll = new List<MissionPrefs>();
                            if (PlayerPrefs.HasKey("Missions"))
                            {
                                listAll = JsonConvert.DeserializeObject<List<MissionPrefs>>(PlayerPrefs.GetString("Missions"));
                            }
                            for (int j = 0; j < listAll.Count; j++)
                            {
                                if (listAll[j].Id == mission.Id)
                                {
                                    listAll[j].Icon = newIcon;
                                }
                            }

                            var json = JsonConvert.SerializeObject(listAll);
                            PlayerPrefs.SetString("Missions", json);
                            PlayerPrefs.Save();

                            // if opened right now than update all elements
                            if (_openedMission != null && _openedMission.Id == mission.Id)
                            {
                                // Re-enables start, since openMissionInfo disabled it while the
                                // count was zero.
                                StartButton.enabled = true;
                                IconFace.sprite = _spriteCache.GetSprite("MissionIcons/icon_" + mission.Type);
                                scaleToNativeSize(IconFace, 4);
                                var parent = back.transform.Find("stars");
                                // Every star was just given the same sprite, so the first child's
                                // sprite is copied to all stars in the window.
                                Sprite star = parent.GetChild(0).GetComponent<Image>().sprite;
                                for (int j = 0; j < starsCount; j++)
                                {
                                    IconStars.GetChild(j).GetComponent<Image>().sprite = star;
                                }
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores both buttons openMissionInfo may have disabled and hides every reward slot, so
        /// the next mission shows only its own rewards.
        /// </summary>
        private void closeMissionInfo()
        {
            StartButton.enabled = true;
            BackButton.enabled = true;
            InfoWindow.SetActive(false);

            for (int i = 0; i < RewardsImage.Length; i++)
            {
                RewardsImage[i].enabled = false;
                RewardsText[i].enabled = false;
            }
        }

        /// <summary>
        /// Fills the info window from _openedMission and from the map icon with the same id, which
        /// must exist in _missionsObjects.
        /// </summary>
        private void openMissionInfo()
        {
            BackButton.enabled = false;
            MissionType.text = _localizationService.Localize("missioninfo-missiontype-" + _openedMission.Type);
            Power.text = Mathf.RoundToInt(_openedMission.Power / 100).ToString();
            MissionDescription.text = _localizationService.Localize("missioninfo-missiondescription-" + _openedMission.Type);

            int count = _openedMission.Waves.Count;
            // Faction slots show one race per wave and an empty icon past the last wave; e.g. 2
            // waves in 3 slots leave slot 2 empty.
            for (int i = 0, max = Fractions.Length; i < max; i++)
            {
                if (i < count)
                {
                    Fractions[i].sprite = _spriteCache.GetSprite("MissionIcons/icon_faction_" + _openedMission.Waves[i].Race);
                }
                else
                {
                    Fractions[i].sprite = _spriteCache.GetSprite("MissionIcons/icon_faction_empty");
                }

                scaleToNativeSize(Fractions[i], 2);
            }

            // Slots beyond the mission's rewards stay hidden from closeMissionInfo; a count of
            // zero or less shows the icon without a number.
            for (int i = 0; i < _openedMission.Rewards.Count; i++)
            {
                RewardsImage[i].enabled = true;
                RewardsImage[i].sprite = _spriteCache.GetSprite("MissionIcons/icon_miniature_" + _openedMission.Rewards[i].Type);
                scaleToNativeSize(RewardsImage[i], 2);
                if (_openedMission.Rewards[i].Count > 0)
                {
                    RewardsText[i].enabled = true;
                    RewardsText[i].text = _openedMission.Rewards[i].Count.ToString();
                }
                else
                {
                    RewardsText[i].enabled = false;
                }
            }

            // Only the first restriction matching the type is used; with none, both restriction
            // labels are hidden.
            bool restrictAvailable = false;
            if (_currentRestricts.Count > 0)
            {
                foreach (Restrict restrict in _currentRestricts)
                {
                    if (restrict.Type == _openedMission.Type)
                    {
                        restrictAvailable = true;
                        if (restrict.Count > 0)
                        {
                            // active
                            RestrictTop.text = _localizationService.Localize("missioninfo-battles");
                            RestrictBot.text = restrict.Count + " / " + restrict.MaxCount;
                        }
                        else
                        {
                            StartButton.enabled = false;
                            RestrictTop.text = _localizationService.Localize("missioninfo-remains");
                            // A timer exists for this type, because checkoutRestricts adds one for
                            // every restriction whose count is zero or less.
                            RestrictBot.text = TimeUtil.CooldownToString(_timers[_openedMission.Type].GetCurrentTime());
                        }
                        break;
                    }
                }
            }
            
            RestrictTop.enabled = restrictAvailable;
            RestrictBot.enabled = restrictAvailable;

            UIMissionOnMap mission = null;
            foreach (UIMissionOnMap missionOnMap in _missionsObjects)
            {
                if (missionOnMap.Id == _openedMission.Id)
                {
                    mission = missionOnMap;
                    break;
                }
            }

            // The window copies the map icon's current sprites and star visibility rather than
            // recomputing them, so both show the same state.
            IconFace.sprite = mission.MissionObject.GetComponent<Image>().sprite;
            scaleToNativeSize(IconFace, 4);
            var iconObjectStars = IconStars.childCount;
            var starsParent = mission.MissionObject.transform.Find("stars");
            for (int i = 0; i < iconObjectStars; i++)
            {
                var child = IconStars.GetChild(i).GetComponent<Image>();
                var childSrc = starsParent.GetChild(i).GetComponent<Image>();
                child.sprite = childSrc.sprite;
                child.enabled = childSrc.enabled;
            }

            // Stars take the same local offset that addObject computed for the map icon.
            IconStars.localPosition = new Vector3(starsParent.localPosition.x, starsParent.localPosition.y, 0f);

            IconText.text = mission.MissionObject.GetComponentInChildren<Text>().text;
            IconText.enabled = true;

            InfoWindow.SetActive(true);

            // Lets the tutorial react to the window opening.
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.MissionInfo));
        }

        /// <summary>
        /// Resets to the sprite's pixel size, then scales by multiply; e.g. a 32 by 24 sprite with
        /// 4 becomes 128 by 96.
        /// </summary>
        private void scaleToNativeSize(Image img, int multiply)
        {
            img.SetNativeSize();
            var defaultSize = img.rectTransform.sizeDelta;
            img.rectTransform.sizeDelta = new Vector2(defaultSize.x * multiply, defaultSize.y * multiply);
        }

        /// <summary>
        /// Hides the map, re-enables camera panning and drops timers and all spawned icons, so each
        /// open rebuilds everything from fresh data.
        /// </summary>
        private void close()
        {
            _cameraService.EnablePtz = true;
            _opened = false;
            foreach (var sceneObject in SceneObjects)
            {
                sceneObject.SetActive(false);
            }
            _timers.Clear();
            clearMissions();

            _eventService.SendMessage(new UiMenuClosedEvent());
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.Town));
        }

        /// <summary>
        /// Destroys the spawned icons; the saved positions in PlayerPrefs are kept.
        /// </summary>
        private void clearMissions()
        {
            _currentMissions.Clear();
            foreach (var missionOnMap in _missionsObjects)
            {
                Destroy(missionOnMap.MissionObject);
            }
            _missionsObjects.Clear();
        }

        private void open()
        {
            _opened = true;
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.BeforeMissionsMap));

            List<Mission> missions = new List<Mission>();
            // Tutorial missions, if any, are used directly with no restrictions and no backend
            // call; otherwise generateGrid runs as the backend callback.
            if (getTutorialMissions(ref missions) && missions.Count > 0) // no network use
            {
                var tutMissionsData = new MissionsData
                {
                    Missions = missions,
                    MissionRestricts = new List<Restrict>()
                };
                generateGrid(null, tutMissionsData);
            }
            else
            {
                _backendClient.GetMissions(generateGrid);
            }

            // The map is shown at once, before a backend response arrives; generateGrid activates
            // it again when it does.
            _cameraService.EnablePtz = false;
            foreach (var sceneObject in SceneObjects)
            {
                sceneObject.SetActive(true);
            }
        }

        /// <summary>
        /// Removes, in place, each stored entry whose id is absent from the current missions, so
        /// PlayerPrefs keeps entries only for missions still offered. Removals are collected first
        /// because a list cannot change while it is iterated.
        /// </summary>
        private void deleteOldMissions(List<Mission> missions, List<MissionPrefs> oldMissions)
        {
            var remove = new List<MissionPrefs>();
            foreach (MissionPrefs oldMission in oldMissions)
            {
                var stay = false;
                foreach (Mission mission in missions)
                {
                    if (oldMission.Id == mission.Id)
                    {
                        stay = true;
                        break;
                    }
                }
                if (!stay)
                {
                    remove.Add(oldMission);
                }
            }

            foreach (var missionPrefs in remove)
            {
                oldMissions.Remove(missionPrefs);
            }
        }

        /// <summary>
        /// Shared by the backend callback and the tutorial path; on an error it logs and builds
        /// nothing.
        /// </summary>
        private void generateGrid(string error, MissionsData missionsData)
        {  
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError("MISSIONS ERROR: " + error);
                return;
            }
            // The grid is reset before placing, so cells closed during an earlier opening do not
            // stay closed.
            initGrid();

            // Restrictions and their timers must be set before addObject, which reads them to pick
            // icon variants.
            _currentRestricts = missionsData.MissionRestricts;
            checkoutRestricts();

            List<Mission> missions = missionsData.Missions;
            List<MissionPrefs> oldMissions = new List<MissionPrefs>();

            // A running tutorial's missions replace the received ones here too.
            getTutorialMissions(ref missions);

            // Stored entries supply earlier positions; entries for missions no longer listed are
            // dropped before placing.
            if (PlayerPrefs.HasKey("Missions"))
            {
                oldMissions = JsonConvert.DeserializeObject<List<MissionPrefs>>(PlayerPrefs.GetString("Missions"));
                deleteOldMissions(missions, oldMissions);
            }

            // addObject appends entries for newly placed missions to oldMissions, and the whole
            // list is then saved back.
            for (int i = 0; i < missions.Count; i++)
            {
                addObject(missions[i], oldMissions);
            }
            
            var json = JsonConvert.SerializeObject(oldMissions);
            PlayerPrefs.SetString("Missions", json);
            PlayerPrefs.Save();

            // open map
            _cameraService.EnablePtz = false;
            foreach (var sceneObject in SceneObjects)
            {
                sceneObject.SetActive(true);
            }

            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.MissionsMap));
        }

        /// <summary>
        /// Replaces missions and returns true only while the tutorial is showing and supplies at
        /// least one mission; otherwise missions is left untouched.
        /// </summary>
        private bool getTutorialMissions(ref List<Mission> missions)
        {
            if (_tutorialService.Showing)
            {
                List<Mission> tutorialMissions = _tutorialService.GetMissions();
                if (tutorialMissions != null && tutorialMissions.Count > 0)
                {
                    missions = tutorialMissions;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts a cooldown timer from TimeLeft for each type with no battles left; Dictionary.Add
        /// throws if one response lists the same type twice with a count of zero or less.
        /// </summary>
        private void checkoutRestricts()
        {
            foreach (Restrict missionRestrict in _currentRestricts)
            {
                if (missionRestrict.Count <= 0)
                {
                    var newTimer = new GameTimer(_timeService, missionRestrict.TimeLeft, false);
                    _timers.Add(missionRestrict.Type, newTimer);
                }
            }
        }

        /// <summary>
        /// Builds a fresh 10 by 10 grid with border cells closed (0) and interior cells free (1),
        /// then marks fixed cells -1. The fixed cells are all interior, leaving 57 free cells for
        /// random placement.
        /// </summary>
        private void initGrid()
        {
            _mapGrid = new int[GRID_LENGTH, GRID_LENGTH];
            for (int i = 0; i < GRID_LENGTH; i++)
            {
                for (int j = 0; j < GRID_LENGTH; j++)
                {
                    if (i == 0 ||
                        i == GRID_LENGTH - 1 ||
                        j == 0 ||
                        j == GRID_LENGTH - 1)
                    {
                        _mapGrid[i, j] = 0;
                    }
                    else
                    {
                        _mapGrid[i, j] = 1;
                    }
                }
            }

            // fixed cells
            _mapGrid[7, 2] = -1;
            _mapGrid[8, 2] = -1;
            _mapGrid[7, 1] = -1;
            _mapGrid[8, 1] = -1;
            _mapGrid[1, 1] = -1;
            _mapGrid[1, 2] = -1;
            _mapGrid[1, 3] = -1;
        }

        /// <summary>
        /// Spawns one map icon: a mission with a stored entry reuses its position and icon, a new
        /// one gets a random free cell and a new entry appended to oldMissions. It then adds level
        /// stars, the level label and a click handler, and records the mission and its icon.
        /// </summary>
        private void addObject(Mission mission, List<MissionPrefs> oldMissions)
        {
            // if new
            var data = new MissionPrefs();
            // data stays a fresh, unused object when no stored entry matches.
            var found = false;
            foreach (var oldMission in oldMissions)
            {
                if (oldMission.Id == mission.Id)
                {
                    found = true;
                    data = oldMission;
                    break;
                }
            }

            // False when any restriction for this type has no battles left; it selects the "_un"
            // icon and star variants.
            bool restrictExists = true;
            for (int i = 0; i < _currentRestricts.Count; i++)
            {
                if (_currentRestricts[i].Type == mission.Type && _currentRestricts[i].Count <= 0)
                {
                    restrictExists = false;
                }
            }
            var description = FactoryDescriptionBuilder
                .Prototype(Object)
                .Parent(ObjectsTransform.gameObject)
                .UseDefaultPrefabPosition()
                .Build();
            var missionObject = _factory.Create(description);
            
            if (found) // pos stored in prefs
            {
                // Converts the stored pixel position back to cell indices to close its
                // neighbourhood; e.g. X 672 with 96-pixel cells gives column 7.
                int x = Mathf.RoundToInt(data.X / _GRID_SIZE_X);
                int y = Mathf.RoundToInt(data.Y / _GRID_SIZE_Y);
                // close all near cells
                closeCells(x, y);

                missionObject.transform.localPosition = new Vector3(data.X, data.Y, 0.0f);

                // The last three characters of the stored name tell whether it is already the
                // "_un" variant; the name must have at least three characters.
                string icon = data.Icon.Substring(data.Icon.Length - 3);
                if (!restrictExists)
                {
                    if (icon == "_un")
                    {
                        missionObject.GetComponent<Image>().sprite = _spriteCache.GetSprite("MissionIcons/" + data.Icon);
                    }
                    else
                    {
                        // Changes the stored entry itself, so the suffixed name is saved when
                        // generateGrid writes the list.
                        data.Icon += "_un";
                        missionObject.GetComponent<Image>().sprite = _spriteCache.GetSprite("MissionIcons/" + data.Icon);
                    }
                }
                else
                {
                    // Only the displayed sprite drops the suffix; the stored name keeps it until
                    // restrictsUpdated rewrites it.
                    string newIcon = data.Icon;
                    if (icon == "_un")
                    {
                        newIcon = data.Icon.Substring(0, data.Icon.Length - 3);
                    }
                    missionObject.GetComponent<Image>().sprite = _spriteCache.GetSprite("MissionIcons/" + newIcon);
                }
                scaleToNativeSize(missionObject.GetComponent<Image>(), 4);
            }
            else // add to random place
            {
                // With no free cell the icon is destroyed and the mission is neither shown nor
                // stored.
                int cell = getEmptyCell();
                if (cell < 0)
                {
                    Debug.LogError("mission cant be placed");
                    // The object from the factory has already been created, and is not tracked in
                    // _missionsObjects, so it is destroyed here.
                    Destroy(missionObject);
                    return;
                }
                // Cell ids are x + 10 * y; e.g. id 37 gives column 7 and row 3, and with 96 by 54
                // cells the position (672, 162).
                int i = cell % GRID_LENGTH;
                int j = (cell - i) / GRID_LENGTH;
                closeCells(i, j);
                missionObject.transform.localPosition = new Vector3(i * _GRID_SIZE_X, j * _GRID_SIZE_Y, 0.0f);

                string icon = string.Empty;
                // Fast missions get a race icon with a random variant from 1 to 6, since the upper
                // bound is excluded, and no "_un" form, so their icon ignores restrictions; they
                // need at least one wave.
                if (mission.Type == "Fast")
                {
                    icon = "icon_" + mission.Waves[0].Race + "_" + UnityEngine.Random.Range(1, 7);
                }
                else
                {
                    if (restrictExists)
                    {
                        icon = "icon_" + mission.Type;
                    }
                    else
                    {
                        icon = "icon_" + mission.Type + "_un";
                    }
                }
                missionObject.GetComponent<Image>().sprite = _spriteCache.GetSprite("MissionIcons/" + icon);
                scaleToNativeSize(missionObject.GetComponent<Image>(), 4);

                // Saved so the mission keeps this place and icon when the map is next opened.
                var newData = new MissionPrefs();
                newData.X = missionObject.transform.localPosition.x;
                newData.Y = missionObject.transform.localPosition.y;
                newData.Icon = icon;
                newData.Id = mission.Id;
                oldMissions.Add(newData);
            }

            // Stars appear only for missions above the player's level, one per level of
            // difference; e.g. player 5 and mission 8 give -3, so the first three star children
            // are shown.
            int stars = _gameModelService.PlayerModel.Properties.Level - mission.Level;
            if (stars < 0)
            {
                // display stars
                var starsParent = missionObject.transform.Find("stars");
                string starsImage = restrictExists ? "icon_star" : "icon_star_un";
                stars = Mathf.Abs(stars);
                var childCount = starsParent.childCount;
                for (int j = 0; j < childCount; j++)
                {
                    var starObject = starsParent.GetChild(j).GetComponent<Image>();
                    starObject.sprite = _spriteCache.GetSprite("MissionIcons/" + starsImage);
                    starObject.enabled = j < stars;
                }

                var missionImage = missionObject.GetComponent<Image>();
                // Divides out the ×4 scaling to get the native height, then scales the reference
                // offset; a native height of 21 gives an offset of 60, and 42 gives 120.
                var height = missionImage.rectTransform.sizeDelta.y / 4f;
                var offsetToBot = height / STARS_Y_SPACE.x * STARS_Y_SPACE.y;
                // Shifts the star row right by half a spacing per hidden star to centre the
                // visible ones; e.g. 5 children with 3 shown give (5 - 3) * 30 / 2 = 30.
                var xOffset = (childCount - stars) * STARS_SPACE / 2f;
                starsParent.localPosition = new Vector3(xOffset, offsetToBot, 0f);
            }

            var text = missionObject.transform.Find("text").GetComponent<Text>();
            text.text = mission.Level.ToString();

            // The lambda captures this mission's id, so each icon opens its own mission.
            missionObject.GetComponent<Button>().onClick.AddListener(() => ButtonClicked(mission.Id));

            // Added only after a successful placement, so _currentMissions and _missionsObjects
            // hold matching entries.
            _currentMissions.Add(mission);
            var missionOnMap = new UIMissionOnMap();
            missionOnMap.Id = mission.Id;
            missionOnMap.MissionObject = missionObject;
            _missionsObjects.Add(missionOnMap);
        }

        /// <summary>
        /// Collects the ids of all free cells (value 1) and picks one uniformly; the int overload
        /// of Random.Range excludes its upper bound, so the index stays within the collected ids.
        /// Returns -1 when no cell is free.
        /// </summary>
        private int getEmptyCell()
        {
            int[] emptyCellIds = new int[GRID_LENGTH * GRID_LENGTH];
            int emptyCells = 0;
            for (int i = 0; i < GRID_LENGTH; i++)
            {
                for (int j = 0; j < GRID_LENGTH; j++)
                {
                    if (_mapGrid[i, j] == 1)
                    {
                        emptyCellIds[emptyCells] = i + GRID_LENGTH * j;
                        emptyCells++;
                    }
                }
            }

            if (emptyCells > 0)
            {
                return emptyCellIds[Mathf.RoundToInt(UnityEngine.Random.Range(0, emptyCells))];
            }

            return -1;
        }

        /// <summary>
        /// Reopens the 3 by 5 block around (i, j) that closeCells sets, leaving border rows and
        /// columns and fixed cells unchanged.
        /// </summary>
        private void openCells(int i, int j)
        {
            for (int k = -1; k < 2; k++)
            {
                for (int l = -2; l < 3; l++)
                {
                    int toX = i + k;
                    int toY = j + l;
                    if (toY >= 0 && toY < GRID_LENGTH - 1 &&
                        toX != 0 && toX != GRID_LENGTH - 1 &&
                        toY != 0 && toY != GRID_LENGTH - 1)
                    {
                        if (_mapGrid[i + k, j + l] != -1) // not fixed
                        {
                            _mapGrid[i + k, j + l] = 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks columns i-1 to i+1 and rows j-2 to j+2 as taken so later random picks keep their
        /// distance; rows outside 0 to 8 are skipped and fixed cells stay -1. E.g. (7, 3) closes
        /// columns 6 to 8 and rows 1 to 5, except the fixed cells in rows 1 and 2.
        /// </summary>
        private void closeCells(int i, int j)
        {
            for (int k = -1; k < 2; k++)
            {
                for (int l = -2; l < 3; l++)
                {
                    if (j + l >= 0 && j + l < GRID_LENGTH - 1)
                    {
                        if (_mapGrid[i + k, j + l] != -1) // not fixed
                        {
                            _mapGrid[i + k, j + l] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits this object's rect into 10 cells per side, rounded to whole pixels; e.g. 960 by
        /// 540 gives 96 by 54.
        /// </summary>
        private void calculateGrid()
        {
            var rect = transform.GetComponent<RectTransform>().rect;
            _GRID_SIZE_X = Mathf.RoundToInt(rect.width / GRID_LENGTH);
            _GRID_SIZE_Y = Mathf.RoundToInt(rect.height / GRID_LENGTH);
        }
    }
}
