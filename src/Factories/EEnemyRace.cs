/*
 * Enemy races known to the factories; only Human is defined.
 */
namespace Assets.Scripts.Factories
{
    public enum EEnemyRace
    {
        Human,
    }
}
