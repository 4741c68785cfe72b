/*
 * Serializable base data shared by characters: kind, health with a maximum, resistances and two
 * speed values.
 */
using System;

namespace Assets.Scripts.Models {

    [Serializable]
    public class CharacterModel {
        public string Kind;
        /// <summary>
        /// Health starts at 100 of 100 unless loaded data replaces it.
        /// </summary>
        public InteractiveProperty<int> Health = new InteractiveProperty<int>(100, 100);
        public ResistanceDescription Resistance = new ResistanceDescription();
        public float Speed;
        public float ConstantSpeed;
    }
}
