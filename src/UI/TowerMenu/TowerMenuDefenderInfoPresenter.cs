/*
 * Drives an ITowerMenuDefenderInfoView for one defender, together with small data types for its
 * parameters, result and static text. The constructor subscribes to persistent-change and upgrade
 * events, fills the view, and runs HandleUpdate once. HandleUpdate is meant to be called
 * repeatedly. It projects regenerated health from DefendersManager.LastUpdated and the stored
 * health, then shows the time left and the scroll cost of healing. It also records whether the
 * player can pay, which gates HandleHealButtonPress. HandleDestroy must be called to release the
 * subscriptions.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UI.TowerMenu
{
    /// <summary>
    /// Immutable pair of a defender's balance model and its persistent record.
    /// </summary>
    public class TowerMenuDefenderInfoParams
    {
        public readonly DefenderModel DefenderModel;
        public readonly DefenderPersistentModel DefenderPersistent;

        public TowerMenuDefenderInfoParams(DefenderModel defenderModel, DefenderPersistentModel defenderPersistent)
        {
            DefenderModel = defenderModel;
            DefenderPersistent = defenderPersistent;
        }
    }


    public class TowerMenuDefenderInfoResult
    {
        public readonly bool AcceptDefender;
        public readonly bool RemoveDefender;

        public TowerMenuDefenderInfoResult(bool acceptDefender, bool removeDefender)
        {
            AcceptDefender = acceptDefender;
            RemoveDefender = removeDefender;
        }
    }


    /// <summary>
    /// Plain data for UpdateStaticContent, filled by getStaticContent from localization and the
    /// persistent statistics.
    /// </summary>
    public class TowerMenuDefenderInfoViewStaticContent
    {
        public string Name;
        public int Level;
        public int KillCount;
        public int BattleCount;
        public string Description;
    }


    public class TowerMenuDefenderInfoPresenter
    {
        #region Constructor
        public TowerMenuDefenderInfoPresenter(
            ITowerMenuDefenderInfoView view,
            DefenderModel model,
            DefenderPersistentModel persistent,
            LocalizationService localizationService,
            EventService eventService,
            GameModelService gameModelService,
            DefendersManager defendersManager,
            BalanceService balanceService)
        {
            _view = view;
            _model = model;
            _persistent = persistent;
            _localizationService = localizationService;
            _eventService = eventService;
            _gameModelService = gameModelService;
            _defendersManager = defendersManager;
            _balanceService = balanceService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<DefendersPersistentsChangedEvent>(handleDefendersPersistentsChanged);
            _subscriptions.Subscribe<DefenderUpgradedEvent>(handleDefenderUpgraded);

            _view.UpdateStaticContent(getStaticContent(_localizationService, _persistent));
            _view.UpdateSkills(_model.Skills);
            _view.UpdateAvatar(_model.Kind);
            // Heal buttons are enabled only when the stored health is below the model's maximum.
            _view.EnableHealButtons(_persistent.Health < model.Health.MaxValue);
			// The upgrade button is enabled only below the balance maximum upgrade level.
			_view.EnableUpgradeButton(_persistent.UpgradeLevel < _balanceService.GetDefenderMaxUpgradeLevel(_model.Kind));
            HandleUpdate();
        }
        #endregion

        #region Fields
        private readonly ITowerMenuDefenderInfoView _view;
        private DefenderModel _model;
        private DefenderPersistentModel _persistent;

        private readonly LocalizationService _localizationService;
        private readonly EventService _eventService;
        private readonly GameModelService _gameModelService;
        private readonly DefendersManager _defendersManager;
        private readonly BalanceService _balanceService;
        private SubscriptionHolder _subscriptions;
        #endregion

        #region Methods
        public void HandleHealButtonPress()
        {
            // _enough starts true and is updated by HandleUpdate. While _persistent is null,
            // HandleUpdate returns early and _enough keeps its last value.
            if(!_enough)
                return;

            _defendersManager.BuyDefenderHeal(_model.Kind, _model.Id);
        }

        /// <summary>
        /// _healthful is set once projected health reaches the maximum, and only
        /// handleDefendersPersistentsChanged clears it.
        /// </summary>
        private bool _healthful;
        private bool _enough = true;
        /// <summary>
        /// Meant to be called repeatedly; once health reaches maximum it stops recalculating until
        /// new persistent data arrives, and it does nothing while the defender has none.
        /// </summary>
        public void HandleUpdate()
        {
            if (_healthful || _persistent == null)
            {
                return;
            }

            var healingParameters = _gameModelService.HealingParameters;

            // Regeneration is applied from DefendersManager.LastUpdated to the stored health,
            // capped at the model's maximum. The Health and Time of the result drive everything
            // below.
            var healingData = HealingUtil.CalcHealingData(
                _defendersManager.LastUpdated,
                healingParameters.Regeneration,
                _persistent.Health,
                _model.Health.MaxValue
            );

            _view.UpdateHealthBar(Mathf.RoundToInt(healingData.Health), _model.Health.MaxValue);
            _view.UpdateHealingCaption(healingData.Time, healingData.Health < _model.Health.MaxValue);

            // For example, Time 1800 and ScrollHeal 10 give round(1800 / 600) = 3 scrolls.
            // RoundToInt sends an exact .5 to the even neighbour, so 2.5 gives 2.
            int healScrolls = Mathf.RoundToInt(healingData.Time / (60f * healingParameters.ScrollHeal));
            // A heal press is ignored while the cost exceeds the scrolls the player holds.
            _enough = healScrolls <= _gameModelService.PlayerModel.Properties.Scrolls;
            _view.UpdateHealScrolls(healScrolls, _enough);

            _healthful = healingData.Health >= _model.Health.MaxValue;
            if (_healthful)
            {
                _view.EnableHealButtons(false);
            }
        }


        public void HandleDestroy()
        {
            _subscriptions.Dispose();
        }
        #endregion

        private TowerMenuDefenderInfoViewStaticContent getStaticContent(LocalizationService localizationService, DefenderPersistentModel persistent)
        {
            return new TowerMenuDefenderInfoViewStaticContent()
            {
                Name = localizationService.LocalizeName(_model.Kind),
                Description = localizationService.LocalizeDescription(_model.Kind),
                KillCount = persistent.Statistics.KillCount,
                BattleCount = persistent.Statistics.BattleCount,
                Level = persistent.UpgradeLevel
            };
        }

        #region event handlers
        bool handleDefendersPersistentsChanged(DefendersPersistentsChangedEvent e)
        {
            // The persistent record is looked up again by id; if the defender is gone it stays
            // null and health is left as is. New health may be below the maximum again, so
            // healing is recomputed.
            _persistent = _gameModelService.PlayerModel.Defenders.Where(d => d.Id == _model.Id).FirstOrDefault();
            if (_persistent != null)
            {
                // The model's current health is overwritten with the stored value, so the next
                // HandleUpdate starts from it.
                _model.Health.Value = _persistent.Health;
                _healthful = false;
                _view.EnableHealButtons(_persistent.Health < _model.Health.MaxValue);
            }

            return true;
        }

        bool handleDefenderUpgraded(DefenderUpgradedEvent e)
        {
            if (_model.Kind == e.NewModel.Kind)
            {
                _model = e.NewModel;
                _persistent = e.NewPersistent;
                _view.UpdateStaticContent(getStaticContent(_localizationService, _persistent));
                _view.UpdateSkills(_model.Skills);
                // After an upgrade, healing is switched off in the view and the bar shows the new
                // persistent health. The upgrade button follows the event's HasMaxLevel.
                _view.EnableHealButtons(false);
                _view.UpdateHealthBar(_persistent.Health, _model.Health.MaxValue);
                _view.UpdateHealingCaption(0, false);
				_view.EnableUpgradeButton(!e.HasMaxLevel);
            }
            return true;
        }


        #endregion
    }
}
