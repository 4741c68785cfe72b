/*
 * Runs a weapon floor: a tower weapon attacks the targeted sector while the floor's living
 * defenders take turns carrying boxes between a store marker and the weapon. The weapon is driven
 * by a state machine that re-enters Attack each time an Attack state finishes, for as long as the
 * floor is attacking and the sector has enemies. Each finished walk, hide or show step advances
 * _moveDirection and issues the next step; after ReturnToPlace the next defender by index begins.
 * Battle start snapshots the defenders and their x positions, and deaths later shrink both lists
 * together.
 */
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.AI;
using Assets.Scripts.AI.Armory;
using Assets.Scripts.AI.Character;
using Assets.Scripts.AI.Tower;
using Assets.Scripts.Services.Events;
using UnityEngine;
using Assets.Scripts.Models;
using Assets.Scripts.Services;

namespace Assets.Scripts.Zones
{
    public class WeaponZoneBehaviour : DefenceZoneBehaviour
    {
        /// <summary>
        /// Defenders walk to this x to pick up a box.
        /// </summary>
        public Transform StoreMarker;
        /// <summary>
        /// The weapon object: its Animator is swapped per weapon model, and defenders carry boxes
        /// to its x.
        /// </summary>
        public Transform TowerWeapon;
        private TowerStateMachine _stateMachine;
        /// <summary>
        /// Pairs the weapon view with its controller; the controller is ticked in FixedUpdate and
        /// replaced by updateWeapon.
        /// </summary>
        private TowerWeaponContext _currentContext;
        /// <summary>
        /// Index into _defendersList of the defender now on duty; set back to 0 whenever it runs
        /// past the end.
        /// </summary>
        private int _currentWalkerIndex;
        /// <summary>
        /// Deaths since the roster was last refreshed; the refresh in processReloadingWeapon sets
        /// it back to 0.
        /// </summary>
        private int _howManyDied;
        private List<CharacterBehaviour> _defendersList;
        /// <summary>
        /// Start x of each defender at the same index as _defendersList; ReturnToPlace walks back
        /// to it.
        /// </summary>
        private List<float> _rememberPositions;
        /// <summary>
        /// With one defender left the cycle skips ReturnToPlace, so that defender loops straight
        /// back to GetBox.
        /// </summary>
        private bool _isLastDefender;
        /// <summary>
        /// processReloadingWeapon does nothing unless this is true; it is set on Started and
        /// cleared on any other battle state.
        /// </summary>
        private bool _battle;
        private EMoveDirection _moveDirection;

        /// <summary>
        /// The steps of one delivery in order. changeMoveDirection increments through them, so the
        /// member order is the sequence.
        /// </summary>
        private enum EMoveDirection
        {
            GetBox,
            EmptyHide,
            BoxShow,
            BringBox,
            BoxHide,
            EmptyShow,
            ReturnToPlace
        }

        /// <summary>
        /// An empty sector clears the target. Otherwise the weapon enters Attack, and the finished
        /// Attack state calls this method again.
        /// </summary>
        protected override void attack(BattleZoneSectorBehaviour target)
        {
            if (!target.GetEnemies().Any())
            {
                resetTarget();
            }
            else
            {
                _stateMachine.SetState(AIState.Attack, _target);
                _eventService.SendMessage(new DefenceZoneStateChangedEvent(gameObject, EDefenceZoneState.Attack, safeGetTarget()));
            }
        }

        protected override bool handleBattleStateChange(BattleStateChangeEvent battleStateChangeEvent)
        {
            if (battleStateChangeEvent.State == EBattleState.Started)
            {
                // The defenders are rebuilt from the model as on every floor, so the battle
                // manager knows them again.
                base.handleBattleStateChange(battleStateChangeEvent);
                _battle = true;
                _isLastDefender = false;
                updateDefendersList();
                // Positions are captured after the roster refresh, so index i matches defender i.
                checkoutDefendersPositions();
                _currentWalkerIndex = 0;
                _howManyDied = 0;
                if (_defendersList.Count > 0)
                {
                    // Runs the current _moveDirection for defender 0. That is GetBox in the first
                    // battle, or ReturnToPlace if the previous battle ended with survivors, which
                    // first walks defender 0 back to its start x.
                    processReloadingWeapon();
                }
                resetTarget();
            }
            else
            {
                _battle = false;
                // With survivors left, the walker drops its box and walks to its remembered x.
                // ReturnToPlace makes that walk's finish pass the turn to the next defender and
                // reset to GetBox, while processReloadingWeapon stays idle because _battle is
                // false.
                if (_defendersList.Count - _howManyDied > 0)
                {
                    _moveDirection = EMoveDirection.ReturnToPlace;
                    var lastCharacter = GetCurrentDefender();
                    if (lastCharacter != null)
                    {
                        lastCharacter.DropBox();
                        lastCharacter.Move(new Vector3(_rememberPositions[_currentWalkerIndex], 0, 0));
                    }
                }
                stop();
            }
            return true;
        }

