/*
 * Builds the defenders tab of the roster: a background stack sized to the number of rows, then one
 * card per owned defender, padded with empty cards to fill the grid. Start counts the defenders,
 * reads QuickAssign from a RosterBehaviour two levels up, builds the background at once and the
 * cards in a coroutine. Touches arrive as UiButtonPressedEvent tags. In quick-assign mode a
 * healthy, unassigned defender is returned to the previous screen; otherwise its info screen
 * opens.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefendersRosterTabBehaviour: MonoBehaviour
    {
        private const string DEFENDER_ROSTER_KEY = "defender_roster_key";
        private const int ROW_LENGTH = 5;
        private const int MIN_ROWS = 4;
        
        public GameObject Content;
        public GameObject Background;

        public GameObject AnyRosterBgSpaceTopPrefab;
        public GameObject DefendersRosterBgTopPrefab;
        public GameObject DefendersRosterBgCenterPrefab;
        public GameObject AnyRosterBgSpaceBottomPrefab;
        public GameObject DefenderRosterCardPrefab;

        private int _count;
        private int _rows;
        private bool _quickAssign;
        
        private EventService _eventService;
        private UiService _uiService;
        private ExternalPrefabFactory _externalPrefabFactory;
        private GameModelService _gameModelService;
        private SubscriptionHolder _subscriptions;
        
        [Inject]
        public void Inject(EventService eventService, UiService uiService, GameModelService gameModelService, ExternalPrefabFactory externalPrefabFactory)
        {
            _eventService = eventService;
            _uiService = uiService;
            _externalPrefabFactory = externalPrefabFactory;
            _gameModelService = gameModelService;
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<UiButtonPressedEvent>(handleCellTouch);
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }
        
        public void Start()
        {
            _count = _gameModelService.PlayerModel.Defenders.Count;
            // Five cards per row; for example, 7 defenders give 2 rows.
            _rows = Mathf.CeilToInt(_count/(float)ROW_LENGTH);
            
            var rosterBehaviour = gameObject.transform.parent.parent.gameObject.GetComponent<RosterBehaviour>();
            if (rosterBehaviour != null)
            {
                // Without a RosterBehaviour there, _quickAssign keeps its default false.
                _quickAssign = rosterBehaviour.QuickAssign;
            }
            
            initBackground();
            StartCoroutine(initDefenders());
        }
        
        private void initBackground()
        {
            var spaceTopFactoryDescription =
                FactoryDescriptionBuilder
                    .Prototype(AnyRosterBgSpaceTopPrefab)
                    .UseDefaultPrefabPosition()
                    .Parent(Background)
                    .Build();
            _externalPrefabFactory.Create(spaceTopFactoryDescription);

            var topFactoryDescription =
                FactoryDescriptionBuilder
                    .Prototype(DefendersRosterBgTopPrefab)
                    .UseDefaultPrefabPosition()
                    .Parent(Background)
                    .Build();
            _externalPrefabFactory.Create(topFactoryDescription);


            // At least MIN_ROWS center pieces are stacked, each given its row index so the side
            // borders vary.
            for (var i = 0; i < Math.Max(_rows,MIN_ROWS); i++)
            {
                var centerFactoryDescription =
                    FactoryDescriptionBuilder
                    .Prototype(DefendersRosterBgCenterPrefab)
                    .UseDefaultPrefabPosition()
                        .Parent(Background)
                    .Build();
                var centerBg = _externalPrefabFactory.Create(centerFactoryDescription);
                var centerBehaviour = centerBg.GetComponent<DefendersRosterBgCenterBehaviour>();
                centerBehaviour.SetIndex(i);   
            }
            
            // The same top description is reused and then rotated to close the stack at the
            // bottom.
            var botomBgTop = _externalPrefabFactory.Create(topFactoryDescription);
            var bottomBehaviour = botomBgTop.GetComponent<DefendersRosterBgTopBehaviour>();
            bottomBehaviour.Rotate();

            var botomSpaceFactoryDescription =
                FactoryDescriptionBuilder
                    .Prototype(AnyRosterBgSpaceBottomPrefab)
                    .UseDefaultPrefabPosition()
                    .Parent(Background)
                    .Build();
            _externalPrefabFactory.Create(botomSpaceFactoryDescription);
        }

        private IEnumerator initDefenders()
        {
            var builder = FactoryDescriptionBuilder
                .Prototype(DefenderRosterCardPrefab)
                .UseDefaultPrefabPosition()
                .Parent(Content)
                .Build();
            foreach (var persistent in _gameModelService.PlayerModel.Defenders)
            {
                var defModel = _gameModelService.GetDefender(persistent.Id);
                var card = _externalPrefabFactory.Create(builder);
                var behaviour = card.GetComponent<DefenderRosterCardBehaviour>();
                // SetModel runs the card's construction right away, so each card shows its state
                // as soon as it exists.
                behaviour.SetModel(defModel);
                behaviour.SetMode(_quickAssign ? RosterMode.PurpleRoster : RosterMode.BlueRoster);
                // The tag wraps the defender Id with DEFENDER_ROSTER_KEY so handleCellTouch can
                // recognise this roster's cards; filler cards get no tag and are not set Enabled.
                behaviour.Tag = EventIdHelper.WrapId(DEFENDER_ROSTER_KEY, defModel.Id);
                behaviour.Enabled = true;
            }

            var add = _rows < MIN_ROWS ? (MIN_ROWS - _rows) * ROW_LENGTH : 0;
            // The grid is filled to max(rows, 4) rows of 5: 7 defenders give add 10 and 10 + 10 −
            // 7 = 13 fillers (20 cells); 23 give 25 − 23 = 2; none gives 20.
            for (var i = 0; i < add + _rows * ROW_LENGTH - _count; i++)
            {
                var card = _externalPrefabFactory.Create(builder);
                var behaviour = card.GetComponent<DefenderRosterCardBehaviour>();
                behaviour.SetModel(null);
                behaviour.SetMode(_quickAssign ? RosterMode.PurpleRoster : RosterMode.BlueRoster);
            } 
            
            // Waits until the end of the frame in which the cards were created before firing the
            // tutorial trigger.
            yield return new WaitForEndOfFrame();
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.RosterMenuDefenderTab));
        }
            
        private bool canBeAssigned(DefenderModel defender)
        {
            // Reads the model's Health.Value, not the healing the cards compute over time.
            bool isHealthful = defender.Health.Value == defender.Health.MaxValue;
            bool isAssigned = _gameModelService.PlayerModel.TowerZones.Where(tz => tz.AssignedDefenders.Contains(defender.Id)).Any();
            return isHealthful && !isAssigned;
        }
        
        private bool handleCellTouch(UiButtonPressedEvent arg)
        {
            var id = EventIdHelper.DewrapId(DEFENDER_ROSTER_KEY, arg.Tag);
            // Tags that do not dewrap to an Id are ignored.
            if (id != null)
            {
                var defModel = _gameModelService.GetDefender(id);
                if (_quickAssign)
                {
                    // In quick-assign mode a damaged or already assigned defender ignores the
                    // touch.
                    if (canBeAssigned(defModel))
                    {
                        _uiService.PopBackstack(new DefenderSelectorResult(defModel));
                        _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.TowerMenu));
                    }
                }
                else
                {
                    var persistent = _gameModelService.PlayerModel.Defenders.Where(d => d.Id == defModel.Id).FirstOrDefault();
                    var parameters = new TowerMenuDefenderInfoParams(defModel, persistent);
                    _uiService.AddToBackstack("TowerMenu\\DefenderInfo", parameters);
                }
            }
            
            return true;
        }
    }
}
