/*
 * Stored form of a defender: copies kind, id and current health out of a DefenderModel, and writes
 * id and health back into a model of the same kind.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Models {
    [Serializable]
    public class DefenderPersistentModel {
        public string Kind;
        public int Health;
        public string Id = Guid.NewGuid().ToString();
        public int UpgradeLevel;
        public Statistics Statistics = new Statistics();

        public void Update(DefenderModel model) {
            Kind = model.Kind;
            Id = model.Id;
            Health = model.Health.Value;
        }

        public void ApplyToModel(DefenderModel model) {
            // On a kind mismatch the error is only logged and the model is left unchanged.
            if (model.Kind == Kind) {
                model.Id = Id;
                // Stored health is capped at the model's current maximum; e.g. stored 120 with a
                // maximum of 100 gives 100.
                model.Health.Value = Mathf.Min(Health, model.Health.MaxValue);
            }
            else {
                Debug.LogError("Warning: wrong defender");
            }
        }
    }
}
