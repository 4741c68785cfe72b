/*
 * Shows a reminder text and sends DumbHintEvent hints during a started battle when the player
 * stays idle: first to pick a floor, then, once a floor is selected, to pick a sector. Battle
 * state, selection and defence zone events arm or clear two GameTimers. Update fires whichever
 * timer reports done, and rearms it instead while a tutorial stage plays or enemies move. Leaving
 * the Started state, or any in-battle selection, clears the text and dismisses all hints.
 */
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.Battle
{
    public class DumbTextBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Delays given to GameTimer before each hint; a postponed timer is rearmed with the same
        /// value.
        /// </summary>
        private const float DUMB_FLOOR_TIME = 3.0f;
        private const float DUMB_SECTOR_TIME = 3.0f;

        private EventService _eventService;
        private TimeService _timeService;
        private LocalizationService _localizationService;
        private TowerControllerBehaviour _towerController;
        private TutorialService _tutorialService;
        private SubscriptionHolder _subscriptions;

        /// <summary>
        /// A null timer means that hint is not pending.
        /// </summary>
        private GameTimer _dumbFloorTimer;
        private GameTimer _dumbSectorTimer;
        private EBattleState _battleState;
        private BattleManager _battleManager;

        [Inject]
        public void Inject(EventService eventService, TimeService timeService, LocalizationService localizationService, TowerControllerBehaviour towerController, TutorialService tutorialService, BattleManager battleManager)
        {
            _eventService = eventService;
            _timeService = timeService;
            _localizationService = localizationService;
            _towerController = towerController;
            _tutorialService = tutorialService;
            _battleManager = battleManager;

            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
            _subscriptions.Subscribe<InBattleSelectEvent>(handleInBattleSelect);
            _subscriptions.Subscribe<DefenceZoneStateChangedEvent>(handleDefenceZoneStateChangedEvent);
        }

        private void Update()
        {
            // Outside the Started state this clears both timers and the text on every frame, so
            // nothing armed earlier can fire later.
            if (_battleState != EBattleState.Started)
            {
				_dumbFloorTimer = null;
				_dumbSectorTimer = null;

				gameObject.GetComponent<Text>().text = string.Empty;

				return;
			}

			// Both timers can be armed at once; each frame the floor timer is updated first, and
			// the sector timer is only checked when the floor timer is null or does not fire.
			if (_dumbFloorTimer != null && _dumbFloorTimer.Update())
			{
                // A hint is postponed by a fresh countdown rather than dropped while a tutorial
                // stage plays or enemies are moving.
                if (_tutorialService.HasPlayingStage() || _battleManager.HasMovingEnemies())
                {
                    _dumbFloorTimer = new GameTimer(_timeService, DUMB_FLOOR_TIME);
                    return;
                }
				_dumbFloorTimer = null;

				// The hint shows only if some floor with characters has its zone in a state other
				// than Attack. If none qualifies, the timer stays null until a zone turns Idle or
				// NoTarget, or a selection rearms it.
				var found = _towerController
									.GetFloorsWithCharacters()
									.Select(g => g.GetComponent<DefenceZoneBehaviour>())
									.Where(f => f.State != EDefenceZoneState.Attack)
									.Any();
				if (found)
				{
					_eventService.SendMessage(new DumbHintEvent(EHintKind.SelectFloor));

					gameObject.GetComponent<Text>().text = _localizationService.Localize("dumb-select-floor");
                    // Normalized time 0 restarts the animation from its beginning, even if it is
                    // already playing.
                    gameObject.GetComponent<Animator>().Play("DumbTextAnimation", -1, 0.0f);
				}
			}
			else if (_dumbSectorTimer != null && _dumbSectorTimer.Update())
			{
                if (_tutorialService.HasPlayingStage() || _battleManager.HasMovingEnemies())
                {
                    _dumbSectorTimer = new GameTimer(_timeService, DUMB_SECTOR_TIME);
                    return;
                }
                _dumbSectorTimer = null;

                _eventService.SendMessage(new DumbHintEvent(EHintKind.SelectSector));

                gameObject.GetComponent<Text>().text = _localizationService.Localize("dumb-select-sector");
                gameObject.GetComponent<Animator>().Play("DumbTextAnimation", -1, 0.0f);
            }
        }

        private bool handleBattleStateChange(BattleStateChangeEvent battleStateChangeEvent)
        {
            _battleState = battleStateChangeEvent.State;
            // Any other state leaves both timers as they are.
            switch (_battleState)
            {
                case EBattleState.Started:
                    _dumbFloorTimer = new GameTimer(_timeService, DUMB_FLOOR_TIME);
                    break;

                case EBattleState.Won:
                case EBattleState.Lose:
                case EBattleState.Leave:
                    _dumbFloorTimer = null;
                    _dumbSectorTimer = null;

                    gameObject.GetComponent<Text>().text = string.Empty;

					_eventService.SendMessage(new DumbHintEvent(EHintKind.DismissAll));
					break;
            }

			return true;
        }

		private bool handleDefenceZoneStateChangedEvent(DefenceZoneStateChangedEvent e)
		{
			switch (e.State)
			{
				case EDefenceZoneState.Idle:
				case EDefenceZoneState.NoTarget:
					// The null check keeps a running floor countdown from being restarted by each
					// zone change.
					if (_battleState == EBattleState.Started && _dumbFloorTimer == null)
					{
						_dumbFloorTimer = new GameTimer(_timeService, DUMB_FLOOR_TIME);
					}
					break;
            }

			return true;
		}

		private bool handleInBattleSelect(InBattleSelectEvent e)
        {
            // SelectFloor moves the countdown to the sector hint, while DeselectFloor and
            // SelectSector return it to the floor hint. A new timer is armed only during a started
            // battle, but the other timer is cleared in any state.
            if (e.SelectKind == ESelectKind.SelectFloor)
            {
                if (_battleState == EBattleState.Started)
                {
                    _dumbSectorTimer = new GameTimer(_timeService, DUMB_SECTOR_TIME);
                }
                _dumbFloorTimer = null;
			}
            else if (e.SelectKind == ESelectKind.DeselectFloor)
            {
                if (_battleState == EBattleState.Started)
                {
                    _dumbFloorTimer = new GameTimer(_timeService, DUMB_FLOOR_TIME);
                }
                _dumbSectorTimer = null;
            }
            else if (e.SelectKind == ESelectKind.SelectSector)
            {
                if (_battleState == EBattleState.Started)
                {
                    _dumbFloorTimer = new GameTimer(_timeService, DUMB_FLOOR_TIME);
                }
                _dumbSectorTimer = null;
            }

			// Every selection kind, including ones not matched above, hides the current hint.
			gameObject.GetComponent<Text>().text = string.Empty;

			_eventService.SendMessage(new DumbHintEvent(EHintKind.DismissAll));

			return true;
        }
    }
}
