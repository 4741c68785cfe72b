/*
 * Plays the Damage animation and, once it reaches its end, plays IDLE and exits;
 * CharacterBehaviour then resumes whatever the damage interrupted.
 */
using UnityEngine;

namespace Assets.Scripts.AI.Character
{
    public class CharacterDamageState : BaseState<CharacterContext>
    {
        private GameObject _target;

        public CharacterDamageState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {

        }

        public override void OnStart(object parameter)
        {
            Context.CharacterView.PlayAnimation(AnimationStates.DAMAGE);
        }

        public override void OnUpdate()
        {
            if (Context.CharacterView.IsAnimationActive("Damage") && Context.CharacterView.AnimationTime >= 1.0f)
            {
                Context.CharacterView.PlayAnimation(AnimationStates.IDLE);
                ExitState(AnimationStates.IDLE);
            }
        }
    }
}
