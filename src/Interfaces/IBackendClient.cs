/*
 * Contract for every server call the client makes: login, balance and player data, missions, shop
 * content and purchases, tower and item upgrades, battle results, and syncing spell and defender
 * state. Each operation except GetAccountID answers through a callback whose first argument is a
 * string, followed in most of them by a typed result.
 */
using Assets.Scripts.Models;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Interfaces
{
    public interface IBackendClient
    {
        void Login(Action<string> callback);
        void LoadBalanceData(Action<string, Services.BalanceData> callback);
        void SaveAssignments(Models.PlayerModel model, Action<string> callback);
        void LoadPlayerModel(Action<string, LoadPlayerModelResult> callback);
        void ResetReadonlyPlayerData(Action<string> callback);
        void GetMissions(Action<string, MissionsData> callback);
        void LoadShopContent(Action<string, ShopContent> callback);
        void LoadResourcesShopContent(Action<string, ResourcesShopContent> callback);
        void Purchase(SellingItemModel item, Action<string, SellingItemModel> callback);
        void ResourcesPurchase(ResourcesShopItemModel item, Action<string, Dictionary<string, int>> callback);
        void UpgradeTower(Action<string, bool> callback);
        /// <summary>
        /// Unlike the other calls, the callback comes first here, ahead of won, missionId and
        /// power.
        /// </summary>
        void FinishBattle(Action<string, List<Reward>> callback, bool won, int missionId, int power);
        /// <summary>
        /// Sends the client's list and gets a list of the same model back;
        /// UpdateDefendersPersistents follows the same shape.
        /// </summary>
        void UpdateSpellsPersistents(List<SpellPersistentModel> clientPersistents, Action<string, List<SpellPersistentModel>> callback);
        void BuySpellCharge(string kind, Action<string, BuySpellChargeResult> callback);
        void UpdateDefendersPersistents(List<DefenderPersistentModel> clientPersistents, Action<string, List<DefenderPersistentModel>> callback);
        void BuyDefenderHeal(string kind, string id, Action<string, BuyDefenderHealResult> callback);
        void Upgrade(string kind, string catalog, Action<string, UpgradeResult> callback);
        string GetAccountID();
    }
}
