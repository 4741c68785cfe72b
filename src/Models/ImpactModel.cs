using System;

namespace Assets.Scripts.Models {
    /// <summary>
    /// Effect a weapon, spell or enemy applies on hit or on cast.
    /// </summary>
    [Serializable]
    public class ImpactModel {
        public float Duration; // seconds
        public float Cooldown; // seconds
        public EImpactType Type;
        public ESpecialDamageType Element;
        /// <summary>
        /// Chance that the impact is applied, kept next to SpecialSkillChance and the skill chance
        /// percents.
        /// </summary>
        public float ApplyChance;
        public float Value; // speed change, heal/damage value, 
        public float Offset; // used for knight dragon death radius and miage leveldepends bonus
        public float AdditionalValue; // corpse damage
        public int Radius; // corpse radius
        public int CastCount;
        public ECastType CastType;
        public float ApplyTime; // time after attack that character try to apply impact
        public string Icon;
        public string FX;
        public bool IgnoreVulnerability;
        public string SoundKind;
    }
}
