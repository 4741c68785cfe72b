/*
 * Runs one tower defence zone in the Unity scene. It keeps one placement slot per cell, spawns and
 * removes defender objects so they match the zone model's assigned defenders, and sends living
 * defenders to attack a battle sector. The injected event subscriptions drive most of the
 * behaviour, and they all share `_state` and `_target`. Each state change is published as
 * `DefenceZoneStateChangedEvent`. `Inject` must run before `SetModel`, and `SetModel` must build
 * the slots before defenders are placed, because `updateDefenders` reads slots by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Zones
{
    /// <summary>
    /// Отвечает за зону обороны. Конкретного юнита
    /// </summary>
    public class DefenceZoneBehaviour : ZoneBaseBehaviour, IModelHolder
    {
        /// <summary>
        /// World position of slot 0. Every other slot is offset from it along x.
        /// </summary>
        public GameObject FirstDefenderPointMarker;
        /// <summary>
        /// Spell marker object, switched on and off by `handleSpellTargetEvent`.
        /// </summary>
        public GameObject SpellTargetEffect;

        //у каждого защитника есть своя клетка для атаки
        private readonly List<PointInfo> _points = new List<PointInfo>();

        /// <summary>
        /// Sector currently under attack. It is null whenever `resetTarget` or `stop` has run.
        /// </summary>
        protected BattleZoneSectorBehaviour _target;
        protected EDefenceZoneState _state;

        private SubscriptionHolder _subscriptions;
        protected EventService _eventService;
        protected GameModelService _gameModelService;
        /// <summary>
        /// Created per zone in `Inject`. It holds the game objects spawned for this zone's
        /// defenders, keyed by their models.
        /// </summary>
        protected GameObjectRepository _defendersRepository;
        protected TimeService _timeServise;
        protected EffectsManager _effectsManager;
        private TargetSearcherFactory _targetSearcherFactory;

        [Inject]
        public void Inject(ObjectFactory objectFactory, EventService eventService, GameModelService gameModelService, TimeService timeService, EffectsManager effectsManager, TargetSearcherFactory targetSearcherFactory)
        {
            _eventService = eventService;
            _gameModelService = gameModelService;
            _defendersRepository = new GameObjectRepository(objectFactory);
            _timeServise = timeService;
            _effectsManager = effectsManager;
            _targetSearcherFactory = targetSearcherFactory;

            //подписываемся на все необходимые события
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<CharacterDeadEvent>(handleCharacterDeath);
            _subscriptions.Subscribe<TowerZoneModelChangedEvent>(handleTowerZoneModelChanged);
            _subscriptions.Subscribe<CharacterStateFinishedEvent>(handleCharacterStateFinished);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
            _subscriptions.Subscribe<SectorBecomeEmptyEvent>(handleSectorBecomeEmpty);
            _subscriptions.Subscribe<WeaponAssignedEvent>(handleWeaponAssigned);
            _subscriptions.Subscribe<SpellSearchTargetEvent>(handleSpellTargetEvent);
        }

        public void OnDestroy()
        {
            // Disposing the holder drops every handler subscribed in `Inject`, so a destroyed zone
            // stops reacting to events.
            _subscriptions.Dispose();
        }

        public void SetModel(object model)
        {
            // A model of any other type leaves `TowerZone` null.
            TowerZone = model as TowerZoneModel;
            // Slots are built first so `updateDefenders` can index into `_points`. Each call
            // appends `MaxCells` more slots.
            initializeAttachmentPoints();
            updateDefenders();
        }

        public TowerZoneModel TowerZone { get; private set; }

        public EDefenceZoneState State { get { return _state; } }

        /// <summary>
        /// True если есть неубитые защитники в группе
        /// </summary>        
        public bool HasAliveDefenders()
        {
            return GetAttachedCharacters().Any(c => c.GetComponent<CharacterBehaviour>().Model.Health.Value > 0);
        }

        /// <summary>
        /// Возвращает присоединенных к зонам игровых персонажей
        /// </summary>
        public List<GameObject> GetAttachedCharacters()
        {
            // Occupied slots are mapped to their spawned objects, and slots whose object is
            // missing from the repository are dropped.
            return _points.Where(p => p.Defender != null).Select(p => _defendersRepository.Get(p.Defender)).Where(obj => obj != null).ToList();
        }

        /// <summary>
        /// Устанавливает цель для атаки
        /// </summary>        
        public void Attack(GameObject target, int index)
        {
            // A zero from `IsCanShoot` means the weapon gives no shots for this sector, so state
            // and target stay unchanged.
            if (IsCanShoot(index) == 0)
            {                
                return;
            }
            // The state is set to Attack before the target is checked, so handlers treat the zone
            // as attacking from this point on.
            _state = EDefenceZoneState.Attack;
            _target = target.GetComponent<BattleZoneSectorBehaviour>();

            if (_target == null)
            {
                LogUtil.Debug("Wrong object was set as a target for tower zone.");
            }

            attack(_target);
        }

        /// <summary>
        /// Отправка ближайших юнитов в атаку
        /// </summary>
        protected virtual void attack(BattleZoneSectorBehaviour target)
        {
            // Only defenders with health above zero are ordered to attack.
            var defenders = _defendersRepository.GetAll().Select(c => c.GetComponent<CharacterBehaviour>()).Where(c => c.Model.Health.Value > 0).ToList();

            // An empty sector clears the target instead, which stops defenders and publishes
            // NoTarget.
            if (!target.GetEnemies().Any())
            {
                resetTarget();
                return;
            }

            // Each defender gets its own target searcher through `attackWithDefender`.
            foreach (var defender in defenders)
            {
                if (!attackWithDefender(defender))
                {
                    return;
                }
            }
            // Published only after every defender has received its order.
            _eventService.SendMessage(new DefenceZoneStateChangedEvent(gameObject, EDefenceZoneState.Attack, safeGetTarget()));
        }

        protected virtual void resetTarget()
        {
            // Only living defenders are stopped. Dead ones keep their last state.
            var defenders = _defendersRepository.GetAll().Select(c => c.GetComponent<CharacterBehaviour>()).Where(c => c.Model.Health.Value > 0).ToList();
            foreach (var defender in defenders)
            {
                defender.Stop();
            }
            // NoTarget differs from the Idle state that `stop` sets outside a battle.
            // `resetTarget` also stops the defenders, while `stop` does not.
            _state = EDefenceZoneState.NoTarget;
            _target = null;
            // `_target` was just cleared, so the event carries a null target.
            _eventService.SendMessage(new DefenceZoneStateChangedEvent(gameObject, _state, safeGetTarget()));
        }

        protected GameObject safeGetTarget()
        {
            // Converts the sector to its game object for events and target searchers, passing null
            // when there is no target.
            return _target == null ? null : _target.gameObject;
        }

        /// <summary>
        /// Атакует выбранным защитником ближайших врагов
        /// </summary>
        private bool attackWithDefender(CharacterBehaviour defender)
        {
            // The searcher is built from the zone's stored `_target`, not from a parameter.
            var targetSearcher = _targetSearcherFactory.Create(safeGetTarget());            
            defender.Attack(targetSearcher);

            return true;
        }

        /// <summary>
        /// Вызывает атаку, если в сообщении было указано, что закончилась стрельба у персонажа
        /// </summary>
        protected virtual bool handleCharacterStateFinished(CharacterStateFinishedEvent characterStateFinishedEvent)
        {
            //не обрабатываем сообщения чужих защитников
            if (!_defendersRepository.GetAll().Contains(characterStateFinishedEvent.Character))
            {
                // Returns true for events about characters this zone does not own, and false once
                // it has processed one of its own.
                return true;
            }
            // Outside the Attack state, a finished character state leads to no action.
            if (_state == EDefenceZoneState.Attack)
            {
                var defender = characterStateFinishedEvent.Character.GetComponent<CharacterBehaviour>();

                //если произошло уничтожение цели, то атакуем дальше, если персонаж переобулся, то сброс состояния.
                if (characterStateFinishedEvent.StateId == (int)ECharacterState.ATTACK)
                {
                    // A fresh searcher lets the defender go on firing at the same sector after its
                    // attack state ends.
                    attackWithDefender(defender);
                }
                else
                {
                    // Any other finished state stops this defender only.
                    defender.Stop();
                }
            }
            return false;
        }

        private bool handleSpellTargetEvent(SpellSearchTargetEvent e)
        {
            // The spell marker shows only for spells aimed at the tower's rooms.
            if (e.TargetType != ESpellTargetType.TowerRooms)
            {
                return true;
            }

            // With no defenders the marker stays hidden, whatever `EnableTarget` says.
            if (!_defendersRepository.GetAll().Any())
            {
                SpellTargetEffect.SetActive(false);
                return true;
            }

            SpellTargetEffect.SetActive(e.EnableTarget);
            return true;
        }

        /// <summary>
        /// Обновляет состояние защитников, если обновилась модель башни
        /// </summary>
        private bool handleTowerZoneModelChanged(TowerZoneModelChangedEvent towerZoneModelChangedEvent)
        {
            //не наша модель
            if (towerZoneModelChangedEvent.TowerZoneModel != TowerZone)
            {
                return true;
            }
            
            updateDefenders();

            return true;
        }

        private void updateDefenders()
        {
            // Defender models currently placed in slots.
            var currentDefenders = _points.Where(p => p.Defender != null).Select(p => p.Defender).ToList();
            // Entries equal to `Guid.Empty` as a string mark empty cells and are skipped.
            var modelDefenders = TowerZone.AssignedDefenders.Where(d => d != Guid.Empty.ToString()).Select(d => _gameModelService.GetDefender(d)).ToList();
            // The diff uses `Except`, which compares with `Equals` and removes duplicates. It
            // relies on `GetDefender` returning models that compare equal across calls.
            var toRemove = currentDefenders.Except(modelDefenders).ToList();
            var toAdd = modelDefenders.Except(currentDefenders).ToList();
            foreach (var defenderModel in toRemove)
            {
                // A removed defender frees its slot and its spawned object.
                var pointInfo = _points.First(p => p.Defender == defenderModel);
                pointInfo.Defender = null;
                _defendersRepository.Remove(defenderModel);
            }
            foreach (var defenderModel in toAdd)
            {
                // The slot index is the defender's position in `AssignedDefenders`. For example,
                // with `[empty, "a", empty]`, defender "a" is placed at `_points[1]`.
                var index = TowerZone.AssignedDefenders.FindIndex(d => d == defenderModel.Id);

                // The index must be below `MaxCells`, the number of slots built by
                // `initializeAttachmentPoints`.
                var pointInfo = _points[index];

                var desc = FactoryDescriptionBuilder.FromModel(defenderModel)
                    .Parent(gameObject).PositionStyle(EPositionSettings.OverrideWorldPosition).AtPosition(pointInfo.Coordinates);

                _defendersRepository.Create(defenderModel, desc);
                pointInfo.Defender = defenderModel;
            }

            // Runs after every resync so subclasses can reattach weapons to the new set of
            // defenders.
            weaponRoomInit();
        }

        /// <summary>
        /// Вызывает действия по удержанию комнатой оружия при вызове updateDefender. Вынесен в отдельный метод ввиду различий поведения защитников внешних и внутренних комнат
        /// </summary>
        protected virtual void weaponRoomInit()
        {
            
        }

        /// <summary>
        /// Добавляет повышения к урону от скиллов защитников
        /// </summary>        
        protected virtual void applySkillsOnWeapon(WeaponModel weapon)
        {
            // Summed bonus as a fraction. Values from 0.1 and 0.15 add up to 0.25.
            float damage = 0;
            foreach(var point in _points)
            {
                if (point.Defender == null)
                {
                    continue;
                }

                var defender = point.Defender;
                foreach (var skill in defender.Skills)
                {
                    // Only damage skills whose `Floor` matches the weapon's zone type count, taken
                    // from every occupied slot.
                    if (skill is DamageSkillModel && weapon.ZoneType == (skill as DamageSkillModel).Floor)
                    {
                        damage += (skill as DamageSkillModel).AddDamagePercent;
                    }
                }
            }

            if (damage > 0)
            {
                // Damage is changed in place, so applying it twice compounds. For example, 40 ×
                // 1.25 gives 50. `Mathf.RoundToInt` rounds halves to the even integer.
                weapon.Damage = Mathf.RoundToInt(weapon.Damage * (1 + damage));
            }
        }

        protected virtual bool handleCharacterDeath(CharacterDeadEvent e)
        {
            // Detaches every character reported dead, whatever its zone.
            _defendersRepository.Detach(e.Character);
            
            // The target is cleared only when no defender objects are left.
            if (!_defendersRepository.GetAll().Any())
            {
                resetTarget();
            }
            return true;
        }

        protected virtual bool handleBattleStateChange(BattleStateChangeEvent battleStateChangeEvent)
        {
            // At battle start the defenders are resynced, then the zone waits with no target.
            if (battleStateChangeEvent.State == EBattleState.Started)
            {
                updateDefenders();
                resetTarget();
            }
            else
            {
                // Every state other than Started sets the zone to Idle without stopping the
                // defenders.
                stop();
            }
            return true;
        }

        /// <summary>
        /// Меняет оружие на зоне обороны, если игрок перетаскивает в зону другое оружие
        /// </summary>        
        protected virtual bool handleWeaponAssigned(WeaponAssignedEvent e)
        {
            var model = _gameModelService.GetWeapon(e.WeaponKind);
            // Weapons for other zone types are ignored.
            if (model.ZoneType != TowerZone.ZoneType)
            {
                return true;
            }
            // The player's zone of the same type is updated, so the new assignment is stored in
            // the player model.
            var zone = _gameModelService.PlayerModel.TowerZones.FirstOrDefault(z => z.ZoneType == TowerZone.ZoneType);
            zone.AssignedWeapon = e.WeaponKind;
            updateWeapon(model);
            return true;
        }

        /// <summary>
        /// Обновляет состояние оружия при переназначении
        /// </summary>        
        protected virtual void updateWeapon(WeaponModel model)
        {
            // Only living defenders switch to the new weapon.
            var defenders = _defendersRepository.GetAll().Select(c => c.GetComponent<CharacterBehaviour>()).Where(c => c.Model.Health.Value > 0).ToList();
            foreach (var defender in defenders)
            {
                defender.UpdateWeapon(model.Kind);
            }
        }

        /// <summary>
        /// Сбрасывает цель после уничтожения здания
        /// </summary>        
        private bool handleSectorBecomeEmpty(SectorBecomeEmptyEvent e)
        {
            // The sector is compared by reference with the current target, so other sectors
            // emptying has no effect.
            if (_target == e.Sector)
            {
                resetTarget();
            }
            return true;
        }

        protected void stop()
        {
            // Idle is used outside a running battle, in contrast to NoTarget during one.
            _state = EDefenceZoneState.Idle;
            _target = null;
            _eventService.SendMessage(new DefenceZoneStateChangedEvent(gameObject, _state, safeGetTarget()));
        }


        /// <summary>
        /// инициализация точек размещения
        /// </summary>
        private void initializeAttachmentPoints()
        {            
            // One slot per cell, 26 units apart (52 / 2). The y value is copied from the marker,
            // and z is left at 0.
            for (int i = 0; i < TowerZoneModel.MaxCells; i++)
            {
                var pointInfo = new PointInfo();

                if (TowerZone.ZoneType == EZoneType.Bow)
                {
                    float x = 0f;
                    // Bow zones keep slots 0 and 1 next to the marker, then skip two slot widths
                    // and shift back 5 units. Slot 1 sits at x0 + 26, and slot 2 at x0 + 104 − 5 =
                    // x0 + 99.
                    if (i >= 2)
                        x = FirstDefenderPointMarker.transform.position.x +
                            (i + 2) * 52 / 2f - 5f;
                    else
                        x = FirstDefenderPointMarker.transform.position.x +
                              i * 52 / 2f;
                    pointInfo.Coordinates = new Vector3(x, FirstDefenderPointMarker.transform.position.y);
                }
                else
                {
                    pointInfo = new PointInfo(){Coordinates = new Vector3(FirstDefenderPointMarker.transform.position.x + i * 52 / 2f , FirstDefenderPointMarker.transform.position.y)};
                }

                _points.Add(pointInfo);
            }
        }

        /// <summary>
        /// проверка задачи в зоне атаки и количество выстрелов
        /// </summary>        
        public int IsCanShoot(int sectorIndex)
        {
            // The index is reversed, so sector 0 reads `Range[5]` and sector 5 reads `Range[0]`.
            // The value is a shot count, and zero blocks `Attack`.
            return _gameModelService.GetWeapon(TowerZone.AssignedWeapon).Range[5 - sectorIndex];
        }




        /// <summary>
        /// One placement cell: a fixed world position and the defender model occupying it.
        /// </summary>
        private class PointInfo
        {
            public Vector3 Coordinates { get; set; }

            /// <summary>
            /// Null marks an empty cell.
            /// </summary>
            public DefenderModel Defender { get; set; }
        }
    }
}
