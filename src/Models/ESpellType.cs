/*
 * Four spell types; Damage, as value zero, is the default.
 */
namespace Assets.Scripts.Models
{
    public enum ESpellType
    {
        Damage,
        Buff,
        Debuff,
        Heal
    }
}
