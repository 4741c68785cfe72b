/*
 * Impact states Start, PrepareToFinish and Finish; Start is the default.
 */
namespace Assets.Scripts.Services.Events
{
    public enum EImpactState
    {
        Start,
        PrepareToFinish,
        Finish
    }
}
