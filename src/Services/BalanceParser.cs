/*
 * Turns a flat list of balance rows into per-kind lists of typed models and upgrade prices. Each
 * row is a dictionary with a Kind, an optional UpgradeLevel and, for upgrades, an UpgradeCost. All
 * parsing happens once in the constructor; the query methods only index the prepared dictionaries
 * with 1-based levels, and on unknown kinds or levels they log an error and return a default. Each
 * level's model is built cumulatively, so an upgrade row needs to list only the fields it changes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.Services
{
    public class BalanceParser<T>
    {
        public BalanceParser(List<Dictionary<string, object>> balanceData)
        {
            _balanceData = balanceData;

            initUpgradeModels();
        }

        /// <summary>
        /// Level 0 is read as level 1, so upgrade is 1-based: for a kind with three levels, 1 to 3
        /// are valid and 4 logs an error and returns default(T). The stored model passes through
        /// DeepClone before it is returned.
        /// </summary>
        public T GetModel(string kind, int upgrade) 
        {
            if (upgrade == 0)
            {
                upgrade = 1;
            }

            if (!_upgradeModels.ContainsKey(kind))
            {
                Debug.LogError("Balance: missed entity with kind = " + kind);
                return default(T);
            }

            if (_upgradeModels[kind].Count() < upgrade)
            {
                Debug.LogError("Balance: entity " + kind + " does not have " + upgrade + " upgrade level");
                return default(T);
            }
            return _upgradeModels[kind][upgrade - 1].DeepClone();
        }

        public int GetMaxUpgradeLevel(string kind)
        {
            if (!_upgradeModels.ContainsKey(kind))
            {
                Debug.LogError("Balance: missed entity with kind = " + kind);
                return 0;
            }

            return _upgradeModels[kind].Count();
        }

        /// <summary>
        /// Prices exist only for levels 2 and up and are stored from index 0, so toLevel 2 reads
        /// index 0. With three levels there are two prices, and toLevel must be 2 or 3.
        /// </summary>
        public Dictionary<string, int> GetUpgradePrice(string kind, int toLevel)
        {
            if (!_upgradePrices.ContainsKey(kind))
            {
                Debug.LogError("Balance: missed entity upgrade cost for " + kind);
                return null;
            }

            if (toLevel < 2 || toLevel > 1 + _upgradePrices[kind].Count())
            {
                Debug.LogError("Balance: missed entity upgrade cost for " + kind + " to level " + toLevel);
                return null;
            }

            return _upgradePrices[kind][toLevel - 2];
        }

        private void initUpgradeModels()
        {            
            var entityKindCollection = _balanceData.Select(e => e["Kind"].ToString()).Distinct().ToList();
            _upgradeModels = new Dictionary<string, List<T>>();
            _upgradePrices = new Dictionary<string, List<Dictionary<string, int>>>();

            foreach (var kind in entityKindCollection)
            {
                var models = new List<T>();
                var prices = new List<Dictionary<string, int>>();
                
                var kindContainer = _balanceData.Where(e => e["Kind"].ToString() == kind).ToList();                
                foreach (var level in kindContainer)
                {
                    // A row without UpgradeLevel is treated as level 1, and that value is written
                    // into the caller's own row dictionary.
                    if (!level.ContainsKey("UpgradeLevel"))
                    {
                        level["UpgradeLevel"] = "1";
                    }
                }

                // After sorting, the loop below expects levels exactly 1 to n; int.Parse throws on
                // an UpgradeLevel that is not an integer string.
                kindContainer = kindContainer.OrderBy(e => int.Parse(e["UpgradeLevel"].ToString())).ToList();
                var maxUpgradeLevel = kindContainer.Count();
                if (maxUpgradeLevel == 0)
                {
                    Debug.LogError("Missed entity with kind = " + kind);
                    return;
                }

                // Shared across all levels of this kind, so each level's fields overwrite those of
                // the levels before it. Example: level 1 {Damage 5, Range 3} and level 2 {Damage
                // 8} give a level-2 model with Damage 8 and Range 3.
                var tempModel = new Dictionary<string, object>();
                for (var level = 1; level <= maxUpgradeLevel; level++)
                {
                    // A gap or a duplicate stops this kind at the last matching level. Sorted
                    // levels 1, 1, 2 fail the check at level 2, so only the first model is kept.
                    if (int.Parse(kindContainer[level - 1]["UpgradeLevel"].ToString()) != level)
                    {
                        Debug.LogError("Missed upgrade level " + level + " for entity with kind = " + kind);
                        break;
                    }

                    if (level != 1)
                    {
                        if (!kindContainer[level - 1].ContainsKey("UpgradeCost"))
                        {
                            Debug.LogError("Missed upgrade cost for level " + level + " for entity with kind = " + kind);
                            break;
                        }

                        // Round-tripping through JSON converts the cost value, whatever object the
                        // deserializer produced for it, into a string-to-int dictionary.
                        var upgradeCost = JsonConvert.SerializeObject(kindContainer[level - 1]["UpgradeCost"]);
                        prices.Add((Dictionary<string, int>)JsonConvert.DeserializeObject(upgradeCost, typeof(Dictionary<string, int>)));                        
                    }

                    foreach (var pair in kindContainer[level - 1])
                    {
                        tempModel[pair.Key] = pair.Value;
                    }
                    
                    var json = JsonConvert.SerializeObject(tempModel);
                    models.Add(JsonConvert.DeserializeObject<T>(json, _deserializerSettings));
                }

                _upgradeModels[kind] = models;
                _upgradePrices[kind] = prices;
            }
        }

        private List<Dictionary<string, object>> _balanceData;
        private Dictionary<string, List<T>> _upgradeModels;
        private Dictionary<string, List<Dictionary<string, int>>> _upgradePrices;

        private static readonly JsonSerializerSettings _deserializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };
    }
}
