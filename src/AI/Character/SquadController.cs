/*
 * Groups enemy characters into a squad that moves between battle-zone sectors, attacks and leaves
 * the zone as one unit. The public commands set _state and give orders to each member. Members
 * report back through character state-finished and death events, and the handlers move the squad
 * on according to its current state. A move completes when the count of members still to arrive
 * reaches zero. The squad then attacks if it holds a target searcher and stops otherwise, and it
 * announces the new sector. Sector occupancy and each member's last sector are tracked so that
 * members can be detached when they leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;

namespace Assets.Scripts.AI.Character
{
    /// <summary>
    /// Records the sector a member was last attached to, so that a later move or exit can detach it
    /// from that sector.
    /// </summary>
    public class SlaveContext
    {
        public BattleZoneSectorBehaviour LastSector;
    }

    public class SquadController : IDisposable
    {
        /// <summary>
        /// Each Add overwrites this, so the squad takes the type of the most recently added member.
        /// </summary>
        public EEnemyType Type { get; private set; }
        protected readonly Dictionary<CharacterBehaviour, SlaveContext> _slaves = new Dictionary<CharacterBehaviour, SlaveContext>();
        protected BattleZoneSectorBehaviour _sector;
        protected ImpactManager _impactManager;
        protected SoundManager _soundManager;
        private readonly EventService _eventService;
        private readonly TargetSearcherFactory _targetSearcherFactory;
        private readonly CameraService _cameraService;
        protected ESquadState _state = ESquadState.Idle;
        private readonly SubscriptionHolder _subscriptions;
        private TargetSearcherFactory.ITargetSearcher _targetSearcher;
        private int _moveStateCounter;
        /// <summary>
        /// Set on every Move call, including one that is refused because the sector is occupied.
        /// </summary>
        private bool _firstMove;

        public SquadController(SoundManager soundManager, EventService eventService, TargetSearcherFactory targetSearcherFactory, ImpactManager impactManager, CameraService cameraService)
        {
            _soundManager = soundManager;
            _eventService = eventService;
            _targetSearcherFactory = targetSearcherFactory;
            _impactManager = impactManager;
            _cameraService = cameraService;

            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDeath);
            _subscriptions.Subscribe<CharacterStateFinishedEvent>(handleCharacterStateFinished);
        }

        public virtual void Init()
        {}

        /// <summary>
        /// Unsubscribing comes first, so no event reaches the handlers during teardown. The objects
        /// destroyed here are the CharacterBehaviour components that act as the keys.
        /// </summary>
        public void Dispose()
        {
            _subscriptions.Dispose();
            foreach (var character in _slaves.Keys)
            {
                MonoBehaviour.Destroy(character);
            }
            _slaves.Clear();
        }

        public bool ReadyToMove()
        {
            return _firstMove;
        }

        public virtual void Add(GameObject obj)
        {
            var characterBehaviour = obj.GetComponent<CharacterBehaviour>();
            if (characterBehaviour == null)
            {
                LogUtil.Debug("Trying to add wrong object to squad");
                return;
            }
            Type = (characterBehaviour.Model as EnemyModel).Type;
            // Adding the same character again replaces its context with a new one, which forgets
            // its last sector.
            _slaves[characterBehaviour] = new SlaveContext();
        }

        public List<GameObject> GetAll()
        {
            return _slaves.Select(s => s.Key.gameObject).ToList();
        }

        public void Stop()
        {
            _state = ESquadState.Idle;
            foreach (var slave in _slaves)
            {
                slave.Key.Stop();
            }
            _eventService.SendMessage(new SquadStoppedEvent(this));
        }

        public void Move(GameObject destinationSector)
        {
            _firstMove = true;
            var destinationSectorComponent = destinationSector.GetComponent<BattleZoneSectorBehaviour>();
            // A refused move leaves _state, _sector and all members unchanged.
            if (destinationSectorComponent.Squad != null)
            {
                LogUtil.Debug("Can't move to sector {0}. Another squad occupies this sector", destinationSector.name);
                return;
            }

            _state = ESquadState.Move;
            if (_sector != null)
            {
                _sector.Squad = null;
            }

            // The old sector is released and the new one claimed before any member is attached.
            _sector = destinationSectorComponent;
            _sector.Squad = this;

            // Set to the member count before the attach loop. If an attach fails, the loop returns
            // early and the count is cut to the members already sent, so their arrival is reported.
            _moveStateCounter = _slaves.Count;
            var slaves = _slaves.Keys.ToList();

            for (var i = 0; i < _slaves.Count; i++)
            {
                var character = slaves[i];
                var position = _sector.Attach(character.gameObject);
                if (position == null)
                {
                    LogUtil.Debug("Can't attach game object {0} to sector {1}", character, _sector);
                    // For example, with three members and a failed attach on the third, the
                    // counter becomes 2, which matches the two members that were sent.
                    _moveStateCounter = i;
                    return;
                }

                var slaveData = _slaves[character];
                if (slaveData.LastSector != null)
                {
                    slaveData.LastSector.Detach(character.gameObject);
                }
                slaveData.LastSector = _sector;

                // Each member's arrival comes back as a finished WALK state and counts down
                // _moveStateCounter.
                character.Move((Vector3)position);
            }
        }

        public void WalkAwayAndDie()
        {
            _state = ESquadState.WalkAwayAndDie;
            // This uses Unity's object truth test, so a destroyed sector is treated as having no
            // sector.
            if(_sector)
            {
                _sector.Squad = null;
                _sector = null;
            }

            // This needs an object with the battle-zone tag. Every member walks to its spawn
            // marker, shifted along x by the camera service's offset.
            var battleZone = GameObject.FindGameObjectWithTag(ObjectTags.BATTLE_ZONE).GetComponent<BattleZoneBehaviour>();
            foreach (var slave in _slaves)
            {
                slave.Key.Move(battleZone.SpawnMarker.transform.position + new Vector3(_cameraService.SpawnMarkerShift, 0, 0));
                if (slave.Value.LastSector != null)
                {
                    slave.Value.LastSector.Detach(slave.Key.gameObject);
                }
            }
        }

        public void Attack(GameObject target)
        {
            if (_state == ESquadState.Move)
            {
                LogUtil.Debug("Can't switch to attack state while squad is moving");
                return;
            }

            // Chargable squads send every member at the given target. Other types build a searcher
            // that hands each member its own next target. In both branches, the first null target
            // stops the loop, and later members get no order.
            if (Type == EEnemyType.Chargable)
            {
                _state = ESquadState.Attack;
                foreach (var character in _slaves.Keys)
                {
                    var result = performAttack(character, target);
                    if (!result)
                    {
                        return;
                    }
                }
            }
            else
            {
                // The searcher is kept, so later arrivals and finished attacks keep drawing
                // targets from it.
                _targetSearcher = _targetSearcherFactory.Create(target);
                _state = ESquadState.Attack;
                foreach (var character in _slaves.Keys)
                {
                    var result = performAttack(character, _targetSearcher.FindNextTarget());
                    if (!result)
                    {
                        return;
                    }
                }
            }
        }

        public EnemyModel GetModel()
        {
            // Returns the first member's model, or null for an empty squad.
            var character = _slaves.Keys.FirstOrDefault();
            return character == null ? null : character.Model as EnemyModel;
        }

        public BattleZoneSectorBehaviour GetSector()
        {
            return _sector;
        }

        public void ApplyImpact()
        {
            if (_sector != null)
            {
                Debug.Log("Impact Sector " + _sector.Index);
            }

            foreach (var slave in _slaves.Keys)
            {
                slave.ApplyImpact();
            }
        }

        public List<CharacterBehaviour> GetSlaves()
        {
            return _slaves.Keys.ToList();
        }

        public virtual void Update()
        {
            //Empty
        }

        protected virtual void specialSkill()
        {
            var model = GetModel();
            if (model.Impact != null)
            {
                var targets = _targetSearcherFactory.Create(this, model.Impact);
                if (targets != null)
                {
                    _impactManager.Cast(model.Impact, targets);
                }
            }

            // After the impact is cast, the squad enters SpecialSkill.
            // handleCharacterStateFinished ends that state when a member reports back.
            _state = ESquadState.SpecialSkill;
            foreach (var character in _slaves.Keys)
            {
                character.SpecialSkill();
            }
        }

        protected bool canAttackFromSector()
        {
            var model = GetModel();
            if (model == null)
            {
                return false;
            }
            // A negative sector index never allows an attack. Otherwise the model's AttackSectors
            // entry at that index decides.
            if (_sector.Index >= 0)
            {
                return model.AttackSectors[_sector.Index];
            }
            return false;
        }

        /// <summary>
        /// Returns false only for a null target, which idles the squad, stops this member and
        /// reports the target as finished. When the sector cannot attack, only this member stops
        /// and the squad goes Idle, but the method returns true so the caller keeps ordering the
        /// rest.
        /// </summary>
        private bool performAttack(CharacterBehaviour character, GameObject target)
        {
            if (target == null)
            {
                _state = ESquadState.Idle;
                character.Stop();

                _eventService.SendMessage(new SquadFinishedTargetEvent(this));

                return false;
            }

            if (canAttackFromSector())
            {
                character.Attack(target);
            }
            else
            {
                _state = ESquadState.Idle;
                character.Stop();
            }

            return true;
        }

        /// <summary>
        /// The squad acts only when the counter reaches exactly zero. Later decrements push it
        /// below zero and send nothing.
        /// </summary>
        private void decreaseMoveStateCounter()
        {
            _moveStateCounter--;
            if (_moveStateCounter == 0)
            {
                if (_targetSearcher != null)
                {
                    _state = ESquadState.Attack;
                }
                else
                {
                    Stop();
                }

                _eventService.SendMessage(new SquadChangedSectorEvent(this, _sector.gameObject));
            }
        }

        private bool handleCharacterStateFinished(CharacterStateFinishedEvent characterStateFinishedEvent)
        {
            // Events from characters outside this squad are ignored.
            var character = _slaves.Keys.FirstOrDefault(s => s.gameObject == characterStateFinishedEvent.Character);

            if (character == null)
            {
                return true;
            }

            if (_state == ESquadState.WalkAwayAndDie)
            {
                // While walking away, each member that finishes any state is removed and
                // destroyed. The last one removed triggers SquadDestroyedEvent, with _sector
                // already cleared by WalkAwayAndDie.
                _slaves.Remove(characterStateFinishedEvent.Character.GetComponent<CharacterBehaviour>());
                UnityEngine.Object.Destroy(characterStateFinishedEvent.Character);
                if (!_slaves.Any())
                {
                    _eventService.SendMessage(new SquadDestroyedEvent(this, _sector));
                }
            }
            else if (_state == ESquadState.Attack)
            {
                var model = GetModel();
                // The check for a target change by attack count comes first and ends the attack
                // for the whole squad before any special skill roll.
                if (character.CanChangeTargetByAttacks())
                {
                    _state = ESquadState.Idle;
                    foreach (var slave in _slaves)
                    {
                        slave.Key.Stop();
                    }
                    _eventService.SendMessage(new SquadFinishedTargetEvent(this));
                    return true;
                }

                // The special skill is rolled on every finished state during Attack, not only when
                // an attack ends.
                if (canUseSpecialSkill())
                {
                    specialSkill();
                    return true;
                }

                if (model.Type == EEnemyType.Melee)
                {
                    // Melee and AnyOnFloor ranged units pick a new target only when an attack
                    // ends.
                    if (characterStateFinishedEvent.StateId == (int)ECharacterState.ATTACK && _targetSearcher != null)
                    {
                        performAttack(character, _targetSearcher.FindNextTarget());
                    }
                }
                else if (model.Type == EEnemyType.Ranged)
                {
                    switch (model.TargetType)
                    {
                        // Ranged squads with the Any target type drop the target after each
                        // finished state and leave the next choice to whoever handles
                        // SquadFinishedTargetEvent.
                        case EEnemyTargetType.Any:
                            _state = ESquadState.Idle;
                            character.Stop();

                            _eventService.SendMessage(new SquadFinishedTargetEvent(this));
                            break;

                        case EEnemyTargetType.AnyOnFloor:
                            if (characterStateFinishedEvent.StateId == (int)ECharacterState.ATTACK && _targetSearcher != null)
                            {
                                performAttack(character, _targetSearcher.FindNextTarget());
                            }
                            break;
                    }
                }
            }
            else if (_state == ESquadState.Move || (_state == ESquadState.Idle && characterStateFinishedEvent.StateId == (int)ECharacterState.WALK))
            {
                if (_targetSearcher != null)
                {
                    performAttack(character, _targetSearcher.FindNextTarget());
                }
                decreaseMoveStateCounter();
            }
            else if (_state == ESquadState.SpecialSkill)
            {
                _state = ESquadState.Idle;
                character.Stop();
                _eventService.SendMessage(new SquadFinishedTargetEvent(this));
            }

            return false;
        }

        private bool handleCharacterDeath(CharacterDeadEvent characterDeadEvent)
        {
            // A member that dies while the squad is moving counts as arrived, so the move can
            // still complete without it.
            var character = _slaves.Keys.FirstOrDefault(s => s.gameObject == characterDeadEvent.Character);
            if (character == null)
            {
                return true;
            }

            _slaves.Remove(character);
            if (!_slaves.Any())
            {
                // The last death frees the sector before SquadDestroyedEvent is sent, so the
                // sector can be claimed again.
                if (_sector != null)
                {
                    _sector.Squad = null;
                }

                _eventService.SendMessage(new SquadDestroyedEvent(this, _sector));
            }

            if (_state == ESquadState.Move)
            {
                decreaseMoveStateCounter();
            }

            return true;
        }

        private bool canUseSpecialSkill()
        {
            var model = GetModel();
            // Random.value lies between 0 and 1, so a chance of 0.25 fires on about one finished
            // state in four. A chance of 0 never fires.
            return
                model != null &&
                model.SpecialSkillChance > 0 &&
                UnityEngine.Random.value < model.SpecialSkillChance;
        }
    }
}
