/*
 * Runs the attack loop of a character. The target is either a target searcher, which is asked for
 * a fresh target on each hit, or a GameObject. Each update where the weapon is off cooldown starts
 * the Attack animation; once that animation passes the weapon's animation delay, one hit is fired,
 * which restarts the cooldown and so limits hits to one per cooldown. When the Attack animation
 * reaches its end, a one-shot weapon leaves the state, and the READY animation is played in either
 * case. After a set number of hits the character is told to pick a new target and the state exits.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Services.Events;
using UnityEngine;

namespace Assets.Scripts.AI.Character
{
    public class CharacterAttackState : BaseState<CharacterContext>
    {
        private object _target;
        /// <summary>
        /// Hits since entering the state or since the last target change; compared against the
        /// weapon's ChangeTargetByAttacks.
        /// </summary>
        private int _attacksCount;

        public CharacterAttackState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {
        }

        public override void OnStart(object parameter)
        {
            if (parameter == null)
                ExitState(AnimationStates.IDLE);
            _target = parameter;
            if (Context.Data.WeaponController.IsCooldownElapsed())
            {
                // Off cooldown on entry, the character starts from IDLE so that OnUpdate can
                // launch a fresh Attack animation.
                Context.CharacterView.PlayAnimation(AnimationStates.IDLE);
            }
            _attacksCount = 0;
        }

        public override void OnUpdate()
        {
            if (Context.Data.WeaponController.IsCooldownElapsed())
            {
                if (!Context.CharacterView.IsAnimationActive("Attack"))
                {
                    Context.CharacterView.PlayAnimation(AnimationStates.ATTACK);
                }
                else if (Context.CharacterView.AnimationTime > Context.Data.WeaponController.GetAnimationDelay())
                {
                    attack();
                }
            }
            // This check runs whether or not the weapon is cooling down, so every finished swing
            // ends in READY or in leaving the state.
            if (Context.CharacterView.IsAnimationActive("Attack") && Context.CharacterView.AnimationTime >= 1.0f)
            {
                if (Context.Data.WeaponController.HasWeaponOneShot())
                {
                    ExitState(AnimationStates.IDLE);
                }
                Context.CharacterView.PlayAnimation(AnimationStates.READY);
            }
        }

        /// <summary>
        /// Counts the hit first, so CanChangeTargetByAttacks sees the hit that was just fired.
        /// </summary>
        private void attack()
        {
            _attacksCount++;
            var targetSearcher = _target as TargetSearcherFactory.ITargetSearcher;
            if (targetSearcher != null)
            {
                var nextTarget = targetSearcher.FindNextTarget();
                if (nextTarget != null)
                {
                    Context.Data.WeaponController.Attack(Context.CharacterView, nextTarget);
                    checkChangeTargetByAttacks();
                    return;
                }
            }
            // If a searcher finds no target, this cast also fails for it, so the state exits to
            // IDLE.
            var targetGameObject = _target as GameObject;
            if (targetGameObject != null)
            {
                Context.Data.WeaponController.Attack(Context.CharacterView, targetGameObject);
                checkChangeTargetByAttacks();
            }
            else
            {
                ExitState(AnimationStates.IDLE);
            }
        }

        private void checkChangeTargetByAttacks()
        {
            if(Context.Data.WeaponController.CanChangeTargetByAttacks(_attacksCount))
            {
                Context.CharacterView.ChangeTargetByAttacks();
                _attacksCount = 0;
                ExitState(AnimationStates.IDLE);
            }
        }
    }
}
