/*
 * Carries one flag, State, giving the tactical pause's new state.
 */
namespace Assets.Scripts.Services.Events
{
    public class TacticalPauseEvent
    {
        public TacticalPauseEvent(bool state)
        {
            State = state;
        }

        public bool State { get; }
    }
}
