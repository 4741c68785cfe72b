/*
 * Serializable pair of a type string and an array of float values.
 */
using System;

namespace Assets.Scripts.Models {
    [Serializable]
    public class BalanceCoefficient {
        public string Type;
        public float[] Value;
    }
}
