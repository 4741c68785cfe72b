/*
 * Two camera zones, Town and Battle; Town is the default.
 */
namespace Assets.Scripts.Models.Enums
{
    public enum ECameraZoneType
    {
        Town,
        Battle
    }
}
