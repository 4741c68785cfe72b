/*
 * Runs one weapon's firing cadence. Attack does nothing while a cooldown timer exists. Otherwise
 * it announces the hit: a ranged weapon may spawn its shot effect and sends a ShotEvent, and any
 * other weapon sends a TowerTakesDamageEvent. It then starts a new cooldown timer. The owner must
 * call Update every tick; Update advances the timer, reports cooldown progress if the weapon asks
 * for it, and drops the timer when it completes, which is what makes IsCooldownElapsed true again.
 */
using System;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Managers;

namespace Assets.Scripts.AI.Armory
{
    public class WeaponController
    {
        private readonly TimeService _timeService;

        private readonly WeaponModel _weaponModel;

        private readonly EffectsManager _effectsManager;

        private readonly EventService _eventService;

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private bool _meleeAttackTimer;

        private ICharacterView _attackerView;

        private GameTimer _shootCooldownTimer;

        /// <summary>
        /// Multiplier applied to every cooldown started after it is set; 1 means no slow.
        /// </summary>
        private float _slowScale = 1;
        
        public WeaponController(TimeService timeService, WeaponModel weaponModel, EventService eventService)
        {
            _timeService = timeService;
            _weaponModel = weaponModel;
            _eventService = eventService;
        }

        /// <summary>
        /// Only this constructor sets the effects manager that Attack uses for a ranged weapon with
        /// a shot effect.
        /// </summary>
        public WeaponController(TimeService timeService, WeaponModel weaponModel, EffectsManager effectsManager, EventService eventService) : this(timeService, weaponModel, eventService)
        {
            _effectsManager = effectsManager;
        }

        public void Attack(ICharacterView attackerView, GameObject target)
        {
            // One hit per cooldown: a second call before Update has cleared the timer is ignored.
            if (!IsCooldownElapsed())
            {
                return;
            }
            if (_weaponModel.Type == EWeaponType.Range)
            {
                if (!string.IsNullOrEmpty(_weaponModel.ShotEffect))
                    _effectsManager.CreateEffectAtPosition(attackerView.Position, _weaponModel.ShotEffect, _weaponModel.Kind);
                _eventService.SendMessage<ShotEvent>(new ShotEvent(_weaponModel, attackerView, target));
            }
            else
            {
                _eventService.SendMessage<TowerTakesDamageEvent>(new TowerTakesDamageEvent(_weaponModel));
            }
            // Jitters the cooldown to 85–115% of its base value. For example, a cooldown of 2
            // gives 1.7 to 2.3 seconds, and with a slow of 0.5 (scale 1.5) it gives 2.55 to 3.45.
            float cooldown = _weaponModel.Cooldown * (0.85f + UnityEngine.Random.Range(0.0f, 0.3f));
            _shootCooldownTimer = new GameTimer(_timeService, (cooldown * _slowScale), false);
        }

        public void Update()
        {
            if (_shootCooldownTimer != null)
            {
                if (_weaponModel.CooldownIndication)
                {
                    var currentTime = _shootCooldownTimer.GetCurrentTime();

                    // Divides by the base cooldown, not by the jittered and slowed length the
                    // timer was started with.
                    float normalized = currentTime / _weaponModel.Cooldown;
                    _eventService.SendMessage<WeaponCooldownTickEvent>(new WeaponCooldownTickEvent(_weaponModel.ZoneType, normalized));
                }

                // When the timer reports that it has finished, it is dropped so that
                // IsCooldownElapsed returns true.
                if (_shootCooldownTimer.Update())
                {
                    _shootCooldownTimer = null;
                }
            }
        }

        public bool IsCooldownElapsed()
        {
            return _shootCooldownTimer == null;
        }

        public bool HasWeaponOneShot()
        {
            return _weaponModel.OneShot;
        }
        
        public float GetAnimationDelay()
        {
            return _weaponModel.AttackAnimationDelay;
        }

        public bool AttackOnFloor()
        {
            return _weaponModel.Explodes;
        }

        /// <summary>
        /// A slow of 0.2 gives a scale of 1.2, so later cooldowns are 20% longer; a timer that is
        /// already running keeps its length.
        /// </summary>
        public void SetSlow(float newSlow)
        {
            _slowScale = 1 + newSlow;
        }

        /// <summary>
        /// Starts a full cooldown with no random jitter and with the current slow, without firing.
        /// </summary>
        public void ActivateCooldown()
        {
            _shootCooldownTimer = new GameTimer(_timeService, _weaponModel.Cooldown * _slowScale, false);
        }

        /// <summary>
        /// A limit of zero or less turns this off; with a limit of 3, it turns true on the third
        /// counted attack.
        /// </summary>
        public bool CanChangeTargetByAttacks(int attacksCount)
        {
            return _weaponModel.ChangeTargetByAttacks > 0 && attacksCount >= _weaponModel.ChangeTargetByAttacks;
        }
    }
}
