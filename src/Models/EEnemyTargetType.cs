/*
 * Four enemy target choices, from Any to Tower; Any is the default.
 */
namespace Assets.Scripts.Models
{
    public enum EEnemyTargetType
    {
        Any,
        AnyOnFloor,
        Floors,
        Tower
    }
}
