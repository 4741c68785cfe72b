/*
 * Plays the Attack animation once, without firing the weapon, and exits to IDLE with the IDLE
 * animation when it reaches its end; an Attack animation that is already playing is continued, not
 * restarted.
 */
namespace Assets.Scripts.AI.Character
{
    public class CharacterCastState : BaseState<CharacterContext>
    {
        public CharacterCastState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {

        }

        public override void OnStart(object parameter)
        {
            if (!Context.CharacterView.IsAnimationActive("Attack"))
            {
                Context.CharacterView.PlayAnimation(AnimationStates.ATTACK);
            }
        }

        public override void OnUpdate()
        {
            if (Context.CharacterView.IsAnimationActive("Attack") && Context.CharacterView.AnimationTime >= 1.0f)
            {
                Context.CharacterView.PlayAnimation(AnimationStates.IDLE);
                ExitState(AnimationStates.IDLE);
            }
        }
    }
}
