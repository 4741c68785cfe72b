/*
 * Shows one defender's details in the tower menu and hands its input to a
 * TowerMenuDefenderInfoPresenter. The presenter calls back through the ITowerMenuDefenderInfoView
 * methods to fill the labels, health bar, healing caption, skills, avatar and heal cost.
 * handleInitialize builds the presenter from the screen Parameter, Update ticks it every frame,
 * and handleDestroy lets it clean up. Back pops the backstack, heal goes to the presenter, and
 * upgrade pushes the upgrade screen with the same defender data.
 */
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.UI;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefenderInfoBehaviour: BackstackHandlerBehaviour, ITowerMenuDefenderInfoView
    {
        public Image Avatar;
        public Text NameLabel;
        public Text LevelLabel;
        public Text KillsLabel;
        public Text BattlesLabel;
        public Slider HealthBar;
        public Text HpText;
        public Text HealText;
        public Text DescriptionLabel;
        public Image SkillPanel;
        
        [Space(10)]
        public Text ScrollsText;
        public Image ScrollImage;
        public Image BannerImage;
        
        [Space(10)]
        public Button HealButton;
        public Button AdHealButton;
        public Button UpgradeButton;
        
        [Space(10)]
        public Color DefaultColor;
        public Color NotEnoughColor;
        
        private TowerMenuDefenderInfoPresenter _presenter;
        private UiService _uiService;
        private LocalizationService _localizationService;
        private UiFactory _uiFactory;
        private EventService _eventService;
        private GameModelService _gameModelService;
        private DefendersManager _defendersManager;
        private SoundManager _soundManager;
        private BalanceService _balanceService;
        
        private DefenderModel _model;
        private DefenderPersistentModel _persistent;
        
        [Inject]
        public void Inject(
            SoundManager soundManager,
            UiService uiService,
            LocalizationService localizationService,
            UiFactory uiFactory,
            EventService eventService,
            GameModelService gameModelService,
            DefendersManager defendersManager,
            BalanceService balanceService
            )
        {
            _soundManager = soundManager;
            _uiService = uiService;
            _localizationService = localizationService;
            _uiFactory = uiFactory;
            _eventService = eventService;
            _gameModelService = gameModelService;
            _defendersManager = defendersManager;
            _balanceService = balanceService;
            
            // Raised from Inject, so it fires once per instance as soon as the dependencies
            // arrive.
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.DefenderInfo));
        }
        
        protected override void handleInitialize()
        {
            // A Parameter of any other type makes the cast yield null, and the next line then
            // throws.
            var parameters = Parameter as TowerMenuDefenderInfoParams;
            _model = parameters.DefenderModel;
            _persistent = parameters.DefenderPersistent;
            _presenter = new TowerMenuDefenderInfoPresenter(this, _model, _persistent, _localizationService, _eventService, _gameModelService, _defendersManager, _balanceService);
        }
        
        public void Update()
        {
            // Relies on handleInitialize having created the presenter; a null presenter would
            // throw here every frame.
            _presenter.HandleUpdate();
        }
        
        protected override void handleDestroy()
        {
            _presenter.HandleDestroy();
        }
        
        public void HandleBackButtonClick()
        {
            _soundManager.SoundPlayByType("Button_4");
            _uiService.PopBackstack(new TowerMenuDefenderInfoResult(false, false));
        }

        public void HandleHealButton()
        {
            _soundManager.SoundPlayByType("Button_4");
            _presenter.HandleHealButtonPress();
        }
        
        public void HandleUpgradeButton()
        {
            var parameters = new TowerMenuDefenderInfoParams(_model, _persistent);
            // Reuses the model and persistent data this screen was built with; unlike back and
            // heal, this plays no sound.
            _uiService.AddToBackstack("TowerMenu\\UpgradeDefender", parameters);
        }
        
        void ITowerMenuDefenderInfoView.UpdateStaticContent(TowerMenuDefenderInfoViewStaticContent content)
        {
            NameLabel.text = content.Name;
            LevelLabel.text = _localizationService.Localize("upgrade-level", content.Level);
            KillsLabel.text = content.KillCount.ToString();
            BattlesLabel.text = content.BattleCount.ToString();
            
            DescriptionLabel.text = content.Description;
        }
        
        void ITowerMenuDefenderInfoView.UpdateHealthBar(int value, int maxValue)
        {
            // maxValue goes first because Slider clamps value to its range: with an old max of
            // 100, setting 120 before raising the max to 150 would leave 100.
            HealthBar.maxValue = maxValue;
            HealthBar.value = value;
            HpText.text = value + " / " + maxValue;
            // Below maximum the heal caption is switched on and the first color is used; at full
            // health only the color changes, and HealText keeps the state UpdateHealingCaption
            // last gave it.
            if (value < maxValue)
            {
                HealText.enabled = true;
                HpText.color =  new Color(0.647058824f, 0.219607843f, 0.121568627f, 1);
            }
            else
            {
                HpText.color = new Color(0.243137255f, 0.568627451f, 0.105882353f, 1);
            }
        }

        void ITowerMenuDefenderInfoView.UpdateHealingCaption(int time, bool enabled)
        {
            HealText.text = _localizationService.Localize("defender-info-heal", TimeUtil.CooldownToString(time));
            HealText.enabled = enabled;
        }

        void ITowerMenuDefenderInfoView.UpdateSkills(List<SkillModel> skills)
        {
            // Unity defers Destroy to the end of the frame, so old entries are still children
            // while one SkillInfo prefab per skill is added.
            foreach (Transform child in SkillPanel.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (var skill in skills)
            {
                var builder = FactoryDescriptionBuilder.Object(EFactoryType.UI).Model(skill).Parent(SkillPanel.gameObject).Prefab("TowerMenu\\SkillInfo");
                _uiService.Factory.Create(builder.Build());
            }
        }

        void ITowerMenuDefenderInfoView.EnableHealButtons(bool isEnabled)
        {
            HealButton.gameObject.SetActive(isEnabled);
            BannerImage.enabled = isEnabled;
            ScrollImage.enabled = isEnabled;
            ScrollsText.enabled = isEnabled;
        }

        void ITowerMenuDefenderInfoView.EnableUpgradeButton(bool isEnabled)
        {
            UpgradeButton.gameObject.SetActive(isEnabled);
        }

        void ITowerMenuDefenderInfoView.UpdateAvatar(string kind)
        {
            // Creates a temporary instance of the defender's UI prefab, copies its Image sprite's
            // rect into a new point-filtered texture for Avatar, then destroys the instance; a
            // null result from the factory leaves Avatar unchanged.
            var prefabPath = "TowerMenu\\Defenders\\" + kind;
            var builder = FactoryDescriptionBuilder.Object(EFactoryType.UI).Prefab(prefabPath);
            var defender = _uiFactory.Create(builder.Build());
            if (defender != null)
            {
                var sprite = defender.GetComponent<Image>().sprite;
                // Sprite rect values are texture pixels, rounded to whole pixels; a 64x64 rect at
                // (128, 0) reads exactly those pixels.
                var x = Mathf.RoundToInt(sprite.rect.position.x);
                var y = Mathf.RoundToInt(sprite.rect.position.y);
                var w = Mathf.RoundToInt(sprite.rect.size.x);
                var h = Mathf.RoundToInt(sprite.rect.size.y);

                // GetPixels needs a readable source texture; copying only the rect gives a texture
                // holding just this sprite.
                var pixels = sprite.texture.GetPixels(x, y, w, h);
                var texture = new Texture2D(w, h) { filterMode = FilterMode.Point };
                // The sprite is made before the pixels are written, but it refers to the same
                // texture object, so the SetPixels and Apply below still show in it.
                Avatar.sprite = Sprite.Create(texture, new Rect(0, 0, w, h), Vector2.zero);
                
                texture.SetPixels(pixels);
                texture.Apply();
                Destroy(defender);
            }
        }

        void ITowerMenuDefenderInfoView.UpdateHealScrolls(int cost, bool enough)
        {
            ScrollsText.text = cost.ToString();
            ScrollsText.color = enough ? DefaultColor : NotEnoughColor;
        }
    }
}
