/*
 * Seven impact types; None is value zero, the default, followed by six effects.
 */
namespace Assets.Scripts.Models
{
    public enum EImpactType
    {
        None,
        AttackBoost,
        Heal,
        ElementalDamage,
        Stun,
        HealHeroes,
        HealCastle
    }
}
