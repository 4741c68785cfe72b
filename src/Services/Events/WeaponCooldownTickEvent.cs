/*
 * Reports weapon cooldown progress for one zone type as a float Percent; its scale is set by the
 * sender.
 */
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Services.Events
{
    public class WeaponCooldownTickEvent
    {
        public WeaponCooldownTickEvent(EZoneType zoneType, float percent)
        {
            ZoneType = zoneType;
            Percent = percent;
        }

        public EZoneType ZoneType { get; }
        public float Percent { get; }
    }
}
