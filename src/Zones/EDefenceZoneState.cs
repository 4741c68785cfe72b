/*
 * Defence zone states Idle, NoTarget and Attack; Idle is the default.
 */
namespace Assets.Scripts.Zones
{
    public enum EDefenceZoneState
    {
        Idle,
        NoTarget,
        Attack
    }
}
