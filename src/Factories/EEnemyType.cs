/*
 * Enemy types the factories tell apart: Melee, Ranged, Support and Chargable.
 */
namespace Assets.Scripts.Factories
{
    public enum EEnemyType
    {
        Melee,
        Ranged,
        Support,
        Chargable,
    }
}
