/*
 * Stands in for the backend by answering IBackendClient calls locally. Data requests read JSON
 * text assets from Unity's Resources folders and deserialize them with Newtonsoft.Json, while
 * action requests answer with fixed or echoed values. Each method that answers invokes its
 * callback synchronously, before returning, and passes null as the string argument. Balance data
 * is assembled here as raw dictionary rows, which BalanceService later hands to BalanceParser.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Server
{
    public class TestPlayfabClient : IBackendClient
    {
        /// <summary>
        /// Reports the tower upgrade as successful by passing true, and changes no state.
        /// </summary>
        void IBackendClient.UpgradeTower(Action<string, bool> callback)
        {
            callback(null, true);
        }

        /// <summary>
        /// Ignores won, missionId and power and returns the same two rewards every time: 10 Food
        /// and 20 Money.
        /// </summary>
        void IBackendClient.FinishBattle(Action<string, List<Reward>> callback, bool won, int missionId, int power)
        {
            var rewards = new List<Reward>();
            rewards.Add(new Reward { Count = 10, Type = "Food" });
            rewards.Add(new Reward { Count = 20, Type = "Money" });
            callback(null, rewards);
        }

        void IBackendClient.GetMissions(Action<string, MissionsData> callback)
        {
            var modelJson = Resources.Load<TextAsset>("TestGameModel/Missions").text;
            var model = JsonConvert.DeserializeObject<MissionsData>(modelJson);
            callback(null, model);
        }

        /// <summary>
        /// Builds BalanceData from nine text assets. Defender, weapon and spell rows stay untyped
        /// dictionaries, and each category's base list is concatenated with its upgrade list,
        /// because BalanceParser groups rows by Kind and orders them by UpgradeLevel itself.
        /// Enemies, tower levels and coefficients deserialize straight to typed lists.
        /// ProjectVersion is left at its default of zero.
        /// </summary>
        void IBackendClient.LoadBalanceData(Action<string, BalanceData> callback)
        {
            #region temp
            var enemyJson = Resources.Load<TextAsset>("Balance/Enemy").text;

            var defendersJson = Resources.Load<TextAsset>("Balance/Defender").text;
            var defendersUpgradeJson = Resources.Load<TextAsset>("Balance/DefenderUpgrades").text;
            var weaponJson = Resources.Load<TextAsset>("Balance/Weapon").text;
            var weaponUpgradeJson = Resources.Load<TextAsset>("Balance/WeaponUpgrades").text;
            var spellsJson = Resources.Load<TextAsset>("Balance/Spell").text;   
            var spellsUpgradeJson = Resources.Load<TextAsset>("Balance/SpellUpgrades").text;   
            var towerJson = Resources.Load<TextAsset>("Balance/TowerUpgrade").text;
            var coefficientsJson = Resources.Load<TextAsset>("Balance/Coefficients").text;

            // Only the defender rows are read with TypeNameHandling.Auto, so $type entries
            // embedded in the defender JSON can choose concrete types for nested values; the
            // weapon and spell rows below use default settings.
            var defenderModelCollection = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(defendersJson, _defenderSettings);
            defenderModelCollection.AddRange(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(defendersUpgradeJson, _defenderSettings));

            var weaponModelCollection = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(weaponJson);
            weaponModelCollection.AddRange(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(weaponUpgradeJson));
            
            var spellModelCollection = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(spellsJson);
            spellModelCollection.AddRange(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(spellsUpgradeJson));
            
            var enemyCollection = JsonConvert.DeserializeObject<List<EnemyModel>>(enemyJson);

            var towerLevelModelCollection = JsonConvert.DeserializeObject<List<TowerLevelModel>>(towerJson);
            var coefficientCollection = JsonConvert.DeserializeObject<List<BalanceCoefficient>>(coefficientsJson);

            callback(null, new BalanceData
            {
                EnemyModelCollection = enemyCollection,
                DefenderModelCollection = defenderModelCollection,
                WeaponModelCollection = weaponModelCollection,
                TowerLevelModel = towerLevelModelCollection,
                BalanceCoefficients = coefficientCollection,
                SpellModelCollection = spellModelCollection,
            });        
            #endregion
        }

        void IBackendClient.LoadPlayerModel(Action<string, LoadPlayerModelResult> callback)
        {
            var modelJson = Resources.Load<TextAsset>("TestGameModel/PlayerModel").text;
            var model = JsonConvert.DeserializeObject<PlayerModel>(modelJson);            

            var healingJson = Resources.Load<TextAsset>("TestGameModel/HealingParameters").text;
            var healingParameters = JsonConvert.DeserializeObject<HealingParameters>(healingJson);

            // Both persistent timestamps are set to the local DateTime.Now at the moment of
            // loading rather than read from the asset.
            callback(null, new LoadPlayerModelResult
            {
                PlayerModel = model,
                DefendersPersistentLastUpdated = DateTime.Now,
                SpellsPersistentLastUpdated = DateTime.Now,
                HealingParameters = healingParameters
            });
        }

        void IBackendClient.Login(Action<string> callback)
        {
            callback(null);
        }

        void IBackendClient.ResetReadonlyPlayerData(Action<string> callback)
        {
            callback(null);
        }

        void IBackendClient.SaveAssignments(PlayerModel model, Action<string> callback)
        {
            
        }

        public string GetAccountID()
        {
            return string.Empty;
        }

        void IBackendClient.LoadShopContent(Action<string, ShopContent> callback)
        {
            var jsonString = Resources.Load<TextAsset>("TestGameModel/Shop").text;
            var model = JsonConvert.DeserializeObject<ShopContent>(jsonString);
            callback(null, model);
        }

        void IBackendClient.LoadResourcesShopContent(Action<string, ResourcesShopContent> callback)
        {
            var jsonString = Resources.Load<TextAsset>("TestGameModel/ResourcesShop").text;
            var model = JsonConvert.DeserializeObject<ResourcesShopContent>(jsonString);
            callback(null, model);
        }

        /// <summary>
        /// Mutates the caller's item by giving it a fresh GUID string as its Id, then returns that
        /// same instance rather than a copy.
        /// </summary>
        void IBackendClient.Purchase(SellingItemModel item, Action<string, SellingItemModel> callback)
        {
            item.Id = Guid.NewGuid().ToString();
            callback(null, item);
        }

        /// <summary>
        /// Answers with a null result; BuySpellCharge, BuyDefenderHeal and Upgrade below likewise
        /// pass null as their result.
        /// </summary>
        void IBackendClient.ResourcesPurchase(ResourcesShopItemModel item, Action<string, Dictionary<string, int>> callback)
        {
            callback(null, null);
        }

        /// <summary>
        /// Echoes the client's list reference back unchanged, as UpdateDefendersPersistents does,
        /// so the client's values come back as the result.
        /// </summary>
        void IBackendClient.UpdateSpellsPersistents(List<SpellPersistentModel> clientPersistents, Action<string, List<SpellPersistentModel>> callback)
        {
            callback(null, clientPersistents);
        }

        void IBackendClient.BuySpellCharge(string kind, Action<string, BuySpellChargeResult> callback)
        {
            callback(null, null);
        }

        void IBackendClient.UpdateDefendersPersistents(List<DefenderPersistentModel> clientPersistents, Action<string, List<DefenderPersistentModel>> callback)
        {
            callback(null, clientPersistents);
        }

        void IBackendClient.BuyDefenderHeal(string kind, string id, Action<string, BuyDefenderHealResult> callback)
        {
            callback(null, null);
        }

        void IBackendClient.Upgrade(string kind, string catalog, Action<string, UpgradeResult> callback)
        {
            callback(null, null);
        }

        /// <summary>
        /// Static settings shared by both defender reads; TypeNameHandling.Auto makes the
        /// deserializer honor $type entries found in the JSON when resolving nested values.
        /// </summary>
        private static readonly JsonSerializerSettings _defenderSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };
    }
}
