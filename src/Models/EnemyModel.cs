/*
 * Enemy data that adds race, type, level, a weapon, targeting settings, an impact, a skill chance
 * and power to the character base.
 */
using System;
using Assets.Scripts.Factories;

namespace Assets.Scripts.Models {

    [Serializable]
    public class EnemyModel : CharacterModel {

        public EEnemyRace Race;
        public EEnemyType Type;
        public int Level;
        public WeaponModel Weapon;
        public int Priority;
        public bool[] AttackSectors;
        public EEnemyTargetType TargetType;

        public ImpactModel Impact;
        public float SpecialSkillChance;
        public int Power;
    }
}
