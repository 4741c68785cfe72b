/*
 * Announces a weapon upgrade with the new model, its persistent record and a max-level flag,
 * matching the defender and spell upgrade events.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class WeaponUpgradedEvent
    {
        public WeaponUpgradedEvent(WeaponModel newModel, WeaponPersistentModel newPersistent, bool hasMaxLevel)
        {
            NewModel = newModel;
            NewPersistent = newPersistent;
            HasMaxLevel = hasMaxLevel;
        }

        public WeaponModel NewModel { get; }
        public WeaponPersistentModel NewPersistent { get; }
        public bool HasMaxLevel { get; }
    }
}
