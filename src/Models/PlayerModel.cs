/*
 * Client-side player state: properties, owned defenders, weapons and spells with their stored
 * data, tower zones, and a map of assigned spells.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Models {
    public class PlayerModel {
        public PlayerPropertiesModel Properties { get; private set; }
        public List<DefenderPersistentModel> Defenders;
        public List<TowerZoneModel> TowerZones { get; private set; }
        public List<WeaponPersistentModel> Weapons;
        public List<SpellPersistentModel> Spells;
        public Dictionary<int,string> AssignedSpells;

        /// <summary>
        /// Every collection and the properties object start non-null and empty, so callers can
        /// search or add at once; Properties and TowerZones can be replaced only inside this class.
        /// </summary>
        public PlayerModel() {
            Properties = new PlayerPropertiesModel();
            Defenders = new List<DefenderPersistentModel>();
            TowerZones = new List<TowerZoneModel>();
            Weapons = new List<WeaponPersistentModel>();
            Spells = new List<SpellPersistentModel>();
            AssignedSpells = new Dictionary<int,string>();
        }
    }
}
