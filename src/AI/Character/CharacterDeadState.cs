/*
 * Plays the death animation and destroys the character's view after 3 seconds of game time. The
 * state never exits, and CharacterBehaviour refuses later state changes.
 */
using Assets.Scripts.Utility;

namespace Assets.Scripts.AI.Character
{
    public class CharacterDeadState : BaseState<CharacterContext>
    {
        private GameTimer _deadTimer;

        public CharacterDeadState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {
        }

        public override void OnStart(object parameter)
        {
            Context.CharacterView.PlayAnimation(AnimationStates.DEAD);
            _deadTimer = new GameTimer(Context.TimeService, 3.0f, false);
        }

        public override void OnUpdate()
        {
            if (_deadTimer.Update())
            {
                Context.CharacterView.Destroy();
            }
        }
    }
}
