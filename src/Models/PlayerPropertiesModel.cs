/*
 * Mutable player name, experience, level and resource values with limits; Health alone is a
 * reference type and stays null until something assigns it.
 */
namespace Assets.Scripts.Models {
    public class PlayerPropertiesModel {
        public string Name; // account name
        public int Expirience;
        public int Level;            
        public InteractiveProperty<int> Health;
        public int Gold;
        public int MaxGold;
        public int Scrolls;
        public int Food;
        public int MaxDefenders;
        public int MaxSpells;
    }
}
