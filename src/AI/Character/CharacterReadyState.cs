/*
 * Plays the READY animation on entry and holds it until the next command arrives.
 */
namespace Assets.Scripts.AI.Character
{
    public class CharacterReadyState : BaseState<CharacterContext>
    {
        public CharacterReadyState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {
        }

        public override void OnStart(object parameter)
        {
            Context.CharacterView.PlayAnimation(AnimationStates.READY);
        }
        
    }
}
