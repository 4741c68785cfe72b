/*
 * Ovation state for town characters: it repeats the Special animation of the given setup
 * AnimationCount times, then reports completion.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Utility;

namespace Assets.Scripts.AI.Town
{
    public class TownCharacterSpecialState : BaseState<TownCharacterContext>
    {
        private GameTimer _timer;
        private TownSpecialStruct _struct;
        private int _counter;


        public TownCharacterSpecialState(StateMachine<TownCharacterContext> stateMachine) : base(stateMachine)
        {
        }

        public override void OnStart(object parameter)
        {
            if (parameter == null)
            {
                ExitState();
                return;
            }
            _struct = parameter as TownSpecialStruct;
            Context.View.PlayAnimation((int)EAnimationType.Ovation);
            _counter = 1;
        }

        public override void OnUpdate()
        {
            if (Context.View.IsAnimationActive($"Special{_struct.AnimationSetup + 1}"))
            {
                // The counter is the next AnimationTime threshold. With AnimationCount 2, reaching
                // 1 raises it to 2 and replays the ovation; reaching 2 raises it to 3, which
                // exceeds the count and exits.
                if (Context.View.AnimationTime >= _counter)
                {
                    _counter++;
                    if (_counter > _struct.AnimationCount)
                    {
                        ExitState();
                    }else
                    Context.View.PlayAnimation((int)EAnimationType.Ovation);
                }
            }
        }
    }
}
