/*
 * Four zone types named after weapons; Mortar is the default.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum EZoneType
    {
        Mortar,
        Ballista,
        Rifle,
        Bow
    }
}
