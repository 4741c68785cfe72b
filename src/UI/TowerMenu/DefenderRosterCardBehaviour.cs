/*
 * Draws one cell of the defenders roster: an empty cell when the model is null, otherwise the
 * defender's avatar, skills, health and state background. SetModel builds the card once, and after
 * that Update recomputes time-based healing every frame until the defender reaches full health.
 * Event subscriptions refresh the card when persistent data changes or a defender of the same kind
 * is upgraded. SetMode decides whether the upgrade icon may appear.
 */
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefenderRosterCardBehaviour : TaggedTouchHandlerBehaviour
    {
        public Slider HealthBar;
        public Image Avatar;
        public Image SkillPanel;

        public Image EmptyBg;
        public Image ReadyBg;
        public Image AssignedBg;
        
        public Image HealDark;
        public Text HealTime;
        
        public Image UpgradeIcon;

        private RosterMode _mode;
        private DefenderModel _model;
        private DefenderPersistentModel _persistent;
        /// <summary>
        /// Set once the computed health reaches max; from then on Update stops recomputing healing
        /// until new persistent data arrives.
        /// </summary>
        private bool _healthful;

        private LocalizationService _localizationService;
        private UiService _uiService;
        private GameModelService _gameModelService;
        private DefendersManager _defendersManager;
        private BalanceService _balanceService;
        private SubscriptionHolder _subscriptions;

        [Inject]
        public void Inject(UiService uiService, EventService eventService, GameModelService gameModelService, DefendersManager defendersManager, BalanceService balanceService)
        {
            _uiService = uiService;
            _gameModelService = gameModelService;
            _defendersManager = defendersManager;
            _balanceService = balanceService;

            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<DefendersPersistentsChangedEvent>(handleDefendersPersistentsChanged);
            _subscriptions.Subscribe<DefenderUpgradedEvent>(handleDefenderUpgraded);
        }

        public void SetModel(DefenderModel model)
        {
            _model = model;
            if (_model != null)
            {
                // If no persistent entry has this Id, _persistent stays null and Update does
                // nothing.
                _persistent = _gameModelService.PlayerModel.Defenders.Where(d => d.Id == _model.Id).FirstOrDefault();
            }
            
            // Order matters: construct sets up the visuals, refresh picks the state background,
            // Update fills in the healing progress, and the rename reads the resulting health.
            construct();
            refresh();
            Update();
            renameCardForTutorial();
        }

        public void SetMode(RosterMode mode)
        {
            _mode = mode;
            refreshUpgradeIcon();
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        public void Update()
        {
            // Empty cards, cards without persistent data and cards already at full health skip the
            // healing computation.
            if (_model == null) return;
            if (_persistent == null) return;
            if (_healthful) return;
            
            var gameModelConfig = _gameModelService.HealingParameters;
            // Health is worked out from the stored health, the regeneration setting and the
            // manager's LastUpdated time; the float result is rounded only for display.
            var healingData = HealingUtil.CalcHealingData(_defendersManager.LastUpdated, gameModelConfig.Regeneration, _persistent.Health, _model.Health.MaxValue);
            refreshHealthBar(Mathf.RoundToInt(healingData.Health), _model.Health.MaxValue);
            refreshHealingCaption(healingData.Time);
                
            _healthful = (healingData.Health >= _model.Health.MaxValue);
            // A one-time switch: refresh swaps the damaged look for the ready or assigned look.
            if (_healthful)
            {
                refresh();
            }
        }

        private void construct()
        {
            EmptyBg.enabled = false;
            ReadyBg.enabled = false;
            AssignedBg.enabled = false;
            
            
            if (_model == null)
            {
                EmptyBg.enabled = true;
                Avatar.enabled = false;
                return;
            }

            refreshSkills();

            // The real avatar prefab is created at the placeholder's position and the placeholder
            // is destroyed, so later calls that touch Avatar would find a destroyed object; a card
            // is built only once with a model.
            var prefabPath = "TowerMenu\\Defenders\\" + _model.Kind;
            var builder = FactoryDescriptionBuilder.Object(EFactoryType.UI)
                    .Parent(gameObject)
                    .Prefab(prefabPath)
                    .AtPosition(Avatar.transform.localPosition);
            var defender = _uiService.Factory.Create(builder.Build());
            Destroy(Avatar.gameObject);
            if (defender != null)
            {
                // Puts the new avatar at child index 2, fixing its drawing order among the card's
                // other children.
                defender.gameObject.transform.SetSiblingIndex(2);
            }
        }

        private void refreshSkills()
        {
            foreach (Transform child in SkillPanel.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (var skillModel in _model.Skills)
            {
                var builder = FactoryDescriptionBuilder.Object(EFactoryType.UI).Model(skillModel).Parent(SkillPanel.gameObject).Prefab("TowerMenu\\SkillMiniature");
                _uiService.Factory.Create(builder.Build());
            }
        }
        
        private void refreshHealthBar(int value, int maxValue)
        {
            HealthBar.maxValue = maxValue;
            HealthBar.value = value;
        }
        
        private void refreshHealingCaption(int time)
        {
            HealTime.text = TimeUtil.CooldownToString(time);
        }

        /// <summary>
        /// Clears every overlay except EmptyBg, which keeps whatever construct or an earlier call
        /// set.
        /// </summary>
        private void refresh()
        {
            HealDark.enabled = false;
            HealTime.enabled = false;
            ReadyBg.enabled = false;
            AssignedBg.enabled = false;

            if (_model == null)
            {
                HealthBar.gameObject.SetActive(false);
                return;
            }
           
            if (_healthful)
            {
                refreshHealthBar(_model.Health.MaxValue, _model.Health.MaxValue);

                // A defender counts as assigned when any tower zone lists its Id.
                bool isAssigned = _gameModelService.PlayerModel.TowerZones.Where(tz => tz.AssignedDefenders.Contains(_model.Id)).Any();
                if (isAssigned)
                {
                    AssignedBg.enabled = true;
                }
                else
                {
                    ReadyBg.enabled = true;
                    gameObject.name = "DefenderRosterCardReady";
                }
                
            }
            else
            {
                EmptyBg.enabled = true;
                HealDark.enabled = true;
                HealTime.enabled = true;
            }
            
            refreshUpgradeIcon();
        }

        private void refreshUpgradeIcon()
        {
            // The icon shows only in BlueRoster mode, for a card with a model, when
            // DefenderUpgradeBehaviour.UpgradePossible agrees.
            UpgradeIcon.enabled = _model != null && _mode == RosterMode.BlueRoster
                && DefenderUpgradeBehaviour.UpgradePossible(_balanceService, _gameModelService, _model, _persistent);
        }

        private bool handleDefendersPersistentsChanged(DefendersPersistentsChangedEvent e)
        {
            if (_model != null)
            {
                _persistent = _gameModelService.PlayerModel.Defenders.Where(d => d.Id == _model.Id).FirstOrDefault();

                if (_persistent != null)
                {
                    // Copies the stored health into the model so that later reads of
                    // _model.Health.Value match.
                    _model.Health.Value = _persistent.Health;
                    HealthBar.value = _persistent.Health;
                    // The new health may be below the maximum again, so healing is recomputed.
                    _healthful = false;
                    refresh();
                    Update();
                }
            }

            return true;
        }

        private bool handleDefenderUpgraded(DefenderUpgradedEvent e)
        {
            // Matched by Kind, not Id, so any card whose defender has the upgraded kind takes the
            // new model and persistent data.
            if (_model != null && _model.Kind == e.NewModel.Kind)
            {
                _model = e.NewModel;
                _persistent = e.NewPersistent;
                refreshHealthBar(_model.Health.Value, _model.Health.MaxValue);
                refreshSkills();
                refreshUpgradeIcon();
            }

            return true;
        }
        
        private void renameCardForTutorial()
        {
            if (_model == null) return;

            bool isAssigned = _gameModelService.PlayerModel.TowerZones.Where(tz => tz.AssignedDefenders.Contains(_model.Id)).Any();
            // A damaged card gets the damaged name; a full, unassigned card gets the ready name; a
            // full, assigned card keeps its current name.
            if (_persistent.Health < _model.Health.MaxValue)
            {
                gameObject.name = "DefenderRosterCardDamaged";
            }
            else if (!isAssigned)
            {
                gameObject.name = "DefenderRosterCardReady";
            }

        }
    }
}
