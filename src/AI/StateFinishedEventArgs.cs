/*
 * Carries the id of the state that finished and the exit code it reported, for
 * StateMachine.StateFinished handlers.
 */
using System;

namespace Assets.Scripts.AI
{
    public class StateFinishedEventArgs : EventArgs
    {
        public StateFinishedEventArgs(int stateId, int code)
        {
            StateId = stateId;
            Code = code;            
        }

        public int StateId { get; private set; }
        public int Code { get; private set; }
    }
}
