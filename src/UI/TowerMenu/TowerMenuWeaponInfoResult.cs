/*
 * Holds one read-only flag returned when the weapon info screen is popped; its back button passes
 * false.
 */
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.UI.TowerMenu
{
    public class TowerMenuWeaponInfoResult
    {
        public readonly bool AssignWeapon;

        public TowerMenuWeaponInfoResult(bool assignWeapon)
        {
            AssignWeapon = assignWeapon;
        }
    }
}
