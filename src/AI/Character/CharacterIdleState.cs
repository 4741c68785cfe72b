/*
 * Resting state: plays the IDLE animation on entry and then waits for the next command.
 */
namespace Assets.Scripts.AI.Character
{
    public class CharacterIdleState : BaseState<CharacterContext>
    {
        public CharacterIdleState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {
        }

        public override void OnStart(object parameter)
        {
            Context.CharacterView.PlayAnimation(AnimationStates.IDLE);
        }
    }
}
