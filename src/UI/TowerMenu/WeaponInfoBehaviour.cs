/*
 * Shows the full detail view of one weapon, opened through the UI backstack with a
 * TowerMenuWeaponInfoParams parameter. handleInitialize copies the definition and persistent
 * record from it, and Refresh fills in name, description, level, artwork, range, damage, accuracy,
 * special effect and sell value. The upgrade button pushes the upgrade screen with the same pair.
 * A WeaponUpgradedEvent for this kind replaces both and redraws, so an upgrade made there shows
 * here. The back button pops with AssignWeapon false and sends a roster weapon-tab tutorial
 * trigger.
 */
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.UI.TowerMenu
{
    public class WeaponInfoBehaviour : BackstackHandlerBehaviour
    {
        public Button UpgradeButton;
        public Button SellButton;

        [Space(10)]
        public Text NameLabel;
        public Text DescriptionText;
        public Text LevelLabel;

        [Space(10)]
        public Text RangeLabel;
        public List<Image> RangeImages;

        [Space(10)]
        public Image WeaponImage;

        [Space(10)]
        public Text DamageLabel;
        public Text DamageValue;
        public Text AccuracyLabel;
        public Text AccuracyValue;
        public Text SpecialChanceLabel;
        public Text SpecialChanceValue;
        public Text SpecialLabel;
        public Text SpecialValue;
        public Image SpecialIcon;
        public Image SpecialChanceIcon;
        public Image StatsBg3;
        public Image StatsBg4;
        
        [Space(10)]
        public Text SellValue;

        [Space(10)]
        public Sprite ActiveRange;
        public Sprite HalfRange;
        public Sprite UnactiveRange;

        public Sprite WeaponEffectFire;
        public Sprite WeaponEffectIce;
        public Sprite WeaponEffectPoison;
        public Sprite WeaponEffectStun;
        public Sprite WeaponEffectPenetration;

        private WeaponModel _model;
        private WeaponPersistentModel _persistent;

        private UiService _uiService;
        private SpriteCache _spriteCache;
        private LocalizationService _localizationService;
        private BalanceService _balanceService;
        private EventService _eventService;
        private SubscriptionHolder _subscriptions;
        
        #region Lifecycle
        
        [Inject]
        public void Inject(UiService uiService, SpriteCache spriteCache, LocalizationService localizationService, BalanceService balanceService, EventService eventService)
        {
            _uiService = uiService;
            _spriteCache = spriteCache;
            _localizationService = localizationService;
            _balanceService = balanceService;
            _eventService = eventService;

            // The subscription and the WeaponInfo tutorial trigger happen at injection, before
            // handleInitialize has set _model; the handler skips events while _model is null.
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<WeaponUpgradedEvent>(handleWeaponUpgraded, null);
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.WeaponInfo));
        }
        
        protected override void handleInitialize()
        {
            // A parameter of any other type makes parameters null and initialization fails.
            TowerMenuWeaponInfoParams parameters = Parameter as TowerMenuWeaponInfoParams;
            _model = parameters.WeaponModel;
            _persistent = parameters.WeaponPersistent;

            Refresh();
        }

        protected override void handleDestroy()
        {
            // Disposing here ends the upgrade subscription when the screen is destroyed.
            _subscriptions.Dispose();
        }

        #endregion

        public void HandleSellButtonClick()
        {
            // Selling only logs, and Refresh keeps the sell button hidden.
            Debug.Log("Sell button pressed");
        }

        public void HandleBackButtonClick()
        {
            // The result carries AssignWeapon false; the tutorial trigger is sent after popping.
            _uiService.PopBackstack(new TowerMenuWeaponInfoResult(false));
			_eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.RosterMenuWeaponTab));
        }

        public void HandleUpgradeButtonClick()
        {
            TowerMenuWeaponInfoParams parameters = new TowerMenuWeaponInfoParams(_model, _persistent);
            // The upgrade screen gets the current pair; the upgraded state comes back through
            // handleWeaponUpgraded, not through this call.
            _uiService.AddToBackstack("TowerMenu\\UpgradeWeapon", parameters);
        }

        private void Refresh()
        {
            NameLabel.text = _localizationService.LocalizeName(_model.Kind);
            DescriptionText.text = _localizationService.LocalizeDescription(_model.Kind);
            // The level comes from the persistent record, not from the definition.
            LevelLabel.text = _localizationService.Localize("upgrade-level", _persistent.UpgradeLevel);

            // The upgrade button shows only below the balance maximum: at level 3 with a maximum
            // of 3 it is hidden.
            UpgradeButton.gameObject.SetActive(_persistent.UpgradeLevel < _balanceService.GetWeaponMaxUpgradeLevel(_model.Kind));
            SellButton.gameObject.SetActive(false);

            WeaponImage.sprite = _spriteCache.GetSprite("Weapons/" + _model.Kind);
            // Artwork is drawn at four times its pixel size, twice the card's scale; this step
            // expects the sprite to have been found.
            WeaponImage.rectTransform.sizeDelta = new Vector2(WeaponImage.sprite.rect.size.x * 4f, WeaponImage.sprite.rect.size.y * 4f);

            // The number of pips follows RangeImages; range values outside 0–2 leave that pip
            // unchanged.
            for (int i = 0; i < RangeImages.Count; i++)
            {
                switch (_model.Range[i])
                {
                    case 0: RangeImages[i].sprite = UnactiveRange; break;
                    case 1: RangeImages[i].sprite = HalfRange; break;
                    case 2: RangeImages[i].sprite = ActiveRange; break;
                }
            }

            DamageValue.text = DamageUtil.DamageToString(_model.Damage);
            // Accuracy is a fraction shown as a rounded percent: 0.853 becomes 85%.
            AccuracyValue.text = string.Format("{0}%", Mathf.RoundToInt(_model.Accuracy * 100f));
            
            // Without penetration or an impact, all eight special-stat elements, including both
            // background panels, are hidden.
            bool hasSpecial = _model.Impact != null || _model.ArmorPenetration > 0;
            SpecialIcon.enabled = hasSpecial;
            SpecialChanceIcon.enabled = hasSpecial;
            SpecialLabel.enabled = hasSpecial;
            SpecialValue.enabled = hasSpecial;
            SpecialChanceValue.enabled = hasSpecial;
            SpecialChanceLabel.enabled = hasSpecial;
            StatsBg3.enabled = hasSpecial;
            StatsBg4.enabled = hasSpecial;

            if (hasSpecial)
            {
                // Penetration wins over any impact; its chance uses ArmorPenetrationChance, while
                // the impact branches use the impact's ApplyChance.
                if (_model.ArmorPenetration > 0)
                {
                    SpecialChanceValue.text = string.Format("{0}%", Mathf.RoundToInt(_model.ArmorPenetrationChance * 100f));
                    SpecialValue.text = _model.ArmorPenetration == 1 ? "I" : "II";
                    SpecialIcon.sprite = WeaponEffectPenetration;
                    SpecialLabel.text = _localizationService.Localize("weapon-info-penetration");
                }
                else if (_model.Impact.Type == EImpactType.ElementalDamage)
                {
                    SpecialChanceValue.text = string.Format("{0}%", Mathf.RoundToInt(_model.Impact.ApplyChance * 100f));
                    // Value times duration, truncated: 3 and 2.5 give 7.5, shown as 7.
                    SpecialValue.text = DamageUtil.DamageToString((int)(_model.Impact.Value * _model.Impact.Duration));                    
                    switch (_model.Impact.Element)
                    {
                        case ESpecialDamageType.Fire:
                            {
                                SpecialIcon.sprite = WeaponEffectFire; 
                                SpecialLabel.text = _localizationService.Localize("weapon-info-fire");
                            } break;
                        case ESpecialDamageType.Ice:
                            {
                                SpecialIcon.sprite = WeaponEffectIce;
                                SpecialLabel.text = _localizationService.Localize("weapon-info-ice");
                            } break;
                        case ESpecialDamageType.Poison:
                            {
                                SpecialIcon.sprite = WeaponEffectPoison;
                                SpecialLabel.text = _localizationService.Localize("weapon-info-poison");
                            } break;
                    }
                }
                else if (_model.Impact.Type == EImpactType.Stun)
                {
                    SpecialLabel.text = _localizationService.Localize("weapon-info-stun");
                    SpecialChanceValue.text = string.Format("{0}%", Mathf.RoundToInt(_model.Impact.ApplyChance * 100f));
                    // For stun, the value field shows the localized duration instead of a damage
                    // figure.
                    SpecialValue.text = _localizationService.Localize("duration", _model.Impact.Duration);
                    SpecialIcon.sprite = WeaponEffectStun;
                }
            }

            SellValue.text = string.Format("{0}", _model.SellValue);
        }

        private bool handleWeaponUpgraded(WeaponUpgradedEvent e)
        {
            // Both model and persistent are swapped, so the level text and the upgrade button
            // reflect the new state.
            if (_model != null && _model.Kind == e.NewModel.Kind)
            {
                _model = e.NewModel;
                _persistent = e.NewPersistent;
                
                Refresh();
            }
            return true;
        }
    }
}
