/*
 * Pairs a value with a maximum of the same comparable type, as used for character and tower
 * health.
 */
using System;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.Models {
    [Serializable]
    public class InteractiveProperty<TValue> where TValue : IComparable {
        public TValue Value;
        public TValue MaxValue;

        public InteractiveProperty() {}

        /// <summary>
        /// Sets both value and maximum to the argument; e.g. 50 gives 50 of 50.
        /// </summary>
        public InteractiveProperty(TValue value) {
            MaxValue = value;
            Value = value;
        }

        /// <summary>
        /// Value and maximum are stored as given, with no check that the value fits under the
        /// maximum.
        /// </summary>
        public InteractiveProperty(TValue value, TValue maxValue) {
            MaxValue = maxValue;
            Value = value;
        }
    }
}