        protected override void weaponRoomInit()
        {
            // Skills are applied to the model before the controller is built from it.
            var model = loadWeaponModel();

            applySkillsOnWeapon(model);

            var weaponController = new WeaponController(_timeServise, model, _effectsManager, _eventService);
            CharacterView view = new CharacterView(TowerWeapon.gameObject, _timeServise);
            _currentContext = new TowerWeaponContext(view, weaponController);
            _stateMachine = new TowerStateMachine(_currentContext);
            _stateMachine.StateFinished += onTowerWeaponStateFinished;
        }

        private void checkoutDefendersPositions()
        {
            _rememberPositions = new List<float>();
            foreach (var defender in _defendersList)
            {
                _rememberPositions.Add(defender.transform.position.x);
            }
        }

        private void updateDefendersList()
        {
            if (_defendersList != null)
            {
                for (int i = 0; i < _defendersList.Count; i++)
                {
                    _defendersList[i] = null;
                }
            }
            _defendersList = _defendersRepository.GetAll().Select(c => c.GetComponent<CharacterBehaviour>()).Where(c => c.Model.Health.Value > 0).ToList();
            // A single living defender turns on last-defender mode; a larger roster does not clear
            // a flag that is already set.
            if (_defendersList.Count == 1)
            {
                _isLastDefender = true;
            }
        }

        private void onTowerWeaponStateFinished(object sender, StateFinishedEventArgs stateFinishedEventArgs)
        {
            // The attack loops only when an Attack state finishes while the floor is still
            // attacking.
            if (_state == EDefenceZoneState.Attack && stateFinishedEventArgs.StateId == AIState.Attack)
            {
                attack(_target);
            }
        }

        public void FixedUpdate()
        {
            // Weapon and state machine are frozen while the time service is inactive.
            if (!_timeServise.Active)
            {
                return;
            }

            if (_currentContext != null)
            {
                _currentContext.Controller.Update();
            }

            _stateMachine.Update();
        }

        protected override void resetTarget()
        {
            _state = EDefenceZoneState.NoTarget;
            _stateMachine.SetState(AIState.Idle);
            _target = null;
            _eventService.SendMessage(new DefenceZoneStateChangedEvent(gameObject, _state, safeGetTarget()));
        }

        /// <summary>
        /// forceReset refreshes the roster at once, whatever the step; callers use it after a death
        /// that must reroute the cycle.
        /// </summary>
        private void processReloadingWeapon(bool forceReset = false)
        {
            if (!_battle)
            {
                return;
            }
            // The roster is refreshed when someone died and a new delivery is starting at GetBox,
            // or when the refresh is forced.
            if ((_howManyDied > 0 && _moveDirection == EMoveDirection.GetBox) || forceReset)
            {
                // The positions of the dead go with them, so _rememberPositions[i] still belongs
                // to _defendersList[i] after the refresh.
                _rememberPositions = _rememberPositions.Where((x, i) => _defendersList[i].Model.Health.Value > 0).ToList();
                // This must come after the position filter, which indexes the old list.
                updateDefendersList();
                // With nobody left, the weapon idles and the floor stops.
                if (_defendersList.Count == 0)
                {
                    _stateMachine.SetState(AIState.Idle);
                    stop();
                    return;
                }
                _howManyDied = 0;                
                _moveDirection = EMoveDirection.GetBox;
                // A shorter roster may end before the walker's index; the first defender walks.
                if (_currentWalkerIndex >= _defendersList.Count)
                {
                    _currentWalkerIndex = 0;
                }
            }

            var defender = GetCurrentDefender();
            if (defender == null)
            {
                return;
            }
            
            // Issues the one action of the current step; its finish event comes back through
            // handleCharacterStateFinished.
            switch (_moveDirection)
            {
                case EMoveDirection.GetBox:
                    defender.Move(new Vector3(StoreMarker.position.x, 0, 0));
                    break;
                case EMoveDirection.EmptyHide:
                    defender.SetBoxState(AITowerState.Hide, withBox: false);
                    break;
                case EMoveDirection.BoxShow:
                    defender.SetBoxState(AITowerState.Show, withBox: true);
                    break;
                case EMoveDirection.BringBox:
                    defender.Move(new Vector3(TowerWeapon.position.x, 0, 0));
                    break;
                case EMoveDirection.BoxHide:
                    defender.SetBoxState(AITowerState.Hide, withBox: true);
                    break;
                case EMoveDirection.EmptyShow:
                    defender.SetBoxState(AITowerState.Show, withBox: false);
                    break;
                case EMoveDirection.ReturnToPlace:
                    defender.Move(new Vector3(_rememberPositions[_currentWalkerIndex], 0, 0));
                    break;
            }
                // Damage animation stays forbidden for the walker until its ReturnToPlace
                // finishes.
                defender.ForbidDamageAnimation(true);
        }

