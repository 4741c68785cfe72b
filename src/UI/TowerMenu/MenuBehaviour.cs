/*
 * Builds and maintains the tower loadout screen: one weapon slot per floor, a grid of defender
 * cells per floor, and a fixed row of spell slots, each filled with draggable cards that reflect
 * the player model. refresh rebuilds the slot grids first and the cards second, because card
 * placement looks slots up in the dictionaries that the slot builders fill. Touching a slot or
 * card opens the roster screen through the backstack, and the chosen cell index and floor are
 * stored in fields. When that screen pops back at this menu's depth, the result is written into
 * the model and the affected grid is rebuilt. Handlers subscribed at injection keep enable states
 * and counters in step with model events, and the subscriptions are disposed on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Utility;

namespace Assets.Scripts.UI.TowerMenu
{
    /// <summary>
    /// BackstackLevel and handleDestroy come from BackstackHandlerBehaviour; popBackstackHandler
    /// compares BackstackLevel against each pop event's depth.
    /// </summary>
    public class MenuBehaviour : BackstackHandlerBehaviour
    {
        /// <summary>
        /// These keys prefix every tag built with EventIdHelper.WrapId, so handleCellTouch can tell
        /// through DewrapId which kind of slot or card raised a touch.
        /// </summary>
        private const string DEFENDER_KEY = "defender_key";
        private const string WEAPON_KEY = "weapon_key";
        private const string SPELL_KEY = "spell_key";
        /// <summary>
        /// Sets how many spell slots and spell cards are built, whatever Properties.MaxSpells is;
        /// MaxSpells only decides whether the slots are enabled.
        /// </summary>
        private const int MAX_SPELL_SLOTS = 5;

        /// <summary>
        /// Inspector references. The three grids are cleared and refilled by the slot builders,
        /// while cards are parented to this object and then moved onto slots.
        /// </summary>
        public GameObject WeaponsGrid;
        public GameObject DefendersGrid;
        public GameObject MagicGrid;
        public Text FreeDefendersCounter;
        public Text FreeSpellsCounter;
        
        /// <summary>
        /// Slot lookup tables filled by the init...Slots methods and read when cards are placed and
        /// when enable states change. Weapon entries exist only for floors present in TowerZones,
        /// each floor has MaxCells defender entries for every enum value, and spell entries are
        /// keyed 0 to MAX_SPELL_SLOTS - 1.
        /// </summary>
        private Dictionary<EZoneType, GameObject> _weaponsSlots = new Dictionary<EZoneType, GameObject>();
        private Dictionary<EZoneType, Dictionary<int, GameObject>> _defendersSlots = new Dictionary<EZoneType, Dictionary<int, GameObject>>();
        private Dictionary<int, GameObject> _spellsSlots = new Dictionary<int, GameObject>();

        /// <summary>
        /// Hold the defender cell or spell slot touched last, so that the roster result arriving
        /// later in popBackstackHandler is applied to it. _selectedCellFloor stays null until a
        /// defender cell is touched.
        /// </summary>
        private int _selectedCellIndex;
        private EZoneType? _selectedCellFloor;

        private EventService _eventService;
        private UiService _uiService;
        private GameModelService _gameModelService;
        private DefendersManager _defendersManager;
        private MagicManager _magicManager;
        private IBackendClient _backendClient;
        private TutorialService _tutorialService;
        private SoundManager _soundManager;

        /// <summary>
        /// Set after the first refresh. OnEnable also runs before Start on the first activation,
        /// and this flag keeps it from sending a tutorial trigger before slots and cards exist.
        /// </summary>
        private bool _hasRefreshed;

        private SubscriptionHolder _subscriptions;

        
        [Inject]
        public void Inject(
            SoundManager soundManager,
            EventService eventService,
            UiService uiService,
            GameModelService gameModelService,
            DefendersManager defendersManager,
            MagicManager magicManager,
            IBackendClient backendClient,
            TutorialService tutorialService)
        {
            _soundManager = soundManager;
            _eventService = eventService;
            _uiService = uiService;
            _gameModelService = gameModelService;
            _defendersManager = defendersManager;
            _magicManager = magicManager;
            _backendClient = backendClient;
            _tutorialService = tutorialService;

            // Every handler subscribed here returns true after acting, and the holder is disposed
            // in handleDestroy.
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<UiButtonPressedEvent>(handleCellTouch);
            _subscriptions.Subscribe<UiPopBackstack>(popBackstackHandler);
            _subscriptions.Subscribe<WeaponAssignedEvent>(handleWeaponAssignedEvent);
            _subscriptions.Subscribe<TowerZoneModelChangedEvent>(handleTowerZoneModelChanged);
            _subscriptions.Subscribe<SpellAssignmentChangedEvent>(handleSpellAssignmentChanged);
            _subscriptions.Subscribe<TowerUpgradedEvent>(handleTowerUpgraded);
            _subscriptions.Subscribe<UiDragStartedEvent>(handleDragStarted);
        }



        /// <summary>
        /// The first full build of the screen; later full rebuilds happen only on
        /// TowerUpgradedEvent.
        /// </summary>
        public void Start()
        {
            refresh();
        }


        protected override void handleDestroy()
        {
            _subscriptions.Dispose();
        }

        public void HandleUpgradeButtonClick()
        {
            // Plays the button sound, then pushes the building screen onto the backstack with no
            // parameters.
            _soundManager.SoundPlayByType("Button_3");
            _uiService.AddToBackstack("Buildings\\Building", null);
        }

        public void HandleBackButtonClick()
        {
            // The save is not awaited. The menu pops and the town tutorial trigger is sent at
            // once, and a failed save is only logged from the callback.
            _backendClient.SaveAssignments(_gameModelService.PlayerModel, (error) =>
            {
                if (error != null)
                {
                    Debug.LogError(error);
                }
            });
            
            _uiService.PopBackstack(null);
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.Town), null);
        }

        /// <summary>
        /// Slots come before cards: initWeapons, initDefenders and initSpells index into the slot
        /// dictionaries that the three init...Slots calls have just filled.
        /// </summary>
        private void refresh()
        {
            initWeaponsSlots();
            initDefendersSlots();
            initSpellsSlots();
            initWeapons();
            initDefenders();
            initSpells();
            _hasRefreshed = true;
            // The trigger waits for the end of the frame, so objects destroyed and created during
            // this frame's rebuild have settled before the tutorial reacts.
            StartCoroutine(sendTutorialTriggerAfterFrame());
        }

        /// <summary>
        /// Sends the tower menu tutorial trigger again each time the menu is shown after its first
        /// build.
        /// </summary>
        private void OnEnable()
        {
            if (_hasRefreshed)
            {
                StartCoroutine(sendTutorialTriggerAfterFrame());
            }
        }

        private IEnumerator sendTutorialTriggerAfterFrame()
        {
            yield return new WaitForEndOfFrame();
            
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.TowerMenu), null);
        }

        /// <summary>
        /// Destroys the old weapon slots, then creates one slot for each EZoneType name. Floors
        /// present in TowerZones get an enabled drag slot, tagged with that floor's weapon kind and
        /// stored in _weaponsSlots; other floors get a closed slot and no dictionary entry.
        /// </summary>
        private void initWeaponsSlots()
        {
            foreach (Transform item in WeaponsGrid.transform)
            {
                Destroy(item.gameObject);
            }
            // One description builder serves every slot, and the factory gets a fresh Build() for
            // each item.
            FactoryDescriptionBuilder factoryDescription =
                FactoryDescriptionBuilder
                    .Object(EFactoryType.UI)
                    .Parent(WeaponsGrid)
                    .Prefab("TowerMenu\\WeaponSlot");
            // Names are parsed back to enum values below, so one slot exists for each declared
            // enum member, in the order Enum.GetNames returns them.
            string[] names = Enum.GetNames(typeof(EZoneType));
            for (int i = 0, l = names.Length; i < l; ++i)
            {
                GameObject item = _uiService.Factory.Create(factoryDescription.Build());
                WeaponSlotBehaviour weaponSlot = item.GetComponent<WeaponSlotBehaviour>();
                EZoneType zoneType = (EZoneType) Enum.Parse(typeof(EZoneType), names[i]);
                TowerZoneModel towerZoneModel =
                    _gameModelService.PlayerModel.TowerZones.FirstOrDefault((zone) => zone.ZoneType == zoneType);
                if (towerZoneModel != null)
                {
                    weaponSlot.SetFloor(zoneType);
                    DragSlotBehaviour dragSlotBehaviour = item.GetComponent<DragSlotBehaviour>();
                    dragSlotBehaviour.Enabled = true;
                    // Takes the Kind of the first owned weapon mapped to this floor. If no owned
                    // weapon matches, the id is null.
                    string id = _gameModelService.PlayerModel.Weapons.Select((w) => _gameModelService.GetWeapon(w.Kind)).Where((w) => w.ZoneType == zoneType).FirstOrDefault()?.Kind;
                    dragSlotBehaviour.Tag = EventIdHelper.WrapId(WEAPON_KEY, id);
                    _weaponsSlots[zoneType] = item;
                }
                else
                {
                    // Closes both the visual slot and its drag target, so an unowned floor neither
                    // shows a weapon nor accepts drops.
                    weaponSlot.Open(false);
                    item.GetComponent<DragSlotBehaviour>().Open(false);
                }
            }
            // Forces the grid layout to be computed in this frame, before cards are moved onto the
            // new slots.
            LayoutRebuilder.ForceRebuildLayoutImmediate(WeaponsGrid.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Removes the existing weapon cards among this object's children. It then creates one card
        /// for each tower zone whose VisibleAssignment is true, using that zone's AssignedWeapon,
        /// and moves the card onto its floor's slot.
        /// </summary>
        private void initWeapons()
        {
            foreach (Transform item in gameObject.transform)
            {
                if (item.gameObject.GetComponent<WeaponCardBehaviour>() != null)
                {
                    Destroy(item.gameObject);
                }
            }
            
            List<WeaponModel> assignedWeapons =  _gameModelService.PlayerModel.TowerZones
                .Where((tz) => tz.VisibleAssignment == true)
                .Select((TowerZoneModel tz) =>
                {
                    return _gameModelService.GetWeapon(tz.AssignedWeapon);
                }).ToList();



            foreach (WeaponModel weapon in assignedWeapons)
            {
                FactoryDescriptionBuilder factoryDescription =
                    FactoryDescriptionBuilder
                        .Object(EFactoryType.UI)
                        .Parent(gameObject)
                        .Prefab("TowerMenu\\WeaponCard");
                GameObject item = _uiService.Factory.Create(factoryDescription.Build());
                WeaponCardBehaviour cardBehaviour = item.GetComponent<WeaponCardBehaviour>();
                cardBehaviour.SetModel(weapon);
                DragObjectBehaviour dragObject = item.GetComponent<DragObjectBehaviour>();
                // Relies on _weaponsSlots holding an entry for the weapon's own ZoneType, which
                // initWeaponsSlots adds only for floors present in TowerZones.
                dragObject.MoveToSlot(_weaponsSlots[weapon.ZoneType]);
                // The tag carries the weapon kind, so a touch on the card goes through the weapon
                // branch of handleCellTouch.
                cardBehaviour.Tag = EventIdHelper.WrapId(WEAPON_KEY, weapon.Kind);
                cardBehaviour.Enabled = true;
                cardBehaviour.SetMode(WeaponCardMode.TowerMenu);
            }
        }
        
        /// <summary>
        /// Creates TowerZoneModel.MaxCells defender cells for every floor. On owned floors each
        /// cell is tagged with its index and carries its floor as Data; it stays enabled while
        /// calcFreeCount is above zero and is shown disabled and not droppable otherwise. Unowned
        /// floors get closed, disabled cells. The counter is reset to 0 / max here, and
        /// handleTowerZoneModelChanged later writes the real assigned count.
        /// </summary>
        private void initDefendersSlots()
        {
            foreach (Transform item in DefendersGrid.transform)
            {
                Destroy(item.gameObject);
            }
            FactoryDescriptionBuilder factoryDescription =
                FactoryDescriptionBuilder
                    .Object(EFactoryType.UI)
                    .Parent(DefendersGrid)
                    .Prefab("TowerMenu\\DefenderSlot");

            // Computed once before the loops, so one free count decides every cell on every floor.
            // Example: MaxDefenders 4 with 4 assigned gives 0, and every owned cell, occupied or
            // not, starts disabled.
            int freeCount = calcFreeCount();

            
            string[] names = Enum.GetNames(typeof(EZoneType));
            for (int i = 0, l = names.Length; i < l; ++i)
            {
                EZoneType zoneType = (EZoneType) Enum.Parse(typeof(EZoneType), names[i]);
                // Replaces the floor's cell table, so after this call it holds only the newly
                // created cells.
                _defendersSlots[zoneType] = new Dictionary<int, GameObject>();
                TowerZoneModel towerZoneModel =
                    _gameModelService.PlayerModel.TowerZones.FirstOrDefault((zone) => zone.ZoneType == zoneType);
                int enabledCells = 0;
                for (int j = 0, m = TowerZoneModel.MaxCells; j < m; ++j)
                {
                    GameObject item = _uiService.Factory.Create(factoryDescription.Build());
                    _defendersSlots[zoneType][j] = item;
                    DragSlotBehaviour dragSlotBehaviour = item.GetComponent<DragSlotBehaviour>();
                    if (towerZoneModel != null)
                    {
                        dragSlotBehaviour.Enabled = true;
                        // The tag holds only the cell index. The floor travels separately in Data
                        // and is read back as EZoneType? in handleCellTouch.
                        dragSlotBehaviour.Tag = EventIdHelper.WrapId(DEFENDER_KEY, j);
                        dragSlotBehaviour.Data = zoneType;
                        if (freeCount > 0)
                        {
                            enabledCells++;
                        }
                        else
                        {
                            DefenderSlotBehaviour defenderBehaviour = item.GetComponent<DefenderSlotBehaviour>();
                            defenderBehaviour.Disable();
                            dragSlotBehaviour.Enabled = false;
                            _defendersSlots[zoneType][j] = item;
                        }
                        dragSlotBehaviour.Open(true);
                    }
                    else
                    {
                        // Cells of floors missing from TowerZones are closed and never get a tag,
                        // so touching them reaches no branch of handleCellTouch.
                        dragSlotBehaviour.Open(false);
                        dragSlotBehaviour.Enabled = false;
                    }
                }
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(DefendersGrid.GetComponent<RectTransform>());
            int maximumDefenders = _gameModelService.PlayerModel.Properties.MaxDefenders;
            FreeDefendersCounter.text = string.Format("{0} / {1}", 0, maximumDefenders);
        }

        /// <summary>
        /// Removes the existing defender cards, then walks each tower zone's AssignedDefenders by
        /// index. An entry equal to Guid.Empty's string marks an empty cell; every other id gets a
        /// card placed in the cell with the same index and tagged with that index.
        /// </summary>
        private void initDefenders()
        {
            foreach (Transform item in gameObject.transform)
            {
                if (item.gameObject.GetComponent<DefenderCardBehaviour>() != null)
                {
                    Destroy(item.gameObject);
                }
            }

            FactoryDescriptionBuilder factoryDescription =
                FactoryDescriptionBuilder
                    .Object(EFactoryType.UI)
                    .Parent(gameObject)
                    .Prefab("TowerMenu\\DefenderCard");
            foreach (TowerZoneModel tower in _gameModelService.PlayerModel.TowerZones)
            {
                int i = 0;
                // Tracks the cell right after the last occupied one, or -1 when that would pass
                // the end. Example with MaxCells 4: defenders at 0 and 1 give 2, and a defender at
                // 3 gives -1. With no defenders the value stays 0.
                int emptySlotIndex = 0;
                // Iterates over a copied list, so the loop is unaffected by changes made to
                // AssignedDefenders while the cards are created.
                foreach (string defenderId in tower.AssignedDefenders.ToList())
                {
                    if (Guid.Empty.ToString() != defenderId)
                    {
                        GameObject item = _uiService.Factory.Create(factoryDescription.Build());
                        DefenderCardBehaviour defenderCard = item.GetComponent<DefenderCardBehaviour>();
                        defenderCard.SetModel(_gameModelService.GetDefender(defenderId));
                        DragObjectBehaviour dragObject = item.GetComponent<DragObjectBehaviour>();
                        // Indexes the floor's cell table with i, so AssignedDefenders must not
                        // place an occupied entry beyond the MaxCells cells built for that floor.
                        dragObject.MoveToSlot(_defendersSlots[tower.ZoneType][i]);
                        dragObject.Tag = EventIdHelper.WrapId(DEFENDER_KEY, i);
                        dragObject.Data = tower.ZoneType;
                        dragObject.Enabled = true;
                        emptySlotIndex = i + 1;
                        if (emptySlotIndex >= TowerZoneModel.MaxCells)
                        {
                            emptySlotIndex = -1;
                        }
                    }
                    i++;
                }

                // The range check filters out the -1 marker and any index past the floor's table.
                if (emptySlotIndex >= 0 && emptySlotIndex < _defendersSlots[tower.ZoneType].Count)
                {
                    DefenderSlotBehaviour emptySlot =
                        _defendersSlots[tower.ZoneType][emptySlotIndex].GetComponent<DefenderSlotBehaviour>();
                    if (emptySlot != null)
                    {
                        // Gives that free cell a per-floor object name built from the zone type,
                        // for example TowerDefenderEmptySlotOn followed by the floor name and
                        // Floor.
                        emptySlot.name = "TowerDefenderEmptySlotOn" + tower.ZoneType + "Floor";
                    }
                }
            }
        }

        /// <summary>
        /// Builds MAX_SPELL_SLOTS droppable slots, each tagged with its index, and disables them
        /// all once the assigned spell count reaches Properties.MaxSpells. The counter shows
        /// assigned / max and is blank when MaxSpells is 0 or less.
        /// </summary>
        private void initSpellsSlots()
        {
            foreach (Transform item in MagicGrid.transform)
            {
                Destroy(item.gameObject);
            }
            FactoryDescriptionBuilder factoryDescription =
                FactoryDescriptionBuilder
                    .Object(EFactoryType.UI)
                    .Parent(MagicGrid)
                    .Prefab("TowerMenu\\SpellSlot");
            for (int i = 0; i < MAX_SPELL_SLOTS; ++i)
            { 
                GameObject item = _uiService.Factory.Create(factoryDescription.Build());
                DragSlotBehaviour dragSlotBehaviour = item.GetComponent<DragSlotBehaviour>();
                dragSlotBehaviour.Enabled = true;
                dragSlotBehaviour.Tag = EventIdHelper.WrapId(SPELL_KEY, i);
                dragSlotBehaviour.Open(true);

                _spellsSlots[i] = item;
                // The condition does not depend on i, so all slots share one state. Example:
                // MaxSpells 2 with 2 assigned disables all five slots, occupied ones included.
                if (_gameModelService.PlayerModel.Properties.MaxSpells <= _gameModelService.PlayerModel.AssignedSpells.Count)
                {
                    SpellSlotBehaviour slotBehaviour = item.GetComponent<SpellSlotBehaviour>();
                    slotBehaviour.Disable();
                    dragSlotBehaviour.Enabled = false;
                }
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(MagicGrid.GetComponent<RectTransform>());
            
            int maxSpells = _gameModelService.PlayerModel.Properties.MaxSpells;
            int assignedSpells = _gameModelService.PlayerModel.AssignedSpells.Count;
            // Example: MaxSpells 3 with 1 assigned shows 1 / 3.
            FreeSpellsCounter.text = maxSpells > 0 ? string.Format("{0} / {1}", assignedSpells, maxSpells) : string.Empty;
        }

        /// <summary>
        /// Returns before touching any existing cards when the tutorial service disallows spells.
        /// Otherwise it creates a card for each slot index that has an entry in AssignedSpells;
        /// keys outside 0 to MAX_SPELL_SLOTS - 1 are never read.
        /// </summary>
        private void initSpells()
        {
            if (!_tutorialService.CanUseSpells())
            {
                return;
            }

            foreach (Transform item in gameObject.transform)
            {
                if (item.gameObject.GetComponent<SpellCardBehaviour>() != null)
                {
                    Destroy(item.gameObject);
                }
            }

            FactoryDescriptionBuilder factoryDescription =
                FactoryDescriptionBuilder
                    .Object(EFactoryType.UI)
                    .Parent(gameObject)
                    .Prefab("TowerMenu\\SpellCard");
            for (int i = 0; i < MAX_SPELL_SLOTS; ++i)
            {
                string spellKey;
                if (_gameModelService.PlayerModel.AssignedSpells.TryGetValue(i, out spellKey))
                {
                    GameObject item = _uiService.Factory.Create(factoryDescription.Build());
                    SpellCardBehaviour spellCard = item.GetComponent<SpellCardBehaviour>();
                    spellCard.SetModel(_gameModelService.GetSpell(spellKey));
                    DragObjectBehaviour dragObject = item.GetComponent<DragObjectBehaviour>();
                    dragObject.MoveToSlot(_spellsSlots[i]);
                    // The spell card's tag holds its slot index, the same form as the slot's tag,
                    // so touching either records the same index.
                    dragObject.Tag = EventIdHelper.WrapId(SPELL_KEY, i);
                    dragObject.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Unwraps the touched object's tag against each key in turn and opens the roster screen
        /// for the matching kind. Defender and spell touches store the cell index, and for
        /// defenders the floor from Data, for popBackstackHandler. A weapon touch stores nothing,
        /// because the returned weapon carries its own floor.
        /// </summary>
        private bool handleCellTouch(UiButtonPressedEvent arg)
        {
            string defenderId = EventIdHelper.DewrapId(DEFENDER_KEY, arg.Tag);
            if (defenderId != null)
            {
                // The tags were built from integer indices in the slot and card builders, so the
                // unwrapped string converts back to that index.
                _selectedCellIndex = Convert.ToInt32(defenderId);
                _selectedCellFloor = (arg.Data as EZoneType?);
                // RosterParams' second argument picks the roster list: 0 for defenders, 1 for
                // weapons, 2 for spells. Weapons also pass their floor.
                _uiService.AddToBackstack("TowerMenu\\Roster", new RosterParams(true, 0, null));
            }

            string weaponId = EventIdHelper.DewrapId(WEAPON_KEY, arg.Tag);
            if (weaponId != null)
            {
                // A weapon tag holds a weapon kind, and that kind is resolved here to find the
                // floor passed to the roster.
                WeaponModel weapon = _gameModelService.GetWeapon(weaponId);
                _uiService.AddToBackstack("TowerMenu\\Roster", new RosterParams(true, 1, weapon.ZoneType));
            }

            string spellId = EventIdHelper.DewrapId(SPELL_KEY, arg.Tag);
            if (spellId != null)
            {
                _selectedCellIndex = Convert.ToInt32(spellId);
                _uiService.AddToBackstack("TowerMenu\\Roster", new RosterParams(true, 2, null));
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the weapon slots before the cards, so initWeapons finds fresh entries in
        /// _weaponsSlots.
        /// </summary>
        private bool handleWeaponAssignedEvent(WeaponAssignedEvent arg)
        {
            initWeaponsSlots();
            initWeapons();
            return true;
        }

        /// <summary>
        /// Counts defenders that are already assigned to some floor and returns MaxDefenders
        /// minus that. Example: MaxDefenders 6 with 4 assigned gives 2.
        /// </summary>
        private int calcFreeCount()
        {
            int assignedCount = 0;
            foreach (DefenderPersistentModel defender in _gameModelService.PlayerModel.Defenders)
            {
                // A defender counts once however many floors list its Id.
                bool isAssigned = _gameModelService.PlayerModel.TowerZones.Where((tz) => tz.AssignedDefenders.Contains(defender.Id)).Any();
                if (isAssigned)
                    assignedCount++;
            }
            return _gameModelService.PlayerModel.Properties.MaxDefenders - assignedCount;
        }

        /// <summary>
        /// Recomputes the cell states for every owned floor. Occupied cells are always enabled, and
        /// empty cells are enabled only while calcFreeCount is above zero. The counter then shows
        /// MaxDefenders minus the free count as the assigned number; for example, MaxDefenders 6
        /// with 2 free shows 4 / 6.
        /// </summary>
        private bool handleTowerZoneModelChanged(TowerZoneModelChangedEvent towerZoneModelChangedEvent)
        {
            int freeCount = calcFreeCount();
            foreach (TowerZoneModel towerZoneModel in _gameModelService.PlayerModel.TowerZones)
            {
                int enabledCells = 0;
                for (int i = 0; i < TowerZoneModel.MaxCells; ++i)
                {
                    // Reads AssignedDefenders from 0 to MaxCells - 1, so each zone's list must
                    // hold at least MaxCells entries, with empty cells stored as Guid.Empty's
                    // string.
                    if (Guid.Empty.ToString() != towerZoneModel.AssignedDefenders[i])
                    {
                        // Only floors in TowerZones are visited, so cells of unowned floors keep
                        // the closed state set by initDefendersSlots.
                        _defendersSlots[towerZoneModel.ZoneType][i].GetComponent<DefenderSlotBehaviour>().Enable();
                        _defendersSlots[towerZoneModel.ZoneType][i].GetComponent<DragSlotBehaviour>().Enabled = true;
                        continue;
                    }

                    if (freeCount > 0)
                    {
                        _defendersSlots[towerZoneModel.ZoneType][i].GetComponent<DefenderSlotBehaviour>().Enable();
                        _defendersSlots[towerZoneModel.ZoneType][i].GetComponent<DragSlotBehaviour>().Enabled = true;
                        enabledCells++;
                    }
                    else
                    {
                        _defendersSlots[towerZoneModel.ZoneType][i].GetComponent<DefenderSlotBehaviour>().Disable();
                        _defendersSlots[towerZoneModel.ZoneType][i].GetComponent<DragSlotBehaviour>().Enabled = false;
                    }

                }
            }
            int maximumDefenders = _gameModelService.PlayerModel.Properties.MaxDefenders;
            FreeDefendersCounter.text = string.Format("{0} / {1}", maximumDefenders - freeCount, maximumDefenders);
            return true;
        }

        /// <summary>
        /// Updates the spell counter and puts all MAX_SPELL_SLOTS slots into one shared state:
        /// disabled once the assigned count reaches MaxSpells, enabled otherwise. Unlike
        /// initSpellsSlots, this also re-enables slots.
        /// </summary>
        private bool handleSpellAssignmentChanged(SpellAssignmentChangedEvent e)
        {
            int maxSpells = _gameModelService.PlayerModel.Properties.MaxSpells;
            int assignedSpells = _gameModelService.PlayerModel.AssignedSpells.Count;
            FreeSpellsCounter.text = maxSpells > 0 ? string.Format("{0} / {1}", assignedSpells, maxSpells) : 
                string.Empty;

            for (int i = 0; i < MAX_SPELL_SLOTS; ++i)
            {

                if (maxSpells <= assignedSpells)
                {
                    _spellsSlots[i].GetComponent<SpellSlotBehaviour>().Disable();
                    _spellsSlots[i].GetComponent<DragSlotBehaviour>().Enabled = false;
                    continue;
                }

                _spellsSlots[i].GetComponent<SpellSlotBehaviour>().Enable();
                _spellsSlots[i].GetComponent<DragSlotBehaviour>().Enabled = true;
            }
            return true;
        }

        /// <summary>
        /// Runs the same full rebuild as Start, including a second tutorial trigger at the end of
        /// the frame.
        /// </summary>
        private bool handleTowerUpgraded(TowerUpgradedEvent e)
        {
            refresh();
            return true;
        }

        /// <summary>
        /// When a defender or spell card starts being dragged, shows every cell of that kind as
        /// enabled, including cells disabled by the limits. Defender cells are visited only for
        /// floors in TowerZones, and the DragSlotBehaviour Enabled flags are left as they were.
        /// </summary>
        private bool handleDragStarted(UiDragStartedEvent e)
        {
            if (e.GameObject.GetComponent<DefenderCardBehaviour>() != null)
            {
                foreach (TowerZoneModel towerZoneModel in _gameModelService.PlayerModel.TowerZones)
                {
                    for (int i = 0; i < TowerZoneModel.MaxCells; ++i)
                    {
                        _defendersSlots[towerZoneModel.ZoneType][i].GetComponent<DefenderSlotBehaviour>().Enable();
                    }
                }
            }
            else if (e.GameObject.GetComponent<SpellCardBehaviour>() != null)
            {
                for (int i = 0; i < MAX_SPELL_SLOTS; ++i)
                {
                    _spellsSlots[i].GetComponent<SpellSlotBehaviour>().Enable();
                }
            }
            return true;
        }

        /// <summary>
        /// Only a pop landing at this menu's own depth is applied. The result's runtime type
        /// decides whether it is a weapon, defender or spell assignment, and null fields are
        /// ignored.
        /// </summary>
        private bool popBackstackHandler(UiPopBackstack arg)
        {
            if (arg.CurrentDepth != BackstackLevel)
            {
                return true;
            }
                
                WeaponSelectorResult weaponResult = arg.Result as WeaponSelectorResult;
                if (weaponResult != null && weaponResult.Weapon != null)
                {
                    TowerZoneModel tower =
                        _gameModelService.PlayerModel.TowerZones.FirstOrDefault((z) =>
                            z.ZoneType == weaponResult.Weapon.ZoneType);
                    // Writes the weapon kind onto the zone whose floor matches the weapon, then
                    // announces the change; this menu's handleWeaponAssignedEvent rebuilds the
                    // weapon grid in response.
                    tower.AssignedWeapon = weaponResult.Weapon.Kind;
                    _eventService.SendMessage(new WeaponAssignedEvent(weaponResult.Weapon.Kind), null);
                    
                }
                

                DefenderSelectorResult defenderResult = arg.Result as DefenderSelectorResult;
                if (defenderResult != null && defenderResult.Defender != null)
                {
                    // Uses the floor stored by handleCellTouch. While _selectedCellFloor is null
                    // no zone matches, and the result is dropped.
                    TowerZoneModel tower =
                        _gameModelService.PlayerModel.TowerZones.FirstOrDefault((z) =>
                            z.ZoneType == _selectedCellFloor);
                    if (tower != null)
                    {
                        // Looks up whatever occupies the chosen cell and removes it only when
                        // GetDefender returns a model, so the cell is freed before the new
                        // defender is assigned to the same index.
                        DefenderModel defenderModel =
                            _gameModelService.GetDefender(tower.AssignedDefenders[_selectedCellIndex]);
                        if (defenderModel != null)
                        {
                            _defendersManager.RemoveDefender(defenderModel);
                        }

                        _defendersManager.AssignDefender(defenderResult.Defender, tower, _selectedCellIndex);
                        // Rebuilds the cells before the cards, so initDefenders places cards into
                        // fresh entries. This also resets the counter text to 0 / max.
                        initDefendersSlots();
                        initDefenders();
                    }
                }

                SpellSelectorResult spellResult = arg.Result as SpellSelectorResult;
                if (spellResult != null && spellResult.Spell != null)
                {
                    // Assigns the spell to the slot index stored when that slot or card was
                    // touched, then rebuilds the spell slots and cards.
                    _magicManager.AssignSpell(spellResult.Spell.Kind, _selectedCellIndex);
                    initSpellsSlots();
                    initSpells();
                }
            return true;
        }
    }
}
