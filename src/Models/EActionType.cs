/*
 * Three action types: Point, Special and Idle; Point is the default.
 */
namespace Assets.Scripts.Models
{
    public enum EActionType
    {
        Point,
        Special,
        Idle
    }
}
