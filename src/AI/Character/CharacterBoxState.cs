/*
 * Plays one box animation given by a TowerPatrolAnimation parameter and leaves to IDLE when it
 * completes. The parameter must be that struct, because the cast fails for null or any other type.
 * A WARNING_WITH_BOX animation flips the character at the start and resets the box animation to
 * IDLE at the end.
 */
using Assets.Scripts.Structs;

namespace Assets.Scripts.AI.Character
{
    public class CharacterBoxState : BaseState<CharacterContext>
    {
        private TowerPatrolAnimation _stateStruct;

        public CharacterBoxState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {
        }

        public override void OnStart(object parameter)
        {
            _stateStruct = (TowerPatrolAnimation)parameter;
            Context.CharacterView.PlayAnimation(AnimationStates.IDLE);
            Context.CharacterView.PlayBoxAnimation(_stateStruct.WithBox, _stateStruct.AnimationState);
            if (_stateStruct.AnimationState == AnimationStates.WARNING_WITH_BOX)
            {
                Context.CharacterView.Flip();
            }
        }

        public override void OnUpdate()
        {
            // The box animation name is the ECharacterAnimationName member that has the same value
            // as AnimationState, so the two sets of values must stay aligned.
            if (Context.CharacterView.IsBoxAnimationActive(
                    System.Enum.GetName(typeof (ECharacterAnimationName), _stateStruct.AnimationState))
                && Context.CharacterView.BoxAnimationTime >= 1.0f)
            {
                if (_stateStruct.AnimationState == AnimationStates.WARNING_WITH_BOX)
                {
                    Context.CharacterView.PlayBoxAnimation(_stateStruct.WithBox, AnimationStates.IDLE);
                }

                ExitState(AnimationStates.IDLE);
            }
        }
    }
}
