/*
 * Two quality levels; Common is zero and the default, Good is one.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum EQuality
    {
        Common,
        Good
    }
}
