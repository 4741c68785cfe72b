/*
 * Balance data for one weapon, covering targeting, damage and accuracy, area effects, sounds and
 * visual effects, player level requirements, sell value and animation timing.
 */
using System;
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Models {
    [Serializable]
    public class WeaponModel {
        public EWeaponType     Type;
        public string          Kind;
        public string          BulletKind;
        /// <summary>
        /// Defaults to 200 unless loaded data overrides it.
        /// </summary>
        public float           Amplitude = 200f;
        public EQuality        Quality;
        /// <summary>
        /// Starts as six zeros; loaded data may replace it with an array of another length.
        /// </summary>
        public int[]           Range = new int[6];
        public bool            CooldownIndication;
        public EZoneType       ZoneType;
        public string          AttackSoundKind;
        public string          HitSoundKind;
        public int             Damage;
        public float           Accuracy;      
        public float           Cooldown;
        public ImpactModel     Impact;
        public bool            OnlyDirectTrajectory;
        public bool            Explodes;
        public string          ShotEffect;
        public string          ExplosionEffect;
        public float           ExplosionRadius;
        public ECollisionType  CollisionType;
        public int             PlayerLevel;
        public int             PlayerLevelRequired;
        public int             SellValue;
        public int             CharactersCount;
        public int             TowerDamage;
        public bool            OneShot;
        public int             ArmorPenetration;
        public float           ArmorPenetrationChance;
        public float           AttackAnimationDelay;
        public bool            SplashOnFloors;
        public int             ChangeTargetByAttacks;
    }
}
