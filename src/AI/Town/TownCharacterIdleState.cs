/*
 * Idle state for town characters. Given a TownSpecialStruct, it ends once the Idle animation for
 * that setup (setup 0 plays Idle1) has run for AnimationCount. Without one, it idles until another
 * state is requested.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.AI.Town
{
    public class TownCharacterIdleState : BaseState<TownCharacterContext>
    {
        private int _counter;
        private int _setup;

        public TownCharacterIdleState(StateMachine<TownCharacterContext> stateMachine) : base(stateMachine)
        {

        }

        public override void OnStart(object parameter)
        {
            if (parameter != null)
            {
                var specialStruct = parameter as TownSpecialStruct;
                _counter = specialStruct.AnimationCount;
                _setup = specialStruct.AnimationSetup;
            }
            else
            {
                // A negative counter marks an open-ended idle that OnUpdate never ends.
                _counter = -1;
            }

            Context.View.PlayAnimation((int)EAnimationType.Idle);
        }

        public override void OnUpdate()
        {
            if (_counter < 0) return;
            if (Context.View.IsAnimationActive($"Idle{_setup+1}"))
            {
                if (Context.View.AnimationTime >= _counter)
                {
                    ExitState();
                }
            }
        }
    }
}
