/*
 * Binds one character's model to its state machine and weapon. After Zenject injection, SetModel
 * builds the view, the context, the state machine, the event subscriptions and a WeaponController.
 * A defender takes the weapon assigned to its tower zone, forced to ranged and given its skills;
 * an enemy uses its own weapon and walks on the game grid. FixedUpdate ticks the weapon and then
 * the machine while game time is active. Public commands such as Move, Attack and SetStun change
 * state through setState, which blocks every change once the character is dead. onStateFinished
 * chains the next state and rebroadcasts a CharacterStateFinishedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Common;
using Assets.Scripts.AI.Armory;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Pathfinding.SimplePath;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.AI.Character
{
    public class CharacterBehaviour : MonoBehaviour, IModelHolder
    {
        public RuntimeAnimatorController MortarFloorAnimator;

        public RuntimeAnimatorController BallistaFloorAnimator;

        public RuntimeAnimatorController RifleFloorAnimator;

        public RuntimeAnimatorController BowFloorAnimator;

        private bool _canPlayDamageAnimation = true;

        private EventService _eventService;

        protected TimeService _timeService;

        private GameGrid _gameGrid;

        private GameModelService _gameModelService;

        private BattleManager _battleManager;

        private IPath _pathBuilder;

        private CharacterModel _model;

        private CharacterContext _context;

        protected CharacterStateMachine _stateMachine;

        private SubscriptionHolder _subscriptions;

        /// <summary>
        /// Remembered so that the attack can be ended when this target's death event arrives.
        /// </summary>
        private object _lastAssignedTarget;

        private bool _defenderWithBox;

        /// <summary>
        /// State that a damage animation interrupted; it is resumed in onStateFinished.
        /// </summary>
        private int _stateBeforeDamage;

        /// <summary>
        /// Last walk destination; used to resume walking after damage or stun.
        /// </summary>
        private Vector3 _lastMovePostion;

        private bool _stunned;

        /// <summary>
        /// Destination held while stunned, only meaningful while _isMovedAtTimeStunned is set.
        /// </summary>
        private Vector3 _moveAfterStunning;

        private bool _isMovedAtTimeStunned;

        private const int MOVE_LAYER_ORDER = 1;

        private const int STAY_LAYER_ORDER = 0;

        /// <summary>
        /// Must run before SetModel, which reads these services.
        /// </summary>
        [Inject]
        public void Inject(EventService eventService, TimeService timeService, GameGrid gameGrid, GameModelService gameModelService, BattleManager battleManager)
        {
            _eventService = eventService;
            _timeService = timeService;
            _gameGrid = gameGrid;
            _gameModelService = gameModelService;
            _battleManager = battleManager;
        }

        public void Move(Vector3 position)
        {
            // A move ordered while stunned is only remembered; SetStun(false) replays it.
            if (HasStunned())
            {
                _isMovedAtTimeStunned = true;
                _moveAfterStunning = position;
                return;
            }
            _lastMovePostion = position;
            var walkingPath = _pathBuilder.BuildPath(gameObject.transform.position, position);
            // When no path can be built the current state is kept and the destination is still
            // recorded.
            if (walkingPath == null)
            {
                LogUtil.Debug("Can't build path from {0} to {1}", gameObject.transform.position, position);
                return;
            }
            setState((int)ECharacterState.WALK, walkingPath);
            // Walking characters draw above standing ones; onStateFinished restores the lower
            // order when they stop.
            GetComponent<SpriteRenderer>().sortingOrder = MOVE_LAYER_ORDER;
        }

        public void Attack(object target)
        {
            // A stunned character ignores attack orders entirely; unlike Move, nothing is replayed
            // after the stun.
            if (HasStunned())
            {
                return;
            }
            _lastAssignedTarget = target;
            setState((int)ECharacterState.ATTACK, target);
        }

        public void ApplyImpact()
        {
        }

        public void Stop()
        {
            setState((int)ECharacterState.IDLE);
        }

        public bool CanChangeTargetByAttacks()
        {
            return _context.CharacterView.CanChangeTargetByAttacks();
        }

        /// <summary>
        /// Nothing changes after death, and a repeated call with the same value does nothing.
        /// </summary>
        public void SetStun(bool stun)
        {
            var currentState = _stateMachine.GetState();
            if(currentState == (int)ECharacterState.DEAD)
            {
                return;
            }
            if (_stunned == stun)
            {
                return;
            }
            _stunned = stun;
            if (_stunned)
            {
                // A damage animation is left to finish; onStateFinished then sees the stun and
                // goes to IDLE.
                if (currentState != (int)ECharacterState.DAMAGE)
                {
                    if (currentState == (int)ECharacterState.WALK)
                    {
                        // A walk cut short by the stun is turned into a pending move to the same
                        // destination.
                        _isMovedAtTimeStunned = true;
                        _moveAfterStunning = _lastMovePostion;
                    }
                    setState((int)ECharacterState.IDLE);
                }
            }
            else
            {
                if (_isMovedAtTimeStunned)
                {
                    _isMovedAtTimeStunned = false;
                    // Move runs after _stunned is cleared, so it is not deferred again.
                    Move(_moveAfterStunning);
                }
                else
                {
                    setState((int)ECharacterState.IDLE);
                    // Reports the state as an attack that finished into IDLE.
                    _eventService.SendMessage(new CharacterStateFinishedEvent(gameObject, (int)ECharacterState.ATTACK, (int)ECharacterState.IDLE));
                }
            }
        }

        public bool HasStunned()
        {
            return _stunned;
        }
        
        public bool IsMoving()
        {
            return _stateMachine.GetState() == (int)ECharacterState.WALK;
        }

        public CharacterModel Model
        {
            get
            {
                return _model;
            }
        }

        /// <summary>
        /// Called once with the model; before this, FixedUpdate and most members would use null
        /// fields.
        /// </summary>
        void IModelHolder.SetModel(object model)
        {
            var characterView = new CharacterView(gameObject, _timeService);
            _context = new CharacterContext(characterView, _timeService);
            _model = model as CharacterModel;
            _stateMachine = new CharacterStateMachine(_context);
            _stateMachine.StateFinished += onStateFinished;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<WeaponAssignedEvent>(handleWeaponAssigned);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDead);
            _subscriptions.Subscribe<CharacterDamageAnimationEvent>(handleDamageAnimationEvent);

            var enemyModel = _model as EnemyModel;
            WeaponModel weaponModel = null;
            if (enemyModel == null)
            {
                _pathBuilder = new SimplePathFinding();
                var defenderModel = _model as DefenderModel;
                _battleManager.RegisterCharacter(this);

                // The defender must be listed in some zone's AssignedDefenders; otherwise
                // defenderZone is null and reading ZoneType throws.
                var defenderZone = _gameModelService.PlayerModel.TowerZones.FirstOrDefault(z => z.AssignedDefenders.Contains(defenderModel.Id));
                var zoneType = defenderZone.ZoneType;
               
                var weaponKind = _gameModelService.PlayerModel.TowerZones.FirstOrDefault(z => z.ZoneType == zoneType).AssignedWeapon;
                weaponModel = _gameModelService.GetWeapon(weaponKind);
                weaponModel.Type = EWeaponType.Range;
                _battleManager.ApplySkillsOnWeapon(defenderModel, weaponModel);

                // Mortar and Ballista defenders also call WeaponZoneDefender; Rifle and Bow
                // defenders only swap their animator; other zones keep the default animator.
                switch (zoneType)
                {
                    case EZoneType.Mortar:
                        _context.CharacterView.ChangeAnimator(MortarFloorAnimator);
                        _context.CharacterView.WeaponZoneDefender();
                        break;
                    case EZoneType.Ballista:
                        _context.CharacterView.ChangeAnimator(BallistaFloorAnimator);
                        _context.CharacterView.WeaponZoneDefender();
                        break;
                    case EZoneType.Rifle:
                        _context.CharacterView.ChangeAnimator(RifleFloorAnimator);
                        break;
                    case EZoneType.Bow:
                        _context.CharacterView.ChangeAnimator(BowFloorAnimator);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Records the enemy's current speed as its ConstantSpeed.
                enemyModel.ConstantSpeed = enemyModel.Speed;
                _battleManager.RegisterCharacter(this);
                _pathBuilder = _gameGrid;
                weaponModel = enemyModel.Weapon;
            }

            // Built without an effects manager.
            _context.Data.WeaponController = new WeaponController(_timeService, weaponModel, _eventService);
        }

        public void FixedUpdate()
        {
            if (!_timeService.Active)
            {
                return;
            }
            // The weapon cooldown is frozen while stunned, but the state machine still runs.
            if (_context.Data.WeaponController != null && !HasStunned())
            {
                _context.Data.WeaponController.Update();
            }
            _stateMachine.Update();
        }

        /// <summary>
        /// Ignored before the model is set or once health reaches zero. A slow of 0.3 lengthens
        /// later cooldowns by 30% and plays animations at 0.7 speed.
        /// </summary>
        public void SetSlow(float slow)
        {
            if (_model != null && _model.Health.Value > 0)
            {
                _context.Data.WeaponController.SetSlow(slow);
                _context.CharacterView.ChangeAnimationSpeed(1 - slow);
            }
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
            _stateMachine.StateFinished -= onStateFinished;
        }

        /// <summary>
        /// Blocks further damage animations for a random 5 to 10 seconds; it is started by name, so
        /// that name must stay in step with the method name.
        /// </summary>
        public IEnumerator damageAnimationTimeout()
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(5.0f, 10.0f));
            _canPlayDamageAnimation = true;
            yield return null;
        }

        public void SpecialSkill()
        {
            setState((int)ECharacterState.SPECIAL_SKILL);
        }

        public bool AttackAsChargable()
        {
            return _context.Data.WeaponController.AttackOnFloor();
        }

        private bool handleDamageAnimationEvent(CharacterDamageAnimationEvent e)
        {
            // Only the targeted character reacts, and not while carrying a box or during the
            // timeout.
            if (this == e.Character && _canPlayDamageAnimation && !_defenderWithBox)
            {
                _canPlayDamageAnimation = false;
                StartCoroutine("damageAnimationTimeout");
                _stateBeforeDamage = _stateMachine.GetState();
                setState((int)ECharacterState.DAMAGE);
            }
            return true;
        }

        private void onStateFinished(object sender, StateFinishedEventArgs stateFinishedEventArgs)
        {
            // After damage, the interrupted state is resumed, or IDLE while stunned. This branch
            // returns before the general rebroadcast at the end.
            if (stateFinishedEventArgs.StateId == (int)ECharacterState.DAMAGE)
            {
                if (HasStunned())
                {
                    setState((int)ECharacterState.IDLE);
                    return;
                }
                switch (_stateBeforeDamage)
                {
                    case (int)ECharacterState.WALK:
                        // A walk restarts by rebuilding the path from the current position to the
                        // old destination.
                        Move(_lastMovePostion);
                        break;
                    case (int)ECharacterState.ATTACK:
                        {
                            setState((int)ECharacterState.READY);
                            _eventService.SendMessage(new CharacterStateFinishedEvent(gameObject, (int)ECharacterState.ATTACK, (int)ECharacterState.IDLE));
                        }
                        break;
                    case (int) ECharacterState.READY:
                        setState((int) ECharacterState.READY);
                        break;
                }
                return;
            }
            else if (stateFinishedEventArgs.StateId == (int)ECharacterState.ATTACK)
            {
                setState((int)ECharacterState.READY);
            }
            else if (stateFinishedEventArgs.StateId == (int)ECharacterState.SPECIAL_SKILL)
            {
                setState((int)ECharacterState.READY);
            }
            else
            {
                if (stateFinishedEventArgs.StateId == (int)ECharacterState.WALK)
                {
                    var enemyModel = _model as EnemyModel;
                    // A chargeable enemy arriving at its spot starts a full cooldown before its
                    // first hit.
                    if (enemyModel != null && enemyModel.Type == EEnemyType.Chargable)
                    {
                        _context.Data.WeaponController.ActivateCooldown();
                        _context.CharacterView.PlayAnimation(AnimationStates.READY);
                    }
                }
                GetComponent<SpriteRenderer>().sortingOrder = STAY_LAYER_ORDER;
                setState((int)ECharacterState.IDLE);
                var enemy = _model as EnemyModel;
                if(enemy != null)
                {
                    // Enemies face right whenever they come to rest.
                    SetDirection(EDirection.Right);
                }
            }
            _eventService.SendMessage(new CharacterStateFinishedEvent(gameObject, stateFinishedEventArgs.StateId, stateFinishedEventArgs.Code));
        }

        private bool handleWeaponAssigned(WeaponAssignedEvent arg)
        {
            var weaponKind = arg.WeaponKind;
            var enemyModel = _model as EnemyModel;
            // Enemies ignore weapon assignments.
            if (enemyModel == null)
            {
                var weaponModel = _gameModelService.GetWeapon(weaponKind);
                var defenderModel = _model as DefenderModel;
                var defenderZone = _gameModelService.PlayerModel.TowerZones.FirstOrDefault(z => z.AssignedDefenders.Contains(defenderModel.Id));
                var zoneType = defenderZone.ZoneType;
                // Only takes the new weapon if it belongs to this defender's zone; it fires as
                // ranged and carries the defender's skills, as at setup.
                if (weaponModel.ZoneType == zoneType)
                {
                    weaponModel.Type = EWeaponType.Range;
                    _battleManager.ApplySkillsOnWeapon(defenderModel, weaponModel);
                    _context.Data.WeaponController = new WeaponController(_timeService, weaponModel, _eventService);
                }
            }
            return true;
        }

        private bool handleCharacterDead(CharacterDeadEvent e)
        {
            if (e.Character == gameObject)
            {
                setState((int)ECharacterState.DEAD);
                // Pooled children are unparented so that they outlive the character when its view
                // is destroyed.
                detachPoolObjects();
               return true;
            }
            // When the character this one is attacking dies, the attack state ends; a state
            // taken up since (a walk, a death) is left to run.
            var lastAssignedTarget = _lastAssignedTarget as GameObject;
            if (lastAssignedTarget == e.Character)
            {
                _lastAssignedTarget = null;
                if (_stateMachine.GetState() == (int)ECharacterState.ATTACK)
                {
                    _stateMachine.ExitState((int)ECharacterState.IDLE);
                }
            }
            return true;
        }

        private void detachPoolObjects()
        {
            // Iterates backwards because unparenting removes the child and shifts the indices of
            // the children after it.
            for (int i = transform.childCount - 1; i >= 0 ; i--)
            {
                var child = transform.GetChild(i);
                var poolObject = child.GetComponent<PoolObject>();
                if (poolObject != null)
                {
                    child.parent = null;
                }
            }
        }

        /// <summary>
        /// Unlike handleWeaponAssigned, this swaps the weapon without checking the zone; the new
        /// controller starts with no cooldown and a slow scale of 1.
        /// </summary>
        public void UpdateWeapon(string newWeapon)
        {
            WeaponModel weaponModel = _gameModelService.GetWeapon(newWeapon);
            var defenderModel = _model as DefenderModel;
            weaponModel.Type = EWeaponType.Range;
            _battleManager.ApplySkillsOnWeapon(defenderModel, weaponModel);
            _context.Data.WeaponController = new WeaponController(_timeService, weaponModel, _eventService);
        }

        private void setState(int state, object parameter = null)
        {
            // Also checks the expected state, so a change queued toward DEAD blocks later requests
            // as well; DEAD is final.
            int? expectedState = _stateMachine.GetExpectedState();
            if (_stateMachine.GetState() == (int)ECharacterState.DEAD ||
                (expectedState.HasValue && expectedState.Value == (int)ECharacterState.DEAD))
            {
                LogUtil.Debug("Something tried to set characted state to {0} while character was dead", state);
                return;
            }
            _stateMachine.SetState(state, parameter);
        }
        
        public void SetBoxState(int boxState, bool withBox)
        {
            var stateStruct = new Assets.Scripts.Structs.TowerPatrolAnimation
            {
                AnimationState = boxState,
                WithBox = withBox
            };
            // The box state id doubles as the animation to play, carried to CharacterBoxState in
            // the struct.
            setState(boxState, stateStruct);
        }

        public void ForbidDamageAnimation(bool newState)
        {
            _defenderWithBox = newState;
        }

        public EDirection GetDirection()
        {
            return _context.CharacterView.Direction;
        }

        public void Flip()
        {
            _context.CharacterView.Flip();
        }
        
        public void SetDirection(EDirection direction)
        {
            _context.CharacterView.Direction = direction;
        }

        public void DropBox()
        {
            _context.CharacterView.DropBox();
        }
    }
}
