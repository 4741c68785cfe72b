/*
 * Builds the magic tab of the roster: a background sized to the number of spell rows, and a grid
 * of the player's spell cards padded with empty cards. Start reads the quick-assign flag from a
 * RosterBehaviour two levels up, gathers the spells, lays out the background, and then fills the
 * cards in a coroutine that raises a tutorial trigger at the end of the frame. Card taps arrive as
 * UiButtonPressedEvent through the event service. In quick-assign mode, an assignable spell pops
 * the backstack with a SpellSelectorResult; otherwise the spell's info screen is pushed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.UI.TowerMenu
{
    public class MagicRosterTabBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Prefix wrapped around each spell kind in card tags, so tap events from other buttons can
        /// be told apart.
        /// </summary>
        private const string SPELL_ROSTER_KEY = "spell_roster_key";

        private const int ROW_LENGTH = 3;

        /// <summary>
        /// Minimum grid height: with fewer spells, the background and the empty cards still fill
        /// five rows.
        /// </summary>
        private const int MIN_ROWS = 5;

        public GameObject Content;

        public GameObject Background;

        public GameObject AnyRosterBgSpaceTopPrefab;

        public GameObject WeaponsRosterBgTopPrefab;

        public GameObject WeaponsRosterBgCenterPrefab;

        public GameObject AnyRosterBgSpaceBottomPrefab;

        public GameObject SpellCardPrefab;

        private int _count;

        private int _rows;

        private bool _quickAssign;

        private List<SpellPersistentModel> _spells;

        private EventService _eventService;

        private UiService _uiService;

        private ExternalPrefabFactory _externalPrefabFactory;

        private GameModelService _gameModelService;

        private SubscriptionHolder _subscriptions;

        [Inject]
        public void Inject(
            EventService eventService,
            UiService uiService,
            GameModelService gameModelService,
            ExternalPrefabFactory externalPrefabFactory)
        {
            _eventService = eventService;
            _uiService = uiService;
            _externalPrefabFactory = externalPrefabFactory;
            _gameModelService = gameModelService;

            // The subscription lasts until OnDestroy disposes it, so taps are handled only while
            // this tab exists.
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<UiButtonPressedEvent>(handleCellTouch);
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        public void Start()
        {
            // The RosterBehaviour is looked up two parents up; without one, the tab stays in
            // normal mode rather than quick-assign.
            var behaviour = gameObject.transform.parent.parent.gameObject.GetComponent<RosterBehaviour>();

            if (behaviour != null)
            {
                _quickAssign = behaviour.QuickAssign;
            }

            gatherSpells();

            initBackground();
            StartCoroutine(initSpells());
        }

        private void gatherSpells()
        {
            _spells = _gameModelService.PlayerModel.Spells;
            _count = _spells.Count;
            // Rows round up: 7 spells give ceil(7 / 3) = 3 rows, with the last row partly empty.
            _rows = Mathf.CeilToInt(_count / (float) ROW_LENGTH);
        }

        /// <summary>
        /// Stacks, under Background, a top spacer and a top edge, then one centre piece per row (at
        /// least MIN_ROWS, each given its index). After those come a second top edge, rotated to
        /// serve as the bottom, and a bottom spacer.
        /// </summary>
        private void initBackground()
        {
            var builder = FactoryDescriptionBuilder.
                Prototype(AnyRosterBgSpaceTopPrefab).
                UseDefaultPrefabPosition().
                Parent(Background).
                Build();
            _externalPrefabFactory.Create(builder);

            var topBuilder = FactoryDescriptionBuilder.
                Prototype(WeaponsRosterBgTopPrefab).
                UseDefaultPrefabPosition().
                Parent(Background).
                Build();
            _externalPrefabFactory.Create(topBuilder);

            for (int i = 0; i < Math.Max(_rows, MIN_ROWS); i++)
            {
                builder = FactoryDescriptionBuilder.
                    Prototype(WeaponsRosterBgCenterPrefab).
                    UseDefaultPrefabPosition().
                    Parent(Background).
                    Build();

                GameObject item = _externalPrefabFactory.Create(builder);
                var behaviour = item.GetComponent<DefendersRosterBgCenterBehaviour>();
                behaviour.SetIndex(i);
            }

            var bottomItem = _externalPrefabFactory.Create(topBuilder);
            var bottomBehaviour = bottomItem.GetComponent<DefendersRosterBgTopBehaviour>();
            bottomBehaviour.Rotate();

            builder = FactoryDescriptionBuilder.
                Prototype(AnyRosterBgSpaceBottomPrefab).
                UseDefaultPrefabPosition().
                Parent(Background).
                Build();
            _externalPrefabFactory.Create(builder);
        }

        private IEnumerator initSpells()
        {
            var builder = FactoryDescriptionBuilder.
                Prototype(SpellCardPrefab).
                UseDefaultPrefabPosition().
                Parent(Content).
                Build();

            foreach (var spell in _spells)
            {
                GameObject item = _externalPrefabFactory.Create(builder);
                var behaviour = item.GetComponent<SpellRosterCardBehaviour>();
                behaviour.SetModel(_gameModelService.GetSpell(spell.Kind));
                behaviour.SetMode(_quickAssign? RosterMode.PurpleRoster: RosterMode.BlueRoster);
                // Only real spell cards get a tag and are enabled; the empty filler cards below
                // get neither, so tapping them raises no spell lookup here.
                behaviour.Tag = EventIdHelper.WrapId(SPELL_ROSTER_KEY, spell.Kind);
                behaviour.Enabled = true;
            }

            // Filler cards complete the last row and pad the grid up to MIN_ROWS. With 7 spells
            // and 3 rows, add = (5 − 3) × 3 = 6, so the loop makes 6 + 9 − 7 = 8 empty cards, 15
            // in all. With 20 spells and 7 rows, add is 0 and one filler completes the 21-card
            // grid.
            int add = _rows < MIN_ROWS? (MIN_ROWS - _rows)*ROW_LENGTH : 0;
            for (int i = 0; i < add + _rows*ROW_LENGTH - _count; i++)
            {
                GameObject item = _externalPrefabFactory.Create(builder);
                var behaviour = item.GetComponent<SpellRosterCardBehaviour>();
                behaviour.SetModel(null);
                behaviour.SetMode(_quickAssign? RosterMode.PurpleRoster: RosterMode.BlueRoster);
            }

            // The tutorial trigger is sent at the end of the frame, after all cards have been
            // created.
            yield return new WaitForEndOfFrame();
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.RosterMenuMagicTab));
        }

        /// <summary>
        /// A spell can be quick-assigned only when the player holds a positive count of it and no
        /// AssignedSpells entry already has that kind.
        /// </summary>
        private bool canBeAssigned(string spellKind)
        {
            int? count = _spells.
                Where(s => s.Kind == spellKind).
                Select(s => s.Count).
                FirstOrDefault();
            bool cardAlreadyAssigned = _gameModelService.PlayerModel.AssignedSpells.
                Where(pair => pair.Value == spellKind).
                Any();
            return count.HasValue && count.Value > 0 && !cardAlreadyAssigned;
        }

        private bool handleCellTouch(UiButtonPressedEvent arg)
        {
            // A null result means the tag is not a spell roster tag, so the event is ignored.
            string kind = EventIdHelper.DewrapId(SPELL_ROSTER_KEY, arg.Tag);
            if (kind != null)
            {
                SpellModel spell = _gameModelService.GetSpell(kind);
                if (_quickAssign)
                {
                    if (canBeAssigned(kind))
                    {
                        _uiService.PopBackstack(new SpellSelectorResult(spell));
                    }
                }
                else
                {
                    // The info screen gets both the spell model and the player's own record of
                    // that spell, which is null if the player has none.
                    var persistent = _gameModelService.PlayerModel.Spells.Where(s => s.Kind == spell.Kind).FirstOrDefault();
                    var param = new TowerMenuSpellInfoParams(spell, persistent, true);
                    _uiService.AddToBackstack("TowerMenu\\SpellInfo", param);
                }
            }
            return true;
        }
    }
}
