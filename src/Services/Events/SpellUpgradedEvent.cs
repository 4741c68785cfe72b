/*
 * Announces a spell upgrade with the new model, its persistent record and a max-level flag, in the
 * same shape as the defender and weapon upgrade events.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class SpellUpgradedEvent
    {
        public SpellUpgradedEvent(SpellModel newModel, SpellPersistentModel newPersistent, bool hasMaxLevel)
        {
            NewModel = newModel;
            NewPersistent = newPersistent;
            HasMaxLevel = hasMaxLevel;
        }

        public SpellModel NewModel { get; }
        public SpellPersistentModel NewPersistent { get; }
        public bool HasMaxLevel { get; }
    }
}
