/*
 * Shows a defender's upgrade screen: current level, the next level's title and required tower
 * level, its gold and scroll cost, and health and skill values with the gain the next level adds.
 * handleInitialize takes the defender model and persistent data from a TowerMenuDefenderInfoParams
 * parameter and calls refresh, which reads the next-level model and price from BalanceService and
 * the player's level, gold and scrolls from GameModelService. The upgrade button asks
 * DefendersManager to upgrade. A DefenderUpgradedEvent for the same kind then replaces both models
 * and redraws the screen. UpgradePossible repeats refresh's affordability test as a static check
 * that needs no instance.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.UI.TowerMenu;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI
{
    public class DefenderUpgradeBehaviour : BackstackHandlerBehaviour
    {
        public Text Title;
        public Text Level;

        public Image Avatar;

        [Space(10)]
        public Text HealthTitle;
        public Text SecondTitle;
        public Text ThirdTitle;
        public Text FourthTitle;

        [Space(10)]
        public Image HealthImage;
        public Image SecondImage;
        public Image ThirdImage;
        public Image FourthImage;

        [Space(10)]
        public Text HealthValue;
        public Text SecondValue;
        public Text ThirdValue;
        public Text FourthValue;

        [Space(10)]
        public Sprite ArmorPenetrationIcon;
        public Sprite BallistaIcon;
        public Sprite BowIcon;
        public Sprite ElementalIcon;
        public Sprite MortarIcon;
        public Sprite RifleIcon;
        public Sprite StunIcon;

        [Space(10)]
        public Image UpgradeLight;
        public Text UpgradeText;
        public Text GoldText;
        public Text ScrollsText;
        public Image GoldImage;
        public Image ScrollsImage;
        public Image UpgradeButtonLight;
        public Button UprgadeButton;
        /// <summary>
        /// Text colour for a cost the player can pay; NotEnoughColor marks one they cannot.
        /// </summary>
        public Color StandartColor;
        public Color NotEnoughColor;

        [Space(10)]
        public Image RedFon;
        public Text TowerLevelText;
        public Image TowerLevelCheck;

        private EventService _eventService;
        private UiService _uiService;
        private LocalizationService _localizationService;
        private DefendersManager _defendersManager;
        private GameModelService _gameModelService;
        private BalanceService _balanceService;
        private SubscriptionHolder _subscriptions;

        /// <summary>
        /// _model holds the defender's stats at its current level and _persistent holds its
        /// UpgradeLevel. Both are set in handleInitialize and replaced together in
        /// handleDefenderUpgraded.
        /// </summary>
        private DefenderModel _model;
        private DefenderPersistentModel _persistent;

        [Inject]
        public void Inject(
            EventService eventService,
            UiService uiService,
            LocalizationService localizationService,
            DefendersManager defendersManager,
            GameModelService gameModelService,
            BalanceService balanceService)
        {
            _eventService = eventService;
            _uiService = uiService;
            _localizationService = localizationService;
            _defendersManager = defendersManager;
            _gameModelService = gameModelService;
            _balanceService = balanceService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<DefenderUpgradedEvent>(handleDefenderUpgraded);
        }

    // *** BUTTON HANDLERS *** //

    public void HandleBackButtonClick()
        {
            _uiService.PopBackstack();
        }

        public void HandleUpgradeButtonClick()
        {
            // The screen is not redrawn here; only handleDefenderUpgraded calls refresh.
            _defendersManager.UpgradeDefender(_model.Kind);
        }

    // *** PUBLIC *** //

    public static bool UpgradePossible(BalanceService balanceService, GameModelService gameModelService, DefenderModel model, DefenderPersistentModel persistent)
        {
            var possible = persistent.UpgradeLevel < balanceService.GetDefenderMaxUpgradeLevel(model.Kind);
            var next = possible ? balanceService.GetDefenderModel(model.Kind, persistent.UpgradeLevel + 1) : model;
            var towerLevelReached = gameModelService.PlayerModel.Properties.Level >= next.PlayerLevelRequired;

            // At max level the price is an empty dictionary, so gold and scrolls stay 0.
            var price = possible ? balanceService.GetDefenderUpgradePrice(model.Kind, persistent.UpgradeLevel + 1) : new Dictionary<string, int>();
			var gold = 0;
			var scrolls = 0;
			// TryGetValue leaves 0 in the out value when the key is absent, so a currency missing
			// from the price counts as free.
			price.TryGetValue("AU", out gold);
			price.TryGetValue("SC", out scrolls);
			var goldEnough = gameModelService.PlayerModel.Properties.Gold >= gold;
			var scrollsEnough = gameModelService.PlayerModel.Properties.Scrolls >= scrolls;

			return towerLevelReached && possible && goldEnough && scrollsEnough;
        }

    // *** PROTECTED *** //

		protected override void handleInitialize()
		{
			// Parameter must be a TowerMenuDefenderInfoParams; with any other type, `as` yields
			// null and the next line throws.
			var parameters = Parameter as TowerMenuDefenderInfoParams;

            _model = parameters.DefenderModel;
            _persistent = parameters.DefenderPersistent;

			refresh();
		}

		protected override void handleDestroy()
		{
			// Disposing the subscriptions stops handleDefenderUpgraded from running after this
			// screen is gone.
			_subscriptions.Dispose();
		}

    // *** PRIVATE *** //

        private string formatDifference(string difference)
        {
            // Wraps the gain in rich-text colour tags. For example, "30" becomes
            // "<color=#4cff00ff> (+30)</color>".
            return string.Format("{1} (+{0}){2}", difference, "<color=#4cff00ff>", "</color>");
        }

		private void refresh()
        {
            Level.text = _localizationService.Localize("upgrade-defender-level", _persistent.UpgradeLevel);

            // False once UpgradeLevel reaches the balance maximum. The screen then shows the
            // maximum text and hides the price.
            var possible = _persistent.UpgradeLevel < _balanceService.GetDefenderMaxUpgradeLevel(_model.Kind);

            UpgradeText.text = _localizationService.Localize(possible ? "upgrade-defender-action" : "upgrade-defender-maximum");
            Title.text = possible
                ? _localizationService.Localize("upgrade-defender-title", _localizationService.LocalizeName(_model.Kind), _persistent.UpgradeLevel + 1)
                : _localizationService.Localize("upgrade-defender-maximum");

            // At max level next is the current model, so the health and skill gains compare equal
            // and no green gain is appended.
            var next = possible ? _balanceService.GetDefenderModel(_model.Kind, _persistent.UpgradeLevel + 1) : _model;

            TowerLevelText.text = _localizationService.Localize("upgrade-defender-tower-level", next.PlayerLevelRequired);
            var towerLevelReached = _gameModelService.PlayerModel.Properties.Level >= next.PlayerLevelRequired;
            TowerLevelCheck.enabled = towerLevelReached;

            var price = possible ? _balanceService.GetDefenderUpgradePrice(_model.Kind, _persistent.UpgradeLevel + 1) : new Dictionary<string, int>();
            var gold = 0;
            var scrolls = 0;
            price.TryGetValue("AU", out gold);
            price.TryGetValue("SC", out scrolls);
            // A zero cost hides both the amount and its currency icon.
            GoldText.text = gold > 0 ? gold.ToString() : string.Empty;
            ScrollsText.text = scrolls > 0 ? scrolls.ToString() : string.Empty;
            GoldImage.enabled = gold > 0;
            ScrollsImage.enabled = scrolls > 0;

            var goldEnough = _gameModelService.PlayerModel.Properties.Gold >= gold;
            var scrollsEnough = _gameModelService.PlayerModel.Properties.Scrolls >= scrolls;
            GoldText.color = goldEnough ? StandartColor : NotEnoughColor;
            ScrollsText.color = scrollsEnough ? StandartColor : NotEnoughColor;

            // Disabling the Button component stops clicks, and RedFon is shown whenever any of the
            // four conditions fails.
            var enough = towerLevelReached && possible && goldEnough && scrollsEnough;
            UpgradeButtonLight.enabled = enough;
            UprgadeButton.enabled = enough;

            RedFon.enabled = !enough;

			refreshAvatar(_model.Kind);

            // For example, with a current max health of 120 and a next-level max of 150, this
            // shows "120" followed by the green "(+30)".
            HealthValue.text = string.Format("{0}", _model.Health.MaxValue);
            if (_model.Health.MaxValue != next.Health.MaxValue)
            {
                HealthValue.text += formatDifference(string.Format("{0}", next.Health.MaxValue - _model.Health.MaxValue));
            }

			refreshSkills(_model.Skills, next.Skills);
		}

		/// <summary>
		/// Builds a standalone sprite from the defender's UI prefab: it instantiates the prefab
		/// only to read its Image sprite, copies that sprite's pixel region into a new texture, and
		/// then destroys the instance.
		/// </summary>
		private void refreshAvatar(string kind)
		{
			var description = FactoryDescriptionBuilder.Object(EFactoryType.UI).Prefab("TowerMenu\\Defenders\\" + kind).Build();
			var avatarObject = _uiService.Factory.Create(description);
			var source = avatarObject.GetComponent<Image>().sprite;
            // The sprite rect is in texture pixels already, so it is used as the pixel region.
            var x = Mathf.RoundToInt(source.rect.position.x);
			var y = Mathf.RoundToInt(source.rect.position.y);
			var width = Mathf.RoundToInt(source.rect.size.x);
            var height = Mathf.RoundToInt(source.rect.size.y);
			// GetPixels reads from the source texture in pixels, so that texture must be readable.
			var pixels = source.texture.GetPixels(x, y, width, height);

			var texture = new Texture2D(width, height);
			texture.filterMode = FilterMode.Point;
            // The sprite is created before the pixels are written. SetPixels and Apply then fill
            // the same texture object, so the sprite shows the copied image. The pivot is the
            // bottom-left corner, and point filtering keeps pixel edges sharp.
            Avatar.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, width, height), Vector2.zero);

			texture.SetPixels(pixels);
			texture.Apply();

			// The sprite and texture are already copied, so the temporary avatar object is no
			// longer needed.
			Destroy(avatarObject);
		}

		private void refreshSkills(List<SkillModel> was, List<SkillModel> became)
		{
            // Every skill row is hidden first, so rows that no skill in the new list fills stay
            // hidden.
            SecondTitle.enabled = false;
            SecondImage.enabled = false;
            SecondValue.enabled = false;

            ThirdTitle.enabled = false;
            ThirdImage.enabled = false;
            ThirdValue.enabled = false;

            FourthTitle.enabled = false;
            FourthImage.enabled = false;
            FourthValue.enabled = false;

            // The index starts at 2 because row 1 is health. Only cases 2 and 3 exist below, so
            // only the first two skills in `became` fill rows; later ones just advance the index.
            var index = 2;
			foreach (var skill in became)
			{
                // The previous-level counterpart is the skill of the same runtime type, and for
                // damage skills it must also have the same Floor. FirstOrDefault gives null when
                // the skill is new at the next level.
                var preskill = was.Where(s => s.GetType() == skill.GetType() && !(skill is DamageSkillModel ? (skill as DamageSkillModel).Floor != (s as DamageSkillModel).Floor : false)).FirstOrDefault();

                var value = 0;
                var increase = 0;
                string key = null;
                Sprite icon = null;

                if (skill is DamageSkillModel)
                {
                    // A skill with no previous counterpart starts from 0, so its whole amount
                    // shows as the gain.
                    value = Mathf.RoundToInt(100 * (preskill != null ? (preskill as DamageSkillModel).AddDamagePercent : 0f));
                    var model = skill as DamageSkillModel;
                    increase = Mathf.RoundToInt(100 * model.AddDamagePercent);
                    // A damage skill for any other floor leaves icon and key null.
                    switch (model.Floor)
                    {
                        case EZoneType.Mortar:
                            icon = MortarIcon;
                            key = "skill-upgrade-mortar-info";
                            break;
                        case EZoneType.Rifle:
                            icon = RifleIcon;
                            key = "skill-upgrade-rifle-info";
                            break;
                        case EZoneType.Ballista:
                            icon = BallistaIcon;
                            key = "skill-upgrade-ballista-info";
                            break;
                        case EZoneType.Bow:
                            icon = BowIcon;
                            key = "skill-upgrade-bow-info";
                            break;
                    }
                }
                else if (skill is ElementalSkillModel)
                {
                    icon = ElementalIcon;
                    value = Mathf.RoundToInt(100 * (preskill != null ? (preskill as ElementalSkillModel).AddChancePercent : 0f));
                    increase = Mathf.RoundToInt(100 * (skill as ElementalSkillModel).AddChancePercent);
                    key = "skill-upgrade-elemental-info";
                }
                else if (skill is ArmorPenetrationSkillModel)
                {
                    icon = ArmorPenetrationIcon;
                    value = Mathf.RoundToInt(100 * (preskill != null ? (preskill as ArmorPenetrationSkillModel).PenetrationPercent : 0f));
                    increase = Mathf.RoundToInt(100 * (skill as ArmorPenetrationSkillModel).PenetrationPercent);
                    key = "skill-upgrade-penetration-info";
                }
                else if (skill is StunSkillModel)
                {
                    icon = StunIcon;
					value = Mathf.RoundToInt(100 * (preskill != null ? (preskill as StunSkillModel).AddChancePercent : 0f));
					increase = Mathf.RoundToInt(100 * (skill as StunSkillModel).AddChancePercent);
					key = "skill-upgrade-stun-info";
				}

                switch(index)
                {
                    case 2:
                        SecondTitle.enabled = true;
                        SecondImage.enabled = true;
                        SecondValue.enabled = true;
                        SecondTitle.text = _localizationService.Localize(key);
                        SecondImage.sprite = icon;
                        // Percent fractions are scaled and rounded. For example, going from 0.10
                        // to 0.15 shows "+10%" followed by the green "(+5%)".
                        SecondValue.text = string.Format("+{0}%", value);
                        if (value != increase)
                        {
                            SecondValue.text += formatDifference(string.Format("{0}%", increase - value));
                        }
                        break;

					case 3:
						ThirdTitle.enabled = true;
						ThirdImage.enabled = true;
						ThirdValue.enabled = true;
						ThirdTitle.text = _localizationService.Localize(key);
						ThirdImage.sprite = icon;
						ThirdValue.text = string.Format("+{0}%", value);
						if (value != increase)
						{
							ThirdValue.text += formatDifference(string.Format("{0}%", increase - value));
						}
						break;
				}

                index++;
            }
		}

		private bool handleDefenderUpgraded(DefenderUpgradedEvent e)
		{
            // _model is null before handleInitialize, and upgrades of other defender kinds are
            // ignored.
            if (_model != null && _model.Kind == e.NewModel.Kind)
			{
				_model = e.NewModel;
				_persistent = e.NewPersistent;
				refresh();
			}

			return true;
		}
    }
}
