/*
 * Serves balance lookups from the BalanceData passed to Init, which must be called before any
 * getter because every field is set there. Defender, weapon and spell queries go to three
 * BalanceParser instances built from the raw dictionary rows, while enemies and tower levels are
 * read from the typed lists directly. Enemy models are derived from a single level-1 base entry
 * and scaled per level by global coefficient tables, rather than being stored per level.
 */
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.Services
{
    /// <summary>
    /// Identifies an enemy by race, type and kind; Level selects the position in each coefficient
    /// table.
    /// </summary>
    public class EnemyDescriptor
    {
        public EEnemyRace Race;
        public EEnemyType Type;
        public string Kind;
        public int Level;

        public EnemyDescriptor(EEnemyRace race, EEnemyType type, string kind, int level)
        {
            Race = race;
            Type = type;
            Kind = kind;
            Level = level;
        }
    }

    public class BalanceData
    {
        public List<EnemyModel> EnemyModelCollection;
        public List<TowerLevelModel> TowerLevelModel;
        public List<Dictionary<string, object>> DefenderModelCollection;
        public List<Dictionary<string, object>> WeaponModelCollection;
        public List<Dictionary<string, object>> SpellModelCollection;
        public List<BalanceCoefficient> BalanceCoefficients;
        public int ProjectVersion;
    }

    public class BalanceService
    {
        public void Init(BalanceData balanceData)
        {
            _balanceData = balanceData;

            _defendersParser = new BalanceParser<DefenderModel>(balanceData.DefenderModelCollection);
            _weaponsParser = new BalanceParser<WeaponModel>(balanceData.WeaponModelCollection);
            _spellsParser = new BalanceParser<SpellModel>(balanceData.SpellModelCollection);
        }

        public int CheckoutMaxTowerLevel()
        {
            return _balanceData.TowerLevelModel.Count;
        }

        /// <summary>
        /// The level is used directly as an index into TowerLevelModel, whose count
        /// CheckoutMaxTowerLevel returns.
        /// </summary>
        public TowerLevelModel GetTowerLevelModel(int level)
        {
            return _balanceData.TowerLevelModel[level];
        }

        public EnemyModel GetEnemyModel(EnemyDescriptor enemyDescriptor)
        {
            // Only the level-1 entry is matched, whatever the descriptor's Level is; higher levels
            // come from the scaling below.
            var selectedEnemyModel = _balanceData.EnemyModelCollection.FirstOrDefault(e =>
                e.Race == enemyDescriptor.Race
                && e.Type == enemyDescriptor.Type
                && e.Kind == enemyDescriptor.Kind
                && e.Level == 1);

            if (selectedEnemyModel == null)
            {
                Debug.Log($"Warning: missed enemy with race [{enemyDescriptor.Race}] type [{enemyDescriptor.Type}] kind [{enemyDescriptor.Kind}] level [{enemyDescriptor.Level}]");
                return null;
            }

            // Scaling is applied to the DeepClone result, not to the entry held in
            // EnemyModelCollection.
            var returnModel = selectedEnemyModel.DeepClone();

            // Each coefficient's Value is indexed by Level - 1, so Level is 1-based and must fall
            // within the table's length.
            var damageKoefficient = _balanceData.BalanceCoefficients.FirstOrDefault(e => e.Type == "EnemyDamage").Value;
            var towerDamageKoefficient = _balanceData.BalanceCoefficients.FirstOrDefault(e => e.Type == "EnemyTowerDamage").Value;
            var healthKoefficient = _balanceData.BalanceCoefficients.FirstOrDefault(e => e.Type == "EnemyHealth").Value;

            // Example: base MaxValue 100 with an EnemyHealth value of 1.4 at index 1 gives a
            // level-2 enemy 140 health, and Value then starts full at MaxValue.
            returnModel.Health.MaxValue = Mathf.RoundToInt(returnModel.Health.MaxValue * healthKoefficient[enemyDescriptor.Level - 1]);
            returnModel.Health.Value = returnModel.Health.MaxValue;

            // Enemies without a weapon skip damage scaling; Damage and TowerDamage use separate
            // tables, so attacks on units and attacks on the tower can grow at different rates.
            if (returnModel.Weapon != null)
            {
                returnModel.Weapon.Damage = Mathf.RoundToInt(returnModel.Weapon.Damage * damageKoefficient[enemyDescriptor.Level - 1]);
                returnModel.Weapon.TowerDamage = Mathf.RoundToInt(returnModel.Weapon.TowerDamage * towerDamageKoefficient[enemyDescriptor.Level - 1]);
            }

            return returnModel;
        }

        /// <summary>
        /// This and the other defender, weapon and spell getters forward to their parser, which
        /// treats upgrade 0 as 1 and logs an error and returns a default on unknown kinds or
        /// levels.
        /// </summary>
        public DefenderModel GetDefenderModel(string kind, int upgrade)
        {
            return _defendersParser.GetModel(kind, upgrade);
        }

        public int GetDefenderMaxUpgradeLevel(string kind)
        {
            return _defendersParser.GetMaxUpgradeLevel(kind);
        }

        public Dictionary<string, int> GetDefenderUpgradePrice(string kind, int toLevel)
        {
            return _defendersParser.GetUpgradePrice(kind, toLevel);
        }

        public WeaponModel GetWeaponModel(string kind, int upgrade)
        {
            return _weaponsParser.GetModel(kind, upgrade);
        }

        public int GetWeaponMaxUpgradeLevel(string kind)
        {
            return _weaponsParser.GetMaxUpgradeLevel(kind);
        }

        public Dictionary<string, int> GetWeaponUpgradePrice(string kind, int toLevel)
        {
            return _weaponsParser.GetUpgradePrice(kind, toLevel);
        }

        public SpellModel GetSpellModel(string kind, int upgrade)
        {
            return _spellsParser.GetModel(kind, upgrade);
        }

        public int GetSpellMaxUpgradeLevel(string kind)
        {
            return _spellsParser.GetMaxUpgradeLevel(kind);
        }

        public Dictionary<string, int> GetSpellUpgradePrice(string kind, int toLevel)
        {
            return _spellsParser.GetUpgradePrice(kind, toLevel);
        }

        private BalanceData _balanceData;
        private BalanceParser<DefenderModel> _defendersParser;
        private BalanceParser<WeaponModel> _weaponsParser;
        private BalanceParser<SpellModel> _spellsParser;
    }
}
