/*
 * Stored weapon entry: kind and upgrade level, which WeaponsManager raises by one after a
 * successful upgrade.
 */
using System;

namespace Assets.Scripts.Models {
    [Serializable]
    public class WeaponPersistentModel {
        public string Kind; // Weapon name
        public int    UpgradeLevel;
    }
}
