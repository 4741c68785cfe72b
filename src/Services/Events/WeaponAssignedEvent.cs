/*
 * Reports a weapon assignment by its kind string, not a model.
 */
namespace Assets.Scripts.Services.Events
{
    public class WeaponAssignedEvent
    {
        public WeaponAssignedEvent(string weaponKind)
        {
            WeaponKind = weaponKind;
        }

        public string WeaponKind { get; }
    }
}