        protected override void updateWeapon(WeaponModel model)
        {
            // Swaps the weapon animator by the model's Kind and builds a fresh controller in the
            // existing context, which the state machine keeps.
            TowerWeapon.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(model.Kind);
            _currentContext.Controller = new WeaponController(_timeServise, model, _effectsManager, _eventService);
        }

        protected override bool handleCharacterStateFinished(CharacterStateFinishedEvent characterStateFinishedEvent)
        {
            // Only state events from this floor's defenders advance the cycle.
            if (!_defendersRepository.GetAll().Contains(characterStateFinishedEvent.Character))
            {
                return true;
            }
            switch (characterStateFinishedEvent.StateId)
            {
                // A finished Walk, Hide or Show means the current step is done: the step advances
                // and the next one is issued.
                case AIState.Walk:
                case AITowerState.Hide:
                case AITowerState.Show:
                    changeMoveDirection();
                    processReloadingWeapon();
                    break;
            }
            return false;
        }

        /// <summary>
        /// An out-of-range index is wrapped to 0, but null is returned that time; the next call
        /// gets defender 0.
        /// </summary>
        private CharacterBehaviour GetCurrentDefender()
        {
            if (_currentWalkerIndex >= _defendersList.Count)
            {
                _currentWalkerIndex = 0;
                return null;
            }
            return _defendersList[_currentWalkerIndex];
        }

        protected override bool handleCharacterDeath(CharacterDeadEvent e)
        {
            // Deaths outside this floor's roster are ignored.
            if (!_defendersList.Contains(e.Character.GetComponent<CharacterBehaviour>()))
            {
                return true;
            }
            // The dead defender stays in _defendersList until the next refresh; only _howManyDied
            // records the death.
            _defendersRepository.Detach(e.Character);
            _howManyDied++;
            // If the walker died, a forced refresh restarts the delivery at GetBox during battle.
            // Otherwise, when exactly one survivor remains (3 defenders, 2 dead gives 3 - 2 = 1),
            // last-defender mode turns on, and a ReturnToPlace in progress is cut short by a
            // forced refresh.
            var walker = GetCurrentDefender();
            if (walker != null && walker.gameObject == e.Character)
            {
                processReloadingWeapon(true);
            }
            else if (_defendersList.Count - _howManyDied == 1)
            {
                _isLastDefender = true;
                if (_moveDirection == EMoveDirection.ReturnToPlace)
                {
                    processReloadingWeapon(true);
                }
            }
            return true;
        }

        private void changeMoveDirection()
        {
            // Finishing ReturnToPlace turns damage animation back on and makes the walker face
            // left again. The turn then passes to the next defender, wrapping to 0, starting at
            // GetBox.
            if (_moveDirection == EMoveDirection.ReturnToPlace)
            {
                var walker = GetCurrentDefender();
                if (walker != null)
                {
                    walker.ForbidDamageAnimation(false);
                    if (walker.GetDirection() == EDirection.Right)
                    {
                        walker.Flip();
                    }
                }
                _currentWalkerIndex++;
                if (_currentWalkerIndex >= _defendersList.Count)
                {
                    _currentWalkerIndex = 0;
                }
                _moveDirection = EMoveDirection.GetBox;
            }
            else
            {
                // Otherwise the next step in enum order. In last-defender mode, EmptyShow advances
                // to ReturnToPlace, which is replaced by GetBox, so the walker never walks back.
                _moveDirection++;

                if (_isLastDefender && _moveDirection == EMoveDirection.ReturnToPlace)
                {
                    _moveDirection = EMoveDirection.GetBox;
                }
            }
        }

        private WeaponModel loadWeaponModel()
        {
            // Uses the first player zone whose type matches this floor's, so such a zone must
            // exist. The animator is swapped only when a model is found, and a null model is still
            // returned.
            WeaponModel model = _gameModelService.GetWeapon(_gameModelService.PlayerModel.TowerZones.FirstOrDefault(z => z.ZoneType == TowerZone.ZoneType).AssignedWeapon);
            if (model != null)
            {
                TowerWeapon.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(model.Kind);
            }
            return model;
        }
    }
}
