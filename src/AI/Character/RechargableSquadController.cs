/*
 * Runs a squad that attacks only after a charge timer fills, and reports each step to a recharge
 * progress bar through the event service. Each Update first checks for stunned members, and while
 * any member is stunned nothing else runs. Otherwise, in the Attack state it starts a charge when
 * the sector allows attacking, advances the charge, and on completion sends
 * SquadFinishedTargetEvent. Seeing the squad in Move arms the next charge and cancels any running
 * one. A hit on a member during a charge opens a fixed pause, and when the pause ends the bar
 * restarts from the charge timer's current value.
 */
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
namespace Assets.Scripts.AI.Character
{
    public class RechargableSquadController : SquadController
    {
        /// <summary>
        /// Starts true, so if no member is stunned the first Update sends Continue once and
        /// the progress bar begins in a known state.
        /// </summary>
        private bool _hasStunned = true;
        /// <summary>
        /// Length passed to the pause GameTimer when a member is hit while a charge is running.
        /// </summary>
        private const float DELAY_AFTER_DAMAGE = 1.7f;

        private readonly TimeService _timeService;
        private readonly EventService _eventService;

        private GameTimerAdvanced _chargeTimer;
        private GameTimer _delayTimer;
        private readonly TargetSearcherFactory _targetSearcherFactory;
        private readonly SubscriptionHolder _subscriptions;
        private float _chargeTime;
        /// <summary>
        /// Init clears this and only the Move branch of Update sets it, so after Init the squad
        /// must be seen moving once before any charge can start.
        /// </summary>
        private bool _readyToCharge;

        public RechargableSquadController(SoundManager soundManager, TimeService timeService, ImpactManager impactManager, EventService eventService, TargetSearcherFactory targetSearcherFactory, CameraService cameraService) : base(soundManager, eventService, targetSearcherFactory, impactManager, cameraService)
        {
            _timeService = timeService;
            _eventService = eventService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<CharacterDamageInflictedEvent>(handleCharacterDamageInflicted);
        }

        public override void Init()
        {
            var model = GetModel();
            if (model == null)
            {
                return;
            }
            _readyToCharge = false;
            // The charge length is the weapon cooldown, or 5 for a model without a weapon. An
            // empty squad returns early and keeps a charge length of 0.
            _chargeTime = model.Weapon != null ? model.Weapon.Cooldown : 5;
        }

        public override void Update()
        {
            // While stunned, the method returns here, so neither the charge timer nor the pause
            // timer advances.
            if (updateStun())
            {
                return;
            }

            if (_readyToCharge && _state == ESquadState.Attack)
            {
                // The sector is checked only before a charge starts. Once a charge is running, it
                // keeps going whatever the sector.
                if (_chargeTimer == null && canAttackFromSector())
                {
                    startRecharge();
                }
                else if (_chargeTimer != null)
                {
                    // The charge timer advances only while no pause is set, so a hit freezes
                    // progress for the whole delay.
                    if (_delayTimer == null)
                    {
                        if (_chargeTimer.Update())
                        {
                            action();
                        }
                    }
                }
            }
            else if (_state == ESquadState.Move)
            {
                // Entering Move cancels a running charge and sends Finish to the bar.
                _readyToCharge = true;
                if (_chargeTimer != null)
                {
                    stopRecharge();
                }
            }
            else if (_state == ESquadState.WalkAwayAndDie)
            {
                if (_chargeTimer != null)
                {
                    stopRecharge();
                }
            }

            // This block runs in every state. A stopped charge ends its pause too, so
            // _chargeTimer is still set when the pause ends.
            if (_delayTimer != null)
            {
                if (_delayTimer.Update())
                {
                    _delayTimer = null;

                    _eventService.SendMessage(new ProgressbarRechargeStateEvent(ERechargeState.Start, this, _chargeTimer.GetTimer(), _chargeTime));
                }
            }
        }

        private bool updateStun()
        {
            // Pause or Continue is sent only when the stun state changes, so the bar gets one
            // event for each transition.
            var stunned = hasStunnedCharacters();
            if (stunned != _hasStunned)
            {
                _hasStunned = stunned;
                _eventService.SendMessage(new ProgressbarRechargeStateEvent(_hasStunned ? ERechargeState.Pause : ERechargeState.Continue, this));
            }
            return stunned;
        }

        private bool hasStunnedCharacters()
        {
            foreach (var character in _slaves.Keys)
            {
                if (character.HasStunned())
                {
                    return true;
                }
            }
            return false;
        }

        private bool handleCharacterDamageInflicted(CharacterDamageInflictedEvent e)
        {
            // Members are matched by model. Hits on other squads, or hits that land when no charge
            // is running, do not open a pause.
            var models = _slaves.Keys.Select(s => s.Model).ToList();
            if (!models.Contains(e.Character.Model) || _chargeTimer == null)
            {
                return true;
            }

            // A second hit during a pause replaces the timer, which restarts the full delay.
            _delayTimer = new GameTimer(_timeService, DELAY_AFTER_DAMAGE, false);

            _eventService.SendMessage(new ProgressbarRechargeStateEvent(ERechargeState.Pause, this));

            return true;
        }

        private void startRecharge()
        {
            _chargeTimer = new GameTimerAdvanced(_timeService, _chargeTime);
            _eventService.SendMessage(new ProgressbarRechargeStateEvent(ERechargeState.Start, this, 0, _chargeTime));
        }

        private void stopRecharge()
        {
            _chargeTimer = null;
            _delayTimer = null;
            _eventService.SendMessage(new ProgressbarRechargeStateEvent(ERechargeState.Finish, this));
        }

        private void cutRecharge()
        {
            var timer = _chargeTimer.GetTimer();
            var tenPercent = _chargeTime * 10 / 100;
            timer = Mathf.Max(timer - tenPercent, 0);
            _chargeTimer.Reset(timer);

            _eventService.SendMessage(new ProgressbarRechargeStateEvent(ERechargeState.Start, this, timer, _chargeTime));
        }

        private void action()
        {
            // _readyToCharge is not cleared here, so the next Update starts a new charge if the
            // state is still Attack and the sector allows it.
            _chargeTimer = null;
            _eventService.SendMessage(new SquadFinishedTargetEvent(this));
        }
    }
}
