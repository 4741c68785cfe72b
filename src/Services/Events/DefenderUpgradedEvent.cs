/*
 * Announces a defender upgrade, carrying the new model, its persistent record and a max-level
 * flag; WeaponUpgradedEvent and SpellUpgradedEvent share this shape.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class DefenderUpgradedEvent
    {
        public DefenderUpgradedEvent(DefenderModel newModel, DefenderPersistentModel newPersistent, bool hasMaxLevel)
        {
            NewModel = newModel;
            NewPersistent = newPersistent;
            HasMaxLevel = hasMaxLevel;
        }

        public DefenderModel NewModel { get; }
        public DefenderPersistentModel NewPersistent { get; }
        public bool HasMaxLevel { get; }
    }
}
