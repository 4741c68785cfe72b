/*
 * Skill variants sharing an empty abstract base, so a defender's skill list can hold any mix of
 * them. Each subclass receives its values through a single constructor and has no parameterless
 * one.
 */
using System;
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Models {
    [Serializable]
    public abstract class SkillModel {}

    [Serializable]
    public class DamageSkillModel : SkillModel {
        public EZoneType Floor;
        public float AddDamagePercent;

        /// <summary>
        /// The damage bonus is tied to one zone type given as Floor.
        /// </summary>
        public DamageSkillModel(EZoneType floor, float addDamagePercent) {
            Floor = floor;
            AddDamagePercent = addDamagePercent;
        }
    }

    [Serializable]
    public class ElementalSkillModel : SkillModel {
        public float AddChancePercent;

        public ElementalSkillModel(float addChancePercent) {
            AddChancePercent = addChancePercent;
        }
    }

    [Serializable]
    public class ArmorPenetrationSkillModel : SkillModel {
        public float PenetrationPercent;
        
        public ArmorPenetrationSkillModel(float penetrationPercent) {
            PenetrationPercent = penetrationPercent;
        }
    }

    [Serializable]
    public class StunSkillModel : SkillModel {
        public float AddChancePercent;

        public StunSkillModel(float addChancePercent) {
            AddChancePercent = addChancePercent;
        }
    }
}
