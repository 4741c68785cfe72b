/*
 * Wraps the backend client for the item shop and the resources shop. Each call logs a backend
 * error and passes it, with a prefix, to the caller's callback. On success, purchases update the
 * shared player model before invoking the callback with null. Inject must run before any call.
 */
using System;
using Zenject;
using UnityEngine;
using Assets.Scripts.Services;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Models;

namespace Assets.Scripts.Server
{
    public class ShopManager
    {
        private IBackendClient _backendClient;
        private GameModelService _gameModelService;
        private EventService _eventService;
        private BalanceService _balanceService;

        [Inject]
        public void Inject(IBackendClient backendClient, GameModelService gameModelService,
            EventService eventService, BalanceService balanceService)
        {
            _backendClient = backendClient;
            _gameModelService = gameModelService;
            _eventService = eventService;
            _balanceService = balanceService;
        }

        /// <summary>
        /// The callback gets either a prefixed error with null content, or a null error with the
        /// shop content.
        /// </summary>
        public void Load(Action<string, ShopContent> callback)
        {
            _backendClient.LoadShopContent((error, shop) =>
            {
                if (error != null)
                {
                    Debug.LogError("Shop load error: " + error);
                    callback("Shop load error: " + error, null);
                    return;
                }
                callback(null, shop);
            });
        }

        public void ResourcesLoad(Action<string, ResourcesShopContent> callback)
        {
            _backendClient.LoadResourcesShopContent((error, shop) =>
            {
                if (error != null)
                {
                    Debug.LogError("Shop load error: " + error);
                    callback("Shop load error: " + error, null);
                    return;
                }
                callback(null, shop);
            });
        }

        /// <summary>
        /// The returned item's catalog decides which player list grows. Any other catalog adds
        /// nothing but still reports success. No event is sent for these additions.
        /// </summary>
        public void Purchase(SellingItemModel needItem, Action<string> callback)
        {
            _backendClient.Purchase(needItem, (error, item) =>
            {
                if (error != null)
                {
                    Debug.LogError("Shop purchase error: " + error);
                    callback("Shop purchase error: " + error);
                    return;
                }
                switch (item.Catalog)
                {
                    case "Defenders":
                        // Defenders start at health 99999 and level 1.
                        DefenderPersistentModel defender = new DefenderPersistentModel()
                        {
                            Id = item.Id,
                            Kind = item.Kind,
                            Health = 99999,
                            UpgradeLevel = 1
                        };
                        _gameModelService.PlayerModel.Defenders.Add(defender);
                        break;
                    case "Weapons":
                        WeaponPersistentModel weapon = new WeaponPersistentModel()
                        {
                            Kind = item.Kind,
                            UpgradeLevel = 1
                        };
                        _gameModelService.PlayerModel.Weapons.Add(weapon);
                        break;
                    case "Spells":
                        // A new spell starts full, with the level-1 max count as its charges.
                        int count = _balanceService.GetSpellModel(item.Kind, 1).MaxCount;
                        SpellPersistentModel spell = new SpellPersistentModel()
                        {
                            Kind = item.Kind,
                            Count = count,
                            UpgradeLevel = 1
                        };
                        _gameModelService.PlayerModel.Spells.Add(spell);
                        break;
                }
                callback(null);
            });
        }

        /// <summary>
        /// Reports success even when the backend returns no resources; in that case the local
        /// values stay unchanged.
        /// </summary>
        public void ResourcesPurchase(ResourcesShopItemModel needItem, Action<string> callback)
        {
            _backendClient.ResourcesPurchase(needItem, (error, newResources) =>
            {
                if (error != null)
                {
                    Debug.LogError("Resources shop purchase error: " + error);
                    callback("Resources shop purchase error: " + error);
                    return;
                }

                if (newResources != null)
                {
                    var player = _gameModelService.PlayerModel.Properties;
                    // The backend keys map as AU to gold, FD to food and SC to scrolls, the same
                    // mapping the spell upgrade reply uses; a missing key would throw from the
                    // indexer.
                    player.Gold = newResources["AU"];
                    player.Food = newResources["FD"];
                    player.Scrolls = newResources["SC"];

                    _eventService.SendMessage(new UIMainResourcesChangeEvent(player.Gold, player.Food, player.Scrolls));
                }
       
                callback(null);
            });
        }
    }
}
