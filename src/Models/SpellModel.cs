using System;

namespace Assets.Scripts.Models {
    /// <summary>
    /// Balance description of a spell type; Count and cooldown progress live in
    /// SpellPersistentModel.
    /// </summary>
    [Serializable]
    public class SpellModel {
        public string Kind; // Spell name

        public ESpellType Type;
        public ESpellTargetType TargetType;
        public ImpactModel Impact;

        public int MaxCount; // Maximum spells count that can be prepared to use in the mission of these type

        public float UseCooldown; // (seconds)
        /// <summary>
        /// Measured in hours, while UseCooldown is in seconds.
        /// </summary>
        public int ReplenishCooldown; // (hours) Time to replenish this spell
        public int RechargeCost; // Recharge on `Time to replenish` or with food to immediately
        public ESpellWhenToUse WhenToUse;
        public float Value; // area on screen
        public int PlayerLevel; // added property for upgrade level
        public int PlayerLevelRequired;
        public string SoundKind;
    }

    /// <summary>
    /// Saved spell state, matched to SpellModel by Kind.
    /// </summary>
    [Serializable]
    public class SpellPersistentModel {
        public string Kind; // Spell name
        public int Count; // Available spells count to use
        public int ReplenishCooldownLeft;
        public int UpgradeLevel;
    }
}
