/*
 * Screen that shows one weapon's current stats beside the gains of its next upgrade level, and
 * lets the player buy that upgrade. Zenject injection wires the services and subscribes to
 * WeaponUpgradedEvent. handleInitialize then reads the weapon model and persistent state from the
 * TowerMenuWeaponInfoParams parameter and draws everything through refresh. The upgrade button
 * only asks WeaponsManager to upgrade; when a WeaponUpgradedEvent for the same weapon Kind
 * arrives, the stored models are replaced and the screen is redrawn. UpgradePossible repeats
 * refresh's affordability test as a static check that needs no instance, and handleDestroy
 * releases the subscriptions.
 */
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.UI.TowerMenu;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Assets.Scripts.Managers;

namespace Assets.Scripts.UI
{
    public class WeaponUpgradeBehaviour : BackstackHandlerBehaviour
    {
        #region Data

        public Text Title;
        public Text Level;
        public Image Image;

        [Space(10)]
        public Text DamageTitle;
        public Text AccuracyTitle;
        public Text ImpactChanceTitle;
        public Text ImpactValueTitle;

        [Space(10)]
        public Image DamageBg;
        public Image AccuracyBg;
        public Image ImpactChanceBg;
        public Image ImpactValueBg;

        [Space(10)]
        public Image DamageImage;
        public Image AccuracyImage;
        public Image ImpactChanceImage;
        public Image ImpactValueImage;

        [Space(10)]
        public Text DamageValue;
        public Text AccuracyValue;
        public Text ImpactChanceValue;
        public Text ImpactValueValue;

        [Space(10)]
        public Sprite WeaponEffectFire;
        public Sprite WeaponEffectIce;
        public Sprite WeaponEffectPoison;
        public Sprite WeaponEffectStun;
        public Sprite WeaponEffectPenetration;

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
        /// Price text colours: StandartColor when the player holds enough of that currency,
        /// NotEnoughColor when not.
        /// </summary>
        public Color StandartColor;
        public Color NotEnoughColor;

        /// <summary>
        /// Enabled exactly when the upgrade is not possible, the inverse of UpgradeButtonLight and
        /// the button.
        /// </summary>
        [Space(10)]
        public Image RedFon;
        public Text TowerLevelText;
        public Image TowerLevelCheck;

        private EventService _eventService;
        private UiService _uiService;
        private LocalizationService _localizationService;
        private WeaponsManager _weaponsManager;
        private GameModelService _gameModelService;
        private BalanceService _balanceService;
        private SpriteCache _spriteCache;
        private SubscriptionHolder _subscriptions;

        /// <summary>
        /// Stats of the weapon currently shown; replaced by handleWeaponUpgraded when an upgrade
        /// event for the same Kind arrives.
        /// </summary>
        private WeaponModel _model;
        /// <summary>
        /// Saved progress for the weapon; its UpgradeLevel selects the next level's model and
        /// price, and the level shown.
        /// </summary>
        private WeaponPersistentModel _persistent;

        #endregion

        #region Methods

