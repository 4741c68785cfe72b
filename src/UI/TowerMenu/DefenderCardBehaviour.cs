/*
 * Renders one defender card, with its health bar, skill miniatures and avatar prefab, and forwards
 * card actions to DefendersManager. SetModel stores the model and builds the visuals. Start
 * subscribes to DefenderUpgradedEvent, so an upgrade of the same kind updates health and skills in
 * place. Remove unassigns the defender. Move assigns it to the zone and slot index read from a
 * DragSlotBehaviour. SetModel must run before Remove or Move, because both read _model.
 */
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Linq;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefenderCardBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Key that the slot tags wrap their slot index with; Move unwraps it.
        /// </summary>
        private const string DEFENDER_KEY = "defender_key";

        public Slider HealthBar;
        public Image Avatar;
        public Image SkillPanel;

        private DefenderModel _model;
        private LocalizationService _localizationService;
        private UiService _uiService;
        private GameModelService _gameModelService;
        private DefendersManager _defendersManager;
        private EventService _eventService;
        private SubscriptionHolder _subscriptions;

        #region Inject
        [Inject]
        public void Inject(UiService uiService, EventService eventService, GameModelService gameModelService, DefendersManager defendersManager)
        {
            _uiService = uiService;
            _gameModelService = gameModelService;
            _defendersManager = defendersManager;
            _eventService = eventService;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Subscription is made in Start, so OnDestroy before Start has no holder to dispose.
        /// </summary>
        public void Start()
        {
            //Subscribe
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<DefenderUpgradedEvent>(handleDefenderUpgraded);

        }

        public void SetModel(DefenderModel model)
        {
            _model = model;
            // Only a warning is logged; the card is still built.
            if (_model.Health.Value < _model.Health.MaxValue)
            {
                Debug.LogWarning("Defender's card with wounded defender is not consistent.");
            }

            refresh();
        }

        /// <summary>
        /// The null check covers a card destroyed before Start created the holder.
        /// </summary>
        public void OnDestroy()
        {
            if (_subscriptions != null)
            {
                _subscriptions.Dispose();
            }
        }

        public void Remove()
        {
            _defendersManager.RemoveDefender(_model);
        }

        public void Move(DragSlotBehaviour slot)
        {
            // The zone is found by comparing slot.Data as a nullable EZoneType. If Data is not an
            // EZoneType, the cast gives null, no zone matches, and null is passed on.
            TowerZoneModel zoneModel = _gameModelService.PlayerModel.TowerZones.FirstOrDefault(f => f.ZoneType == slot.Data as EZoneType?);

            // The id wrapped under DEFENDER_KEY in the slot's tag is converted to the slot index
            // with Convert.ToInt32.
            int index = System.Convert.ToInt32(EventIdHelper.DewrapId(DEFENDER_KEY, slot.Tag));

            _defendersManager.AssignDefender(_model, zoneModel, index);
        }
        #endregion

        private void refresh()
        {
            HealthBar.maxValue = _model.Health.MaxValue;
            HealthBar.value = _model.Health.Value;
            reinitSkills();

            // The avatar prefab is chosen by kind and placed at the Avatar placeholder's local
            // position, and then the placeholder is destroyed.
            var description = FactoryDescriptionBuilder
                .Object(EFactoryType.UI)
                .Parent(gameObject)
                .Prefab("TowerMenu\\Defenders\\" + _model.Kind)
                .AtPosition(Avatar.transform.localPosition)
                .Build();
            _uiService.Factory.Create(description);

            GameObject.Destroy(Avatar.gameObject);
        }

        private void reinitSkills()
        {
            // Destroy is deferred to the end of the frame, so removing children while enumerating
            // the transform does not disturb the loop.
            foreach (Transform skill in SkillPanel.transform)
            {
                GameObject.Destroy(skill.gameObject);
            }

            // One SkillMiniature is created for each skill model, in the order of _model.Skills.
            foreach (var skillModel in _model.Skills)
            {
                var description = FactoryDescriptionBuilder
                    .Object(EFactoryType.UI)
                    .Model(skillModel)
                    .Parent(SkillPanel.gameObject)
                    .Prefab("TowerMenu\\SkillMiniature")
                    .Build();
                _uiService.Factory.Create(description);
            }
        }
        #region event handlers
        bool handleDefenderUpgraded(DefenderUpgradedEvent e)
        {
            // `this != null` uses Unity's overloaded check, which is false once the card is
            // destroyed. It keeps a destroyed card from handling an event. Only the same kind is
            // updated, and the avatar is not rebuilt.
            if (this != null && gameObject != null && _model != null && _model.Kind == e.NewModel.Kind)
            {
                _model = e.NewModel;

                HealthBar.maxValue = _model.Health.MaxValue;
                HealthBar.value = _model.Health.Value;

                reinitSkills();
            }

            return true;
        }
        #endregion
    }
}
