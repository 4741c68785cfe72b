/*
 * Keeps the player's defenders in sync between live defender models, their persistent records and
 * the backend. It also places defenders into and out of tower-zone cells. Initialize sets a timer
 * for the soonest moment a wounded defender finishes regenerating, and Tick asks the backend for
 * fresh persistents when that timer fires. Every backend reply that reaches its post-update step
 * re-runs Initialize from the current time and broadcasts DefendersPersistentsChangedEvent. This
 * manager also handles that event itself, copying model state back into the persistents. Two
 * flags, _requested and _buying, each block a repeat call while its own request is in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;


namespace Assets.Scripts.Managers
{
    public class DefendersManager : ITickable
    {
        public DateTime LastUpdated { get; private set; }

        private const string DEFENDERS_CATALOG = "Defender";

        private EventService _eventService;
        private GameModelService _gameModelService;
        private TimeService _timeService;
        private IBackendClient _backendClient;
        private BalanceService _balanceService;

        private SubscriptionHolder _subscriptions;

        private GameTimer _timer;

        private bool _requested;
        private bool _buying;

        /// <summary>
        /// Dependencies come through method injection, and the event subscriptions are made here,
        /// so they exist only after the container has called this method.
        /// </summary>
        [Inject]
        public void Inject(EventService eventService, GameModelService gameModelService, TimeService timeService, IBackendClient backendClient, BalanceService balanceService)
        {
            _eventService = eventService;
            _gameModelService = gameModelService;
            _timeService = timeService;
            _backendClient = backendClient;
            _balanceService = balanceService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChanged);
            _subscriptions.Subscribe<DefendersPersistentsChangedEvent>(handleDefendersPersistentsChanged);
        }

        /// <summary>
        /// Takes the smallest healing time among defenders below max health. For example, with
        /// wounded defenders needing 120 and 45, the timer is set to 45. Defenders at full health
        /// are skipped, so if none are wounded the int.MaxValue start value is never lowered and no
        /// timer is kept.
        /// </summary>
        public void Initialize(DateTime persistentsLastUpdated)
        {
            LastUpdated = persistentsLastUpdated;

            var healingParameters = _gameModelService.HealingParameters;
            int time = int.MaxValue;
            foreach (var persistent in _gameModelService.PlayerModel.Defenders)
            {
                int maxHp = _gameModelService.GetDefender(persistent.Id).Health.MaxValue;
                if (persistent.Health >= maxHp)
                    continue;

                var healingData = HealingUtil.CalcHealingData(LastUpdated, healingParameters.Regeneration, persistent.Health, maxHp);
                if (time > healingData.Time)
                    time = healingData.Time;
            }

            if(time < int.MaxValue)
                _timer = new GameTimer(_timeService, time, true);
            else
                _timer = null;
        }

        /// <summary>
        /// Polling stops while a persistents request is pending. Otherwise a timer that fires while
        /// a reply is awaited would send a second request.
        /// </summary>
        public void Tick()
        {
            if (_requested)
                return;

            if (_timer != null && _timer.Update())
            {
                requestDefendersPersistents();
                return;
            }
        }

        /// <summary>
        /// Removing first clears the first cell found holding this defender, so moving a defender
        /// leaves no copy in its old cell. The target cell is then overwritten whatever id it held.
        /// </summary>
        public void AssignDefender(DefenderModel defenderModel, TowerZoneModel floor, int cell)
        {
            RemoveDefender(defenderModel);

            floor.AssignedDefenders[cell] = defenderModel.Id;
            _eventService.SendMessage(new TowerZoneModelChangedEvent(floor, ETowerZoneModelChangeType.Assignment));
        }

        /// <summary>
        /// Only the first zone and the first cell containing the id are cleared. An empty cell is
        /// marked with the empty-Guid string, and no event is sent when the id is not found.
        /// </summary>
        public void RemoveDefender(DefenderModel defenderModel)
        {
            var floor = _gameModelService.PlayerModel.TowerZones
                .Where(f => f.AssignedDefenders.Contains(defenderModel.Id))
                .FirstOrDefault();
            if (floor == null)
                return;
            var cell = floor.AssignedDefenders.FindIndex((d) => d.Equals(defenderModel.Id));
            if (cell < 0)
                return;
            floor.AssignedDefenders[cell] = Guid.Empty.ToString();
            _eventService.SendMessage(new TowerZoneModelChangedEvent(floor, ETowerZoneModelChangeType.Assignment));
        }

        /// <summary>
        /// Returns how many wounded defenders were taken off their cells. The count starts at the
        /// number found below max health and drops by one for each defender healed instead.
        /// Example: with max 100, health 40 and WoundedAutoHeal 0.5, health becomes 40 + 30 = 70,
        /// giving woundedDiff = 30/100 = 0.3. With InstantHeal 0.4 the defender is healed in full
        /// and stays; with 0.2 it is removed.
        /// </summary>
        public int CleanWounded()
        {
            var healingParameters = _gameModelService.HealingParameters;
            int removedCount = 0;
            foreach (var floor in _gameModelService.PlayerModel.TowerZones)
            {
                // Ids that resolve to no defender model are dropped before the health check.
                var defenders = floor.AssignedDefenders.Select((c) => _gameModelService.GetDefender(c))
                    .Where((c) => c != null)
                    .Where((c) => c.Health.Value < c.Health.MaxValue)
                    .ToList();

                removedCount += defenders.Count;
                foreach (var defender in defenders)
                {
                    var persistent = _gameModelService.PlayerModel.Defenders.Where(d => d.Id == defender.Id).FirstOrDefault();
                    if (defender.Health.Value > 0)//we do not regenerate kia defenders
                    {
                        defender.Health.Value += Mathf.RoundToInt((defender.Health.MaxValue - defender.Health.Value) * healingParameters.WoundedAutoHeal);//heal instantly
                        persistent.Health = defender.Health.Value;
                    }
                    // For a defender at zero health the persistent value was not changed above, so
                    // the ratio uses its health as stored.
                    float woundedDiff = (float)(defender.Health.MaxValue - persistent.Health) / defender.Health.MaxValue;
                    if (woundedDiff < healingParameters.InstantHeal)//heal wounded instantly if the lost health share is below the instant heal threshold
                    {
                        persistent.Health = defender.Health.MaxValue;
                        removedCount--;
                    }
                    else
                    {
                        RemoveDefender(defender);
                    }
                }
            }
            return removedCount;
        }

        /// <summary>
        /// The assigned ids are materialized with ToList first, because RemoveDefender writes into
        /// the same AssignedDefenders list.
        /// </summary>
        public void CleanAll()
        {
            foreach (var floor in _gameModelService.PlayerModel.TowerZones)
            {
                var defenders = floor.AssignedDefenders.Select((c) => _gameModelService.GetDefender(c)).Where((c) => c != null).ToList();
                foreach (var defender in defenders)
                {
                    RemoveDefender(defender);
                }
            }
        }

        /// <summary>
        /// Calls made while a purchase is pending are ignored. The flag is reset before the error
        /// check, so a failed purchase allows a retry.
        /// </summary>
        public void BuyDefenderHeal(string kind, string id)
        {
            if (_buying)
                return;

            _buying = true;
            _backendClient.BuyDefenderHeal(kind, id, (string error, BuyDefenderHealResult result) =>
            {
                _buying = false;
                if (error != null)
                {
                    Debug.LogError(error);
                    return;
                }

                if (result != null)
                {
                    if (result.DefendersPersistents != null)
                        _gameModelService.PlayerModel.Defenders = result.DefendersPersistents;
                    if (result.NewPlayerScrolls.HasValue)
                    {
                        _gameModelService.PlayerModel.Properties.Scrolls = result.NewPlayerScrolls.Value;
                        // Only scrolls change here, so gold and food are passed as null to the
                        // resources event.
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(null, null, result.NewPlayerScrolls));
                    }
                }

                // This runs even when the result is null, which restarts the healing timer from
                // the current time.
                Initialize(DateTime.Now);
                _eventService.SendMessage(new DefendersPersistentsChangedEvent());

            });
        }

        /// <summary>
        /// Unlike BuyDefenderHeal, this has no in-flight guard. The reply overwrites gold, food and
        /// scrolls, then bumps the first persistent of this kind by one level and sets its health
        /// to the new level's max.
        /// </summary>
        public void UpgradeDefender(string kind)
        {
            _backendClient.Upgrade(kind, DEFENDERS_CATALOG, (error, result) =>
            {
                if (error != null)
                {
                    Debug.LogError(error);
                    return;
                }
                if (result != null)
                {
                    _gameModelService.PlayerModel.Properties.Gold = result.AU;
                    _gameModelService.PlayerModel.Properties.Food = result.FD;
                    _gameModelService.PlayerModel.Properties.Scrolls = result.SC;
                    _eventService.SendMessage(new UIMainResourcesChangeEvent(result.AU, result.FD, result.SC));

                    var defender = _gameModelService.PlayerModel.Defenders.Where(d => d.Kind == kind).FirstOrDefault();
                    defender.UpgradeLevel++;
                    var model = _balanceService.GetDefenderModel(kind, defender.UpgradeLevel);
                    defender.Health = model.Health.MaxValue;
                    // The max-upgrade flag is true only when the new level equals the balance
                    // maximum exactly.
                    var isMaxUpgrade = _balanceService.GetDefenderMaxUpgradeLevel(kind) == defender.UpgradeLevel;
                    _eventService.SendMessage(new DefenderUpgradedEvent(model, defender, isMaxUpgrade));
                }

            });

        }


        /// <summary>
        /// Copies the live model into its persistent record, matched by Id. A missing record is
        /// logged, not created.
        /// </summary>
        public void PersistDefender(DefenderModel model)
        {
            var persistent = _gameModelService.PlayerModel.Defenders.Where(d => d.Id == model.Id).FirstOrDefault();
            if (persistent != null)
                persistent.Update(model);
            else
                Debug.LogError("Persistent for defender " + model.Id + " not found");
        }

        /// <summary>
        /// Sends the local persistents to the backend, while requestDefendersPersistents passes
        /// null. Both replies go through the same callback below.
        /// </summary>
        public void SaveDefendersPersistents()
        {
            var persistents = _gameModelService.PlayerModel.Defenders;
            updateDefendersPersistents(persistents);
        }

        private void requestDefendersPersistents()
        {
            updateDefendersPersistents(null);
        }

        private void updateDefendersPersistents(List<DefenderPersistentModel> defenders)
        {
            // While this flag is set, Tick does nothing. It is cleared on every reply, including
            // errors.
            _requested = true;
            _backendClient.UpdateDefendersPersistents(defenders, (err, result) =>
            {
                _requested = false;
                if (err != null)
                {
                    Debug.LogError(err);
                    return;
                }

                if (result != null)
                    _gameModelService.PlayerModel.Defenders = result;

                Initialize(DateTime.Now);
                _eventService.SendMessage(new DefendersPersistentsChangedEvent());
            });
        }

        /// <summary>
        /// Dropping the timer at battle start stops backend refreshes during the fight. A new timer
        /// appears only when Initialize runs again.
        /// </summary>
        private bool handleBattleStateChanged(BattleStateChangeEvent e)
        {
            if (e.State == EBattleState.Started)
                _timer = null;
            return true;
        }

        /// <summary>
        /// Each persistent is updated from the model that GetDefender returns for its id. This runs
        /// after every successful persistents refresh or heal purchase broadcast by this class.
        /// </summary>
        private bool handleDefendersPersistentsChanged(DefendersPersistentsChangedEvent e)
        {
            foreach (var persistent in _gameModelService.PlayerModel.Defenders)
                persistent.Update(_gameModelService.GetDefender(persistent.Id));
            return true;
        }
    }
}
