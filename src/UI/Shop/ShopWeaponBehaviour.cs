/*
 * Fills a weapon card's content from the level-1 WeaponModel of the item's kind. It shows the
 * weapon sprite at twice its pixel size, one range cell per child of RangePanel, the damage text,
 * and a special-damage badge for armor penetration or an impact. Inject hides the badge, so it
 * appears only when showSpecialDamage turns it on. InitLock hides the damage panel for the locked
 * view.
 */
namespace Assets.Scripts.UI.Shop
{
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    using Assets.Scripts.Factories;
    using Assets.Scripts.Interfaces;
    using Assets.Scripts.Models;
    using Assets.Scripts.Models.Enums;
    using Assets.Scripts.Services;
    using Assets.Scripts.Utility;

    public class ShopWeaponBehaviour : BackstackHandlerBehaviour, IModelHolder, IShopCardContent
    {
        public Image WeaponImage;
        public GameObject RangePanel;
        public GameObject DamagePanel;
        public GameObject SpecialDamagePanel;
        public Image SpecialDamageIcon;
        public Text DamageText;
        public Text SpecialDamageText;

        [Space(10)]
        public Sprite ActiveRange;
        public Sprite HalfRange;
        public Sprite UnactiveRange;

        [Space(10)]
        public Sprite WeaponEffectFire;
        public Sprite WeaponEffectIce;
        public Sprite WeaponEffectPoison;
        public Sprite WeaponEffectStun;
        public Sprite WeaponEffectPenetration;

        private SpriteCache _spriteCache;
        private BalanceService _balanceService;
        private LocalizationService _localizationService;
        private WeaponModel _weaponModel;

        [Inject]
        public void Inject(SpriteCache spriteCache, BalanceService balanceService, LocalizationService localizationService)
        {
            _spriteCache = spriteCache;
            _balanceService = balanceService;
            _localizationService = localizationService;

            // Inject runs when the object is created, before SetModel, so the badge starts hidden
            // for weapons without special damage.
            SpecialDamagePanel.SetActive(false);
        }

        public void SetModel(object model)
        {
            var item = model as SellingItemModel;
            _weaponModel = _balanceService.GetWeaponModel(item.Kind, 1);                        

            showWeaponDescription(_weaponModel);
        }

        public EQuality GetQuality()
        {
            return _weaponModel.Quality;
        }

        public int GetUnlockLevel()
        {
            return _weaponModel.PlayerLevel;
        }

        public void InitLock()
        {
            DamagePanel.SetActive (false);
        }

        private void showWeaponDescription(WeaponModel weapon)
        {
            WeaponImage.sprite = _spriteCache.GetSprite("Weapons/" + weapon.Kind);

            // Doubling the sprite rect sets the size: a 32×16 sprite gives a 64×32 image. With no
            // sprite found, the size is left as it was and a warning is logged.
            if (WeaponImage.sprite != null)
                WeaponImage.rectTransform.sizeDelta = new Vector2(WeaponImage.sprite.rect.size.x * 2, WeaponImage.sprite.rect.size.y * 2);
            else
                LogUtil.Warning("Missed weapon sprite for {0}", weapon.Kind);

            // Child i of RangePanel shows weapon.Range[i], so Range needs at least as many entries
            // as there are children. Each cell image is the child's first child: 0 shows unactive,
            // 1 half and 2 active. Any other value keeps the cell's previous sprite.
            for (int i = 0; i < RangePanel.transform.childCount; i++)
            {
                var rangeCell = RangePanel.transform.GetChild(i).GetChild(0).GetComponent<Image>();

                switch (weapon.Range[i])
                {
                    case 0:
                        rangeCell.sprite = UnactiveRange;
                        break;
                    case 1:
                        rangeCell.sprite = HalfRange;
                        break;
                    case 2:
                        rangeCell.sprite = ActiveRange;
                        break;
                }

                rangeCell.SetNativeSize();
            }

            DamageText.text = DamageUtil.DamageToString(weapon.Damage);

            // An impact or a positive penetration turns the badge on, and showSpecialDamage then
            // picks one effect to show.
            if (weapon.Impact != null || weapon.ArmorPenetration > 0)
                showSpecialDamage(weapon);
        }

        private void showSpecialDamage(WeaponModel weapon)
        {
            SpecialDamagePanel.SetActive(true);

            // Penetration takes priority over any impact. A value of 1 shows "I" and any higher
            // value shows "II".
            if (weapon.ArmorPenetration > 0)
            {
                SpecialDamageText.text = weapon.ArmorPenetration == 1 ? "I" : "II";
                SpecialDamageIcon.sprite = WeaponEffectPenetration;
            }
            else if (weapon.Impact.Type == EImpactType.ElementalDamage)
            {
                // Elemental damage is shown as its total, Value times Duration cast to int: Value
                // 4 with Duration 3 shows 12.
                SpecialDamageText.text = DamageUtil.DamageToString((int)(weapon.Impact.Value * weapon.Impact.Duration));

                // Elements other than these three keep the icon the badge already had.
                switch (weapon.Impact.Element)
                {
                    case ESpecialDamageType.Fire:
                        SpecialDamageIcon.sprite = WeaponEffectFire;
                        break;
                    case ESpecialDamageType.Ice:
                        SpecialDamageIcon.sprite = WeaponEffectIce;
                        break;
                    case ESpecialDamageType.Poison:
                        SpecialDamageIcon.sprite = WeaponEffectPoison;
                        break;
                }
            }
            else if (weapon.Impact.Type == EImpactType.Stun)
            {
                SpecialDamageText.text = _localizationService.Localize("duration", weapon.Impact.Duration);
                SpecialDamageIcon.sprite = WeaponEffectStun;
            }
        }
    }
}
