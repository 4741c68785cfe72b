/*
 * Parameters for a weapon roster: a quick-assign flag and an optional zone type, which stays null
 * when the object is built without a zone.
 */
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Models;

namespace Assets.Scripts.UI.TowerMenu
{
    public class WeaponsRosterParams
    {
        public readonly bool QuickAssign;
        public readonly EZoneType? ZoneType;

        public WeaponsRosterParams(bool quickAssign)
        {
            QuickAssign = quickAssign;
            ZoneType = null;
        }

        public WeaponsRosterParams(bool quickAssign, EZoneType zoneType)
        {
            QuickAssign = quickAssign;
            ZoneType = zoneType;
        }
    }
}
