/*
 * Tutorial checkpoint types None, Start and Finish; None is the default.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum ETutorialCheckpointType
    {
        None,
        Start,
        Finish
    }
}
