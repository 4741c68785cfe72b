/*
 * Shows one resources-shop bundle as a card. Its title, count, icon, glow and price come from the
 * ResourcesShopItemModel given to SetModel, and a LocalizedPrice passed to SetLocalizedPrice
 * overrides the price line. A buy tap is published as a UiButtonPressedEvent tagged ResourcesItem,
 * carrying the card object and its model. The page answers by checking EnoughResources and, while
 * a purchase waits, by toggling the loading panel. A UIMainResourcesChangeEvent subscription made
 * in Inject redraws the price, so a scroll cost's color follows the player's balance.
 */
using System;
using Assets.Scripts.Models;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.Shop
{
    /// <summary>
    ///  Представляет карточку с элементом магазина.
    /// </summary>
    public class ResourcesShopCardBehaviour : MonoBehaviour, IModelHolder
    {
        #region fields
        [Space(10)]
        public GameObject Discount;
        public Text TitleText;
        public Text CountText;
        public Text CostText;
        public Image Icon;
        public Image CostScrollsImage;
        public Image CostRealImage;
        public Image GoldGlowImage;
        public Image VioletGlowImage;
        public Sprite[] Icons;
        /// <summary>
        /// Tints for model prices: a scroll cost uses NotEnoughColor when the balance is short, and
        /// a real-money cost always uses NormalColor.
        /// </summary>
        public Color NormalColor;
        public Color NotEnoughColor;
        [Space(10)]
        public GameObject LoadingPanel;
        public Image LoadingImage;
        private ResourcesShopItemModel _item;
        private LocalizedPrice _localizedPrice;
        #endregion
        #region private fields
        private EventService _eventService;
        private LocalizationService _localizationService;
        private GameModelService _gameModelService;
        private SubscriptionHolder _subscriptions;
        #endregion
        #region lifecycle
        [Inject]
        public void Inject(
            EventService eventService,
            LocalizationService localizationService,
            GameModelService gameModelService
            )
        {
            _eventService = eventService;
            _localizationService = localizationService;
            _gameModelService = gameModelService;
            _subscriptions = new SubscriptionHolder(_eventService);
            // The subscription lives until OnDestroy disposes it, so the card must be injected
            // before it can be destroyed.
            _subscriptions.Subscribe<UIMainResourcesChangeEvent>(handleUIMainResourcesChange);    
        }
        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }
        #endregion
        #region IModelHolder members
        public void SetModel(object model)
        {
            // Resets the card for the new model: the loading panel and the discount badge are
            // hidden before the content is redrawn.
            _item = model as ResourcesShopItemModel;
            hideAllPanels();
            Discount.SetActive(false);
            showContent();
            // The model price is shown first (an earlier model's localized price is dropped); a
            // localized price set later with SetLocalizedPrice replaces it.
            _localizedPrice = null;
            refreshPrice();
        }
        #endregion

        public void SetLocalizedPrice(LocalizedPrice price)
        {
            _localizedPrice = price;
            refreshPrice();
        }
        public void HandleBuyButtonClick()
        {
            // The page's handler matches on this tag, reads this component from the game object
            // and casts the data back to the item.
            _eventService.SendMessage(new UiButtonPressedEvent("ResourcesItem", gameObject, _item));
        }
        public void ShowDiscount()
        {
            Discount.SetActive(true);
        }
        /// <summary>
        /// A scroll cost needs a balance at least equal to the count: 3 scrolls buy a 3-scroll
        /// bundle but not a 4-scroll one. A real-money cost always passes, and any other cost type
        /// fails.
        /// </summary>
        public bool EnoughResources()
        {
            switch (_item.Cost.Type)
            {
                case EShopCurrencyType.SC:
                    return _gameModelService.PlayerModel.Properties.Scrolls >= _item.Cost.Count;
                case EShopCurrencyType.RM:
                    return true;
            }
            return false;
        }
        #region methods
        public void ShowLoading()
        {
            LoadingPanel.SetActive(true);
        }
        public void HideLoading()
        {
            LoadingPanel.SetActive(false);
        }      
        private void showContent()
        {
            // The gold glow marks bundles that give AU and the violet glow marks bundles that give
            // SC; other value types show neither.
            GoldGlowImage.gameObject.SetActive(_item.Value.Type == EShopCurrencyType.AU);
            VioletGlowImage.gameObject.SetActive(_item.Value.Type == EShopCurrencyType.SC);
            showIcon();
            TitleText.text = _localizationService.Localize("bundle-title-" + _item.Id);
            // A count of zero or less leaves the count text empty.
            CountText.text = _item.Value.Count > 0 ? _item.Value.Count.ToString() : string.Empty;
        }
        private void showIcon()
        {
            // The sprite whose name equals the item Id is used at twice its rect size, so 64x32
            // becomes 128x64. If no sprite matches, the current sprite stays; if several match,
            // the last one wins.
            foreach (var icon in Icons)
            {
                if (icon.name == _item.Id)
                {
                    Icon.sprite = icon;
                    Icon.rectTransform.sizeDelta = new Vector2(Icon.sprite.rect.size.x * 2, Icon.sprite.rect.size.y * 2);
                }
            }
        }

        private void refreshPrice()
        {
            // A localized price wins over the model cost and hides the scroll icon. A RUB price
            // shows only the number beside the real-money icon, while other currencies append
            // their code, for example 4.99 USD, with no icon; the text color is left unchanged.
            if (_localizedPrice != null)
            {
                CostScrollsImage.gameObject.SetActive(false);
                if (_localizedPrice.CurrencyCode == "RUB")
                {
                    CostText.text = _localizedPrice.Price.ToString();
                    CostRealImage.gameObject.SetActive(true);
                }
                else
                {
                    CostText.text = string.Format("{0} {1}", _localizedPrice.Price, _localizedPrice.CurrencyCode);
                    CostRealImage.gameObject.SetActive(false);
                }
            }
            else
            {
                // Cost types other than SC and RM leave the icons and the color as they were and
                // only set the text.
                switch (_item.Cost.Type)
                {
                    case EShopCurrencyType.SC:
                        CostScrollsImage.gameObject.SetActive(true);
                        CostRealImage.gameObject.SetActive(false);
                        CostText.color = _gameModelService.PlayerModel.Properties.Scrolls >= _item.Cost.Count
                            ? NormalColor
                            : NotEnoughColor;
                        break;
                    case EShopCurrencyType.RM:
                        CostScrollsImage.gameObject.SetActive(false);
                        CostRealImage.gameObject.SetActive(true);
                        CostText.color = NormalColor;
                        break;
                }
                CostText.text = _item.Cost.Count.ToString();
            }
        }
        private void hideAllPanels()
        {
            LoadingPanel.SetActive(false);
        }
        #endregion
        #region callback handlers

        private bool handleUIMainResourcesChange(UIMainResourcesChangeEvent e)
        {
            refreshPrice();
            return true;
        }
        #endregion

        void Update()
        {
            if (LoadingPanel.activeSelf)
            {
                // Turns the spinner by 70 degrees per second of unscaled time, so it keeps turning
                // while Time.timeScale is zero.
                LoadingImage.transform.Rotate(Vector3.forward * 70f * Time.unscaledDeltaTime);
           }
        }
    }
}
