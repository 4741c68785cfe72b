/*
 * Defender data that adds a unique id, player level fields, skills and quality to the character
 * base, and builds a factory description from itself.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Models {
    [Serializable]
    public class DefenderModel : CharacterModel, IFactoryDescriptionBuilder {
        /// <summary>
        /// Each new instance gets a fresh GUID string; DefenderPersistentModel.ApplyToModel
        /// replaces it with the stored id.
        /// </summary>
        public string Id = Guid.NewGuid().ToString();

        public int PlayerLevel;
        public int PlayerLevelRequired;

        public List<SkillModel> Skills = new List<SkillModel>();

        public EQuality Quality;

        public FactoryDescription Build() {
            return FactoryDescriptionBuilder.FromModel(this).Build();
        }
    }
}
