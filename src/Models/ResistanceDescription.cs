/*
 * Per-element resistance values; Weapon and Magic are integers while Poison, Fire and Ice are
 * floats.
 */
using System;

namespace Assets.Scripts.Models {
    [Serializable]
    public class ResistanceDescription {
        public int Weapon;
        public float Poison;
        public float Fire;
        public float Ice;
        public int Magic;
    }
}
