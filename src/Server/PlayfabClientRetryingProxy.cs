/*
 * Wraps a backend client so that most calls show a loading splash and, on failure, hand the error
 * to the splash together with an action that repeats the same call with the same arguments. Each
 * wrapped method starts the splash, forwards to the inner client, and on a null error finishes the
 * splash and then invokes the caller's callback; some record a metrics event first. In the wrapped
 * methods the caller's callback only receives a null error, because failures go to the retry path.
 * Login, balance data, player model loading and the account ID are forwarded without splash or
 * retry.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.UI;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Server
{
    public class PlayfabClientRetryingProxy : IBackendClient
    {
        /// <summary>
        /// Started around every wrapped call; the StartLoading flag is true for saves, resets,
        /// battles, shop loads, shop purchases and persistent updates, and false for the rest.
        /// </summary>
        private LoadingSplashBehaviour _loadingSplash;
        /// <summary>
        /// Receives a named event after each successful tower upgrade, battle finish, purchase,
        /// spell charge, heal or item upgrade.
        /// </summary>
        private YandexMetricaAdapter _yandexMetricaAdapter;
        /// <summary>
        /// Inner client that does the real work, typed as the interface so each forward goes
        /// through IBackendClient.
        /// </summary>
        private IBackendClient _playfabClient;
        /// <summary>
        /// Builds the inner PlayFab client itself from the balance, tutorial and purchase services;
        /// only the splash and metrics adapter are kept here.
        /// </summary>
        public PlayfabClientRetryingProxy(BalanceService balanceService, LoadingSplashBehaviour loadingSplash, TutorialService tutorialService, PurchaseManager purchaseManager, YandexMetricaAdapter yandexMetricaAdapter)
        {
            _loadingSplash = loadingSplash;
            _yandexMetricaAdapter = yandexMetricaAdapter;
            _playfabClient = new PlayfabClient(balanceService, tutorialService, purchaseManager);
        }

        /// <summary>
        /// Forwarded as is, so a login error reaches the caller directly with no splash and no
        /// retry.
        /// </summary>
        void IBackendClient.Login(Action<string> callback)
        {
            _playfabClient.Login(callback);
        }

        /// <summary>
        /// Also a plain forward; balance loading errors are the caller's to handle.
        /// </summary>
        void IBackendClient.LoadBalanceData(Action<string, BalanceData> callback)
        {
            _playfabClient.LoadBalanceData(callback);
        }

        /// <summary>
        /// Pattern for the wrapped calls below: splash on, inner call, then finish and callback on
        /// success or hand off to retry on error.
        /// </summary>
        void IBackendClient.SaveAssignments(PlayerModel playerModel, Action<string> callback)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.SaveAssignments(playerModel, (string error) =>
            {
                if (error == null)
                {
                    _loadingSplash.FinishLoading();
                    // error is null on this branch, so the caller receives null here.
                    callback(error);
                }
                else
                {
                // The cast is needed because the interface methods are explicit implementations;
                // re-entering restarts the splash and sends the same playerModel object again, as
                // it stands at retry time.
                _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).SaveAssignments(playerModel, callback));
                }
            });

        }

        /// <summary>
        /// Not wrapped, so load errors go straight to the caller without a splash.
        /// </summary>
        void IBackendClient.LoadPlayerModel(Action<string, LoadPlayerModelResult> callback)
        {
            _playfabClient.LoadPlayerModel(callback);
        }

        /// <summary>
        /// Same splash-and-retry shape as SaveAssignments, with only the callback to carry into the
        /// retry.
        /// </summary>
        void IBackendClient.ResetReadonlyPlayerData(Action<string> callback)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.ResetReadonlyPlayerData((string error) =>
            {
                if (error == null)
                {
                    _loadingSplash.FinishLoading();
                    callback(error);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).ResetReadonlyPlayerData(callback));
                }
            });

        }

        void IBackendClient.UpgradeTower(Action<string, bool> callback)
        {
            // Passes false to StartLoading, unlike the save and reset calls.
            _loadingSplash.StartLoading(false);
            _playfabClient.UpgradeTower((string error, bool result) => {
                if (error == null)
                {
                    // The metrics event is sent before the splash finishes and before the caller
                    // learns of the result.
                    _yandexMetricaAdapter.AddEvent("Upgrade tower");
                    _loadingSplash.FinishLoading();
                    callback(error, result);
                    }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).UpgradeTower(callback));
                }
            });

        }

        /// <summary>
        /// The interface puts the callback first, while the inner call takes it first and won, id
        /// and power after it; the retry repeats all four values.
        /// </summary>
        void IBackendClient.FinishBattle(Action<string, List<Reward>> callback, bool won, int id, int power)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.FinishBattle((string error, List<Reward> reward) => {
                if (error == null)
                {
                    _yandexMetricaAdapter.AddEvent("Finish battle");
                    _loadingSplash.FinishLoading();
                    callback(error, reward);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).FinishBattle(callback, won, id, power));
                }
            }, won, id, power);

        }

        void IBackendClient.GetMissions(Action<string, MissionsData> callback)
        {
            // Passes false to StartLoading; the mission data reaches the caller only after a
            // successful attempt.
            _loadingSplash.StartLoading(false);
            _playfabClient.GetMissions((string error, MissionsData data) =>
            {
                if (error == null)
                {
                    _loadingSplash.FinishLoading();
                    callback(error, data);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).GetMissions(callback));
                }
            });

        }

        /// <summary>
        /// Shop and resource-shop loads differ only in their result type; both go back to the retry
        /// path for as long as the inner client returns an error.
        /// </summary>
        void IBackendClient.LoadShopContent(Action<string, ShopContent> callback)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.LoadShopContent((string error, ShopContent data) => {
                if (error == null)
                {
                    _loadingSplash.FinishLoading();
                    callback(error, data);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).LoadShopContent(callback));
                }
            });

        }

        void IBackendClient.LoadResourcesShopContent(Action<string, ResourcesShopContent> callback)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.LoadResourcesShopContent((string error, ResourcesShopContent data) => {
                if (error == null)
                {
                    _loadingSplash.FinishLoading();
                    callback(error, data);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).LoadResourcesShopContent(callback));
                }
            });

        }

        void IBackendClient.Purchase(SellingItemModel item, Action<string, SellingItemModel> callback)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.Purchase(item, (string error, SellingItemModel resultItem) =>
            {
                if (error == null)
                {
                    // The event records item.Kind, whereas ResourcesPurchase records item.Id under
                    // the same event name.
                    _yandexMetricaAdapter.AddEvent("Purchase", new Dictionary<string, object> { { "Item", item.Kind } });
                    _loadingSplash.FinishLoading();
                    callback(error, resultItem);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).Purchase(item, callback));
                }
            });

        }

        /// <summary>
        /// Sends the client's spell list and hands the caller the list the inner client returns,
        /// not clientPersistents.
        /// </summary>
        void IBackendClient.UpdateSpellsPersistents(List<SpellPersistentModel> clientPersistents, Action<string, List<SpellPersistentModel>> callback)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.UpdateSpellsPersistents(clientPersistents, (string error, List<SpellPersistentModel> persistents) =>
            {
                if (error == null)
                {
                    _loadingSplash.FinishLoading();
                    callback(error, persistents);
                }
                else
                {
                    // The retry resends the same clientPersistents list object.
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).UpdateSpellsPersistents(clientPersistents, callback));
                }
            });

        }

        /// <summary>
        /// The string-to-int dictionary from the inner client is passed to the caller unchanged.
        /// </summary>
        void IBackendClient.ResourcesPurchase(ResourcesShopItemModel item, Action<string, Dictionary<string, int>> callback)
        {
            _loadingSplash.StartLoading(false);
            _playfabClient.ResourcesPurchase(item, (string error, Dictionary<string, int> resultItem) =>
            {
                if (error == null)
                {
                    _yandexMetricaAdapter.AddEvent("Purchase", new Dictionary<string, object> { { "Item", item.Id } });
                    _loadingSplash.FinishLoading();
                    callback(error, resultItem);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).ResourcesPurchase(item, callback));
                }
            });

        }

        /// <summary>
        /// kind is both the inner call's argument and the Spell value of the metrics event.
        /// </summary>
        void IBackendClient.BuySpellCharge(string kind, Action<string, BuySpellChargeResult> callback)
        {
            _loadingSplash.StartLoading(false);
            _playfabClient.BuySpellCharge(kind, (string error, BuySpellChargeResult result) =>
            {
                if (error == null)
                {
                    _yandexMetricaAdapter.AddEvent("Buy spell charge", new Dictionary<string, object> { { "Spell", kind } });
                    _loadingSplash.FinishLoading();
                    callback(error, result);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).BuySpellCharge(kind, callback));
                }
            });

        }

        /// <summary>
        /// Mirrors UpdateSpellsPersistents for defenders: the caller receives the inner client's
        /// list.
        /// </summary>
        void IBackendClient.UpdateDefendersPersistents(List<DefenderPersistentModel> clientPersistents, Action<string, List<DefenderPersistentModel>> callback)
        {
            _loadingSplash.StartLoading(true);
            _playfabClient.UpdateDefendersPersistents(clientPersistents, (string error, List<DefenderPersistentModel> persistents) =>
            {
                if (error == null)
                {
                    _loadingSplash.FinishLoading();
                    callback(error, persistents);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).UpdateDefendersPersistents(clientPersistents, callback));
                }
            });

        }

        void IBackendClient.BuyDefenderHeal(string kind, string id, Action<string, BuyDefenderHealResult> callback)
        {
            _loadingSplash.StartLoading(false);
            _playfabClient.BuyDefenderHeal(kind, id, (string error, BuyDefenderHealResult result) =>
            {
                if (error == null)
                {
                    // Only kind is reported to metrics; id goes to the inner client and into the
                    // retry.
                    _yandexMetricaAdapter.AddEvent("Buy defender heal", new Dictionary<string, object> { { "Defender", kind } });
                    _loadingSplash.FinishLoading();
                    callback(error, result);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).BuyDefenderHeal(kind, id, callback));
                }
            });

        }

        void IBackendClient.Upgrade(string kind, string catalog, Action<string, UpgradeResult> callback)
        {
            _loadingSplash.StartLoading(false);
            // catalog is forwarded and retried but not included in the metrics event.
            _playfabClient.Upgrade(kind, catalog, (string error, UpgradeResult result) =>
            {
                if (error == null)
                {
                    _yandexMetricaAdapter.AddEvent("Upgrade item", new Dictionary<string, object> { { "Item", kind } });
                    _loadingSplash.FinishLoading();
                    callback(error, result);
                }
                else
                {
                    _loadingSplash.RetryLoading(error, () => ((IBackendClient)this).Upgrade(kind, catalog, callback));
                }
            });
        }

        /// <summary>
        /// Plain forward with no splash, returning whatever the inner client reports.
        /// </summary>
        public string GetAccountID()
        {
            return _playfabClient.GetAccountID();
        }
    }
}
