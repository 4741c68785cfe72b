/*
 * Reports a recharge state for a rechargeable squad; Start and Time default to zero, so messages
 * built from the state and squad alone carry zeros there.
 */
using Assets.Scripts.AI.Character;

namespace Assets.Scripts.Services.Events
{
    public class ProgressbarRechargeStateEvent
    {
        public ProgressbarRechargeStateEvent(ERechargeState state, RechargableSquadController squad, float start = 0, float time = 0)
        {
            State = state;
            Squad = squad;
            Start = start;
            Time = time;
        }

        public ERechargeState State { get; }
        public RechargableSquadController Squad { get; }
        public float Start { get; }
        public float Time { get; }
    }
}
