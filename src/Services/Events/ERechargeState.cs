/*
 * Recharge states: None, the default, then Start, Pause, Continue and Finish.
 */
namespace Assets.Scripts.Services.Events
{
    public enum ERechargeState
    {
        None,
        Start,
        Pause,
        Continue,
        Finish
    }
}
