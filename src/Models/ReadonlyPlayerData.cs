/*
 * Flat player data: owned weapons, spells and zones as lists, defenders as kind and id pairs, and
 * health split into two plain integers instead of an InteractiveProperty.
 */
using System.Collections.Generic;
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Models {
    public class DefenderItem {
        public string Kind;
        public string Id;
    }

    public class ReadonlyPlayerData {
        public List<string> Weapons;
        public List<DefenderItem> Defenders;
        public List<string> Spells;
        public List<EZoneType> Zones;
        public string Name;
        public int Expirience;
        public int Level;
        public int Health;
        public int MaxHealth;
        public int Gold;
        public int MaxGold;
        public int Scrolls;
        public int Food;
        public int MaxDefenders;
        public int MaxSpells;
    }
}
