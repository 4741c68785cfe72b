/*
 * Bundles a weapon definition with the player's persistent record for it; WeaponInfoBehaviour
 * reads both on initialization and passes a new instance to the upgrade screen.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.UI.TowerMenu
{
    public class TowerMenuWeaponInfoParams
    {
        public readonly WeaponModel WeaponModel;
        public readonly WeaponPersistentModel WeaponPersistent;

        public TowerMenuWeaponInfoParams(WeaponModel weaponModel, WeaponPersistentModel weaponPersistent)
        {
            WeaponModel = weaponModel;
            WeaponPersistent = weaponPersistent;
        }
    }
}
