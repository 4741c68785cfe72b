/*
 * Tower zone model changes: Assignment, the default, or Upgrade.
 */
namespace Assets.Scripts.Services.Events
{
    public enum ETowerZoneModelChangeType
    {
        Assignment,
        Upgrade
    }
}
