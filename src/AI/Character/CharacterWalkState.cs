/*
 * Walks a prebuilt WalkingPath with a PathWalker, one step per update, playing the WALK animation.
 * It exits to IDLE as soon as the walker reports the end of the path, or at once when no path is
 * given.
 */
using Assets.Scripts.AI.Common;
using Assets.Scripts.Pathfinding;

namespace Assets.Scripts.AI.Character
{
    public class CharacterWalkState : BaseState<CharacterContext>
    {
        private PathWalker _pathWalker;

        public CharacterWalkState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {

        }

        public override void OnStart(object parameter)
        {
            if (parameter == null)
            {
                ExitState(AnimationStates.IDLE);
                return;
            }
            _pathWalker = new PathWalker(Context.TimeService, Context.CharacterView, parameter as WalkingPath);
            Context.CharacterView.PlayAnimation(AnimationStates.WALK);
        }

        public override void OnUpdate()
        {
            // PerformStep returns true once the path is complete; CharacterBehaviour then restores
            // the sorting order and sets IDLE.
            if (_pathWalker.PerformStep())
            {
                ExitState(AnimationStates.IDLE);
            }
        }
    }
}
