/*
 * Upgrades one owned weapon through the backend and, once the server replies with a result, brings
 * local player state in line with it. The three resources are overwritten with the server's
 * totals, the weapon's stored upgrade level is raised by one, and events tell the UI, upgrade
 * listeners and the tutorial what changed. All of this runs inside the backend callback, so
 * nothing local changes until the reply arrives.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using System.Linq;
using Zenject;
using UnityEngine;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.Managers {
    public class WeaponsManager {
        /// <summary>
        /// Catalog name sent with every upgrade request made by this class.
        /// </summary>
        private const string WEAPONS_CATALOG = "Weapon";

        private EventService _eventService;
        private GameModelService _gameModelService;
        private IBackendClient _backendClient;
        private BalanceService _balanceService;

        [Inject]
        public void Inject(EventService eventService, GameModelService gameModelService,
            IBackendClient backendClient, BalanceService balanceService) {
            _eventService = eventService;
            _gameModelService = gameModelService;
            _backendClient = backendClient;
            _balanceService = balanceService;
        }

        public void UpgradeWeapon(string kind) {
            _backendClient.Upgrade(kind, WEAPONS_CATALOG, (error, result) => {
                if (error != null) {
                    Debug.LogError(error);
                    return;
                }

                // With no error and a null result, nothing is updated and no event is sent.
                if (result != null) {
                    // Totals come from the server rather than being computed here, so the client
                    // matches whatever the backend charged.
                    _gameModelService.PlayerModel.Properties.Gold = result.AU;
                    _gameModelService.PlayerModel.Properties.Food = result.FD;
                    _gameModelService.PlayerModel.Properties.Scrolls = result.SC;

                    _eventService.SendMessage(new UIMainResourcesChangeEvent(result.AU, result.FD, result.SC));

                    var weapon = _gameModelService.PlayerModel.Weapons.Where(d => d.Kind == kind).FirstOrDefault();
                    weapon.UpgradeLevel++;

                    var weaponModel = _balanceService.GetWeaponModel(kind, weapon.UpgradeLevel);
                    // True only when the new level equals the balance maximum exactly; e.g. with a
                    // maximum of 5, a level raised from 4 to 5 gives true.
                    bool isMaxUpgradeLevel = _balanceService.GetWeaponMaxUpgradeLevel(kind) == weapon.UpgradeLevel;
                    _eventService.SendMessage(new WeaponUpgradedEvent(weaponModel, weapon, isMaxUpgradeLevel));
                    _eventService.SendMessage(new TutorialTriggerEvent(Models.Enums.ETutorialTrigger.UpgratedWeapon));
                }
            });
        }
    }
}
