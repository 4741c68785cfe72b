/*
 * Walk state for town characters: it takes the WalkingPath passed as parameter, plays the walk
 * animation and advances a fresh PathWalker each update. It reports completion when the path ends,
 * or at once if no path was given.
 */
using Assets.Scripts.AI.Common;
using Assets.Scripts.Pathfinding;

namespace Assets.Scripts.AI.Town
{
    public class TownCharacterMoveState : BaseState<TownCharacterContext>
    {
        private PathWalker _pathWalker;

        public TownCharacterMoveState(StateMachine<TownCharacterContext> stateMachine) : base(stateMachine)
        {
        }

        public override void OnStart(object parameter)
        {
            if (parameter == null)
            {
                ExitState();
                return;
            }
            _pathWalker = new PathWalker(Context.TimeService, Context.View, parameter as WalkingPath);
            Context.View.PlayAnimation((int)EAnimationType.Walk);
        }

        public override void OnUpdate()
        {
            if (_pathWalker.PerformStep())
            {
                ExitState();
            }
        }
    }
}