        /// <summary>
        /// Called by Zenject with the services. It creates the holder that handleDestroy disposes,
        /// registers the upgrade handler through it, and sends the weapon-upgrade tutorial trigger
        /// on each injection.
        /// </summary>
        [Inject]
        // ReSharper disable once ParameterHidesMember
        public void Inject(
            EventService eventService,
            UiService uiService,
            LocalizationService localizationService,
            WeaponsManager weaponsManager,
            GameModelService gameModelService,
            BalanceService balanceService,
            SpriteCache spriteCache)
        {
            _eventService = eventService;
            _uiService = uiService;
            _localizationService = localizationService;
            _weaponsManager = weaponsManager;
            _gameModelService = gameModelService;
            _balanceService = balanceService;
            _spriteCache = spriteCache;

            _subscriptions = new SubscriptionHolder(_eventService);

            _subscriptions.Subscribe<WeaponUpgradedEvent>(handleWeaponUpgraded);

            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.WeaponUpgrade));
        }

        public void HandleBackButtonClick()
        {
            _uiService.PopBackstack();
        }

        /// <summary>
        /// Nothing is redrawn here; the screen changes only when a WeaponUpgradedEvent for this
        /// weapon's Kind reaches handleWeaponUpgraded.
        /// </summary>
        public void HandleUpgradeButtonClick()
        {
            _weaponsManager.UpgradeWeapon(_model.Kind);
        }

        /// <summary>
        /// Static copy of the test in refresh: a next level must exist, the player level must reach
        /// its PlayerLevelRequired, and gold (price key AU) and scrolls (key SC) must cover its
        /// price; keep the two in step. For example, with UpgradeLevel 2 and max 5, the level-3
        /// model and price are checked, and a price of 300 AU against 250 gold gives false.
        /// </summary>
        public static bool UpgradePossible(BalanceService balanceService, GameModelService gameModelService,
            WeaponModel model, WeaponPersistentModel persistent)
        {
            // hasNextLevel is true only while UpgradeLevel is below the weapon's max upgrade level.
            var hasNextLevel = persistent.UpgradeLevel < balanceService.GetWeaponMaxUpgradeLevel(model.Kind);

            // At max level the current model stands in as next, so the level check runs against
            // the current level's requirement.
            var next = hasNextLevel ?
                balanceService.GetWeaponModel(model.Kind, persistent.UpgradeLevel + 1) : model;
            var levelEnough = gameModelService.PlayerModel.Properties.Level >= next.PlayerLevelRequired;
            // At max level the price is empty, so gold and scrolls stay 0 and both amount checks
            // pass. hasNextLevel alone then blocks the upgrade.
            var price = hasNextLevel ?
                balanceService.GetWeaponUpgradePrice(model.Kind, persistent.UpgradeLevel + 1) : new System.Collections.Generic.Dictionary<string, int>();

            int gold = 0;
            int scrolls = 0;

            // TryGetValue sets the out value to 0 when the key is absent, so a currency missing
            // from the price costs nothing.
            price.TryGetValue("AU", out gold);
            price.TryGetValue("SC", out scrolls);

            var enoughGold = gameModelService.PlayerModel.Properties.Gold >= gold;
            var enoughScrolls = gameModelService.PlayerModel.Properties.Scrolls >= scrolls;

            return levelEnough && hasNextLevel && enoughGold && enoughScrolls;
        }

        /// <summary>
        /// Expects Parameter to be a TowerMenuWeaponInfoParams; both models must be set before
        /// refresh reads them.
        /// </summary>
        protected override void handleInitialize()
        {
            var info = Parameter as TowerMenuWeaponInfoParams;

            _model = info.WeaponModel;
            _persistent = info.WeaponPersistent;

            refresh();
        }

        /// <summary>
        /// Releases the WeaponUpgradedEvent subscription made in Inject through the holder.
        /// </summary>
        protected override void handleDestroy()
        {
            _subscriptions.Dispose();
        }

        /// <summary>
        /// Builds the green " (+x)" suffix appended to a stat when the next level changes it; it
        /// relies on Unity rich-text colour tags, so the target Text needs rich text enabled.
        /// </summary>
        private string formatDifference(string difference)
        {
            return "<color=#4cff00ff> (+" + difference + ")</color>";
        }

        /// <summary>
        /// Redraws the whole screen from _model, _persistent and the next level's model: title,
        /// level, requirement, price, button state, sprite and stat rows. Each stat shows the
        /// current value and, when the next level differs, a gain suffix. At max level next is
        /// _model, so no suffixes appear and the title and action both read the maximum text.
        /// </summary>
        private void refresh()
        {
            Level.text = _localizationService.Localize("upgrade-weapon-level", _persistent.UpgradeLevel);

            // Same next-level test as UpgradePossible.
            var hasNextLevel = _persistent.UpgradeLevel < _balanceService.GetWeaponMaxUpgradeLevel(_model.Kind);

            UpgradeText.text = _localizationService.Localize(hasNextLevel ? "upgrade-weapon-action" : "upgrade-weapon-maximum");

            Title.text = hasNextLevel ?
                _localizationService.Localize("upgrade-weapon-title", _localizationService.LocalizeName(_model.Kind),
                    _persistent.UpgradeLevel + 1) : _localizationService.Localize("upgrade-weapon-maximum");

            var next = hasNextLevel ?
                _balanceService.GetWeaponModel(_model.Kind, _persistent.UpgradeLevel + 1) : _model;

            // At max level this shows the current model's requirement, since next is _model.
            TowerLevelText.text = _localizationService.Localize("upgrade-weapon-tower-level", next.PlayerLevelRequired);

            var levelEnough = _gameModelService.PlayerModel.Properties.Level >= next.PlayerLevelRequired;

            TowerLevelCheck.enabled = levelEnough;

            var price = hasNextLevel ?
                _balanceService.GetWeaponUpgradePrice(_model.Kind, _persistent.UpgradeLevel + 1) : new System.Collections.Generic.Dictionary<string, int>();

            int gold = 0;
            int scrolls = 0;

            price.TryGetValue("AU", out gold);
            price.TryGetValue("SC", out scrolls);

            // A currency with zero cost hides both its number and its icon; at max level the empty
            // price hides both currencies.
            GoldText.text = gold > 0 ? gold.ToString() : string.Empty;
            ScrollsText.text = scrolls > 0 ? scrolls.ToString() : string.Empty;

            GoldImage.enabled = gold > 0;
            ScrollsImage.enabled = scrolls > 0;

            var enoughGold = _gameModelService.PlayerModel.Properties.Gold >= gold;
            var enoughScrolls = _gameModelService.PlayerModel.Properties.Scrolls >= scrolls;

            GoldText.color = enoughGold ? StandartColor : NotEnoughColor;
            ScrollsText.color = enoughScrolls ? StandartColor : NotEnoughColor;

            // Same condition as UpgradePossible. The Button component is disabled rather than
            // hidden, so it stays visible but does not react.
            var possible = levelEnough && hasNextLevel && enoughGold && enoughScrolls;

            UpgradeButtonLight.enabled = possible;
            UprgadeButton.enabled = possible;
            RedFon.enabled = !possible;

            // The sprite is looked up under Weapons/ by the weapon Kind, and the image is sized to
            // four times the sprite's pixel rectangle, e.g. a 16x12 sprite gives a 64x48 rect.
            Image.sprite = _spriteCache.GetSprite("Weapons/" + _model.Kind);
            Image.rectTransform.sizeDelta = new Vector2(Image.sprite.rect.size.x * 4, Image.sprite.rect.size.y * 4);

            // Damage and its gain both use DamageUtil's k/M shortening, e.g. 1500 going to 2100
            // shows 1.5k (+600).
            DamageValue.text = DamageUtil.DamageToString(_model.Damage);

            if (_model.Damage != next.Damage)
            {
                DamageValue.text += formatDifference(DamageUtil.DamageToString(next.Damage - _model.Damage));
            }

            // Accuracy is a fraction shown as a rounded percentage; the rounded values are
            // compared, so 0.75 to 0.80 shows 75% (+5%), while a change under half a percent shows
            // no suffix.
            var ac1 = Mathf.RoundToInt(_model.Accuracy * 100);
            var ac2 = Mathf.RoundToInt(next.Accuracy * 100);

            AccuracyValue.text = string.Format("{0}%", ac1);

            if (ac1 != ac2)
            {
                AccuracyValue.text += formatDifference(string.Format("{0}%", ac2 - ac1));
            }

            refreshSpesials(next);
        }

        /// <summary>
        /// Fills the single special-effect row from the next level's model. Armor penetration takes
        /// precedence; otherwise the Impact type selects the elemental-damage or stun layout. If
        /// next has neither, all eight row widgets are hidden and their texts are left as they
        /// were. Current-model values fall back to 0 when it has no Impact yet, so a newly gained
        /// effect shows 0 with the full amount as its gain.
        /// </summary>
        private void refreshSpesials(WeaponModel next)
        {
            var hasSpecial = next.Impact != null || next.ArmorPenetration > 0;

            ImpactValueImage.enabled = hasSpecial;
            ImpactChanceImage.enabled = hasSpecial;
            ImpactValueTitle.enabled = hasSpecial;
            ImpactValueValue.enabled = hasSpecial;
            ImpactChanceValue.enabled = hasSpecial;
            ImpactChanceTitle.enabled = hasSpecial;
            ImpactChanceBg.enabled = hasSpecial;
            ImpactValueBg.enabled = hasSpecial;

            if (hasSpecial)
            {
                if (next.ArmorPenetration > 0)
                {
                    // Penetration chance is shown as a rounded percentage, like accuracy.
                    var ch1 = Mathf.RoundToInt(_model.ArmorPenetrationChance * 100);
                    var ch2 = Mathf.RoundToInt(next.ArmorPenetrationChance * 100);

                    ImpactChanceValue.text = string.Format("{0}%", ch1);

                    if (ch1 != ch2)
                    {
                        ImpactChanceValue.text += formatDifference(string.Format("{0}%", ch2 - ch1));
                    }

                    ImpactValueValue.text = _model.ArmorPenetration == 0 ? "0" : _model.ArmorPenetration == 1 ? "I" : "II";

                    if (next.ArmorPenetration != _model.ArmorPenetration)
                    {
                        ImpactValueValue.text += formatDifference(next.ArmorPenetration == 1 ? "I" : "II");
                    }

                    ImpactValueImage.sprite = WeaponEffectPenetration;
                    ImpactValueTitle.text = _localizationService.Localize("weapon-info-penetration");
                }
                else if (next.Impact.Type == EImpactType.ElementalDamage)
                {
                    var ch1 = Mathf.RoundToInt(_model.Impact == null ? 0 : _model.Impact.ApplyChance * 100);
                    var ch2 = Mathf.RoundToInt(next.Impact == null ? 0 : next.Impact.ApplyChance * 100);

                    ImpactChanceValue.text = string.Format("{0}%", ch1);

                    if (ch2 != ch1)
                    {
                        ImpactChanceValue.text += formatDifference(string.Format("{0}%", ch2 - ch1));
                    }

                    // The elemental value is Value times Duration, rounded, e.g. Value 4 with
                    // Duration 3.5 shows 14.
                    var val1 = Mathf.RoundToInt(_model.Impact == null ? 0 : _model.Impact.Value * _model.Impact.Duration);
                    var val2 = Mathf.RoundToInt(next.Impact == null ? 0 : next.Impact.Value * next.Impact.Duration);

                    ImpactValueValue.text = DamageUtil.DamageToString(val1);

                    if (val2 != val1)
                    {
                        ImpactValueValue.text += formatDifference(DamageUtil.DamageToString(val2 - val1));
                    }

                    // An Element other than Fire, Ice or Poison keeps the row's previous sprite
                    // and title.
                    switch (next.Impact.Element)
                    {
                        case ESpecialDamageType.Fire:
                            ImpactValueImage.sprite = WeaponEffectFire;
                            ImpactValueTitle.text = _localizationService.Localize("weapon-info-fire");
                            break;

                        case ESpecialDamageType.Ice:
                            ImpactValueImage.sprite = WeaponEffectIce;
                            ImpactValueTitle.text = _localizationService.Localize("weapon-info-ice");
                            break;

                        case ESpecialDamageType.Poison:
                            ImpactValueImage.sprite = WeaponEffectPoison;
                            ImpactValueTitle.text = _localizationService.Localize("weapon-info-poison");
                            break;
                    }
                }
                else if (next.Impact.Type == EImpactType.Stun)
                {
                    var ch1 = Mathf.RoundToInt(_model.Impact == null ? 0 : _model.Impact.ApplyChance * 100);
                    var ch2 = Mathf.RoundToInt(next.Impact == null ? 0 : next.Impact.ApplyChance * 100);

                    ImpactChanceValue.text = string.Format("{0}%", ch1);

                    if (ch1 != ch2)
                    {
                        ImpactChanceValue.text += formatDifference(string.Format("{0}%", ch2 - ch1));
                    }

                    // Stun strength is its duration, rounded to whole units and formatted through
                    // the localized duration string.
                    var dur1 = Mathf.RoundToInt(_model.Impact == null ? 0 : _model.Impact.Duration);
                    var dur2 = Mathf.RoundToInt(next.Impact == null ? 0 : next.Impact.Duration);

                    ImpactValueValue.text = _localizationService.Localize("duration", dur1);

                    if (dur1 != dur2)
                    {
                        ImpactValueValue.text += formatDifference(_localizationService.Localize("duration", dur2 - dur1));
                    }

                    ImpactValueTitle.text = _localizationService.Localize("weapon-info-stun");
                    ImpactValueImage.sprite = WeaponEffectStun;
                }
            }
        }

        /// <summary>
        /// Ignores upgrades of other weapons and events that arrive before handleInitialize has set
        /// _model; for this weapon it swaps in the new model and persistent state and redraws.
        /// Returns true in every case.
        /// </summary>
        private bool handleWeaponUpgraded(WeaponUpgradedEvent e)
        {
            if (_model != null && _model.Kind == e.NewModel.Kind)
            {
                _model = e.NewModel;
                _persistent = e.NewPersistent;

                refresh();
            }

            return true;
        }

        #endregion
    }
}
