/*
 * Two weapon types, Melee and Range; Melee is the default.
 */
namespace Assets.Scripts.Models
{
    public enum EWeaponType
    {
        Melee,
        Range
    }
}
