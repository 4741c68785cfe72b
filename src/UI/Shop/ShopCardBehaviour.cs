/*
 * Shows one shop item card. SetModel resets the card to its description view, builds the content
 * prefab that matches the item's catalog into ContentPanel, builds one price entry for each
 * recognised cost, and switches to the lock view when the player's level is below the item's
 * unlock level. The content component, an IShopCardContent, supplies the quality used for the
 * frame and the level shown in the lock text. Other code drives the card's state through
 * SetPurchaseProof, ShowDiscount and ShowLoading/HideLoading, and button clicks go out as
 * UiButtonPressedEvent carrying the item. A main-resources-changed event rebuilds the price
 * entries so their colouring follows the player's current gold, food and scrolls.
 */
namespace Assets.Scripts.UI.Shop
{
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    using Assets.Scripts.Factories;
    using Assets.Scripts.Interfaces;
    using Assets.Scripts.Managers;
    using Assets.Scripts.Models;
    using Assets.Scripts.Models.Enums;
    using Assets.Scripts.Services;
    using Assets.Scripts.Services.Events.Ui;
    using Assets.Scripts.Utility;

    public class ShopCardBehaviour : MonoBehaviour, IModelHolder
    {
        public GameObject CommonQualityStroke;
        public GameObject GoodQualityStroke;
        public GameObject InfoButton;

        [Space(10)]
        public GameObject DesctiptionPanel;
        public GameObject ContentPanel;
        
        public GameObject Discount;
        public Transform PriceDescContainer;
        public Transform PricePanel;
        public GameObject PriceHorizontalLayout;

        [Space(10)]
        public GameObject PurchasePanel;
        public Transform PricePurchaseContainer;

        public GameObject PurchaseProofPanel;
        public GameObject ProofGlow;
        public Text ProofText;
        public GameObject NotEnoughPanel;

        [Space(10)]
        public GameObject LoadingPanel;
        public Image LoadingImage;

        [Space(10)]
        public GameObject LockPanel;
        public Text UnlockLevelText;

        /// <summary>
        /// Set by SetModel and read by the price, affordability and click code, so SetModel has to
        /// run before any of them.
        /// </summary>
        private SellingItemModel _item;

        private SoundManager _soundManager;
        private EventService _eventService;
        private UiService _uiService;
        private LocalizationService _localizationService;
        /// <summary>
        /// Component of the content prefab most recently built by showContent. It is replaced on
        /// every SetModel call.
        /// </summary>
        private IShopCardContent _content;
        private SubscriptionHolder _subscriptions;
        private GameModelService _gameModelService;

        [Inject]
        public void Inject(
            SoundManager soundManager,
            EventService eventService,
            UiService uiService,
            LocalizationService localizationService,
            GameModelService gameModelService)
        {
            _soundManager = soundManager;
            _eventService = eventService;
            _uiService = uiService;
            _localizationService = localizationService;
            _gameModelService = gameModelService;

            // The holder registers the handler with the event service here. OnDestroy disposes it
            // together with the card.
            _subscriptions = new SubscriptionHolder (_eventService);
            _subscriptions.Subscribe<UIMainResourcesChangeEvent>(handleUIMainResourcesChange);
        }

        #region Unity lifecycle
        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }
        #endregion

        public void SetModel(object model)
        {
            _item = model as SellingItemModel;

            // Clears any lock, proof, not-enough or loading state a reused card kept from an
            // earlier model, then opens the plain description view with the discount badge and
            // info button hidden.
            hideAllPanels();
            DesctiptionPanel.SetActive(true);
            PriceDescContainer.gameObject.SetActive(true);
            Discount.SetActive(false);
            InfoButton.SetActive(false);

            // showContent has to come first because the lock branch below and showLock both read
            // _content.
            showContent();
            refreshPrice();

            // The comparison is strict: with UnlockLevel 5 the card is locked at player level 4
            // and unlocked at level 5. The lock text uses the content's GetUnlockLevel, not this
            // field.
            if (_item.UnlockLevel > _gameModelService.PlayerModel.Properties.Level)
            {
                showLock();
                _content.InitLock();
            }
        }

        /// <summary>
        /// Both click handlers play the same sound and send the card's GameObject and item. Only
        /// the "Info" or "Item" tag tells the receiver which button was pressed.
        /// </summary>
        public void HandleInfoButtonClick()
        {
            _soundManager.SoundPlayByType("Button_4");

            _eventService.SendMessage(new UiButtonPressedEvent("Info", gameObject, _item));
        }

        public void HandleBuyButtonClick()
        {
            _soundManager.SoundPlayByType("Button_4");

            _eventService.SendMessage(new UiButtonPressedEvent("Item", gameObject, _item));
        }

        /// <summary>
        /// Proof mode swaps the description panel for the purchase panel and moves the shared price
        /// panel into PricePurchaseContainer. The glow needs both proof and affordability. The
        /// proof and not-enough panels are chosen by affordability alone, so exactly one of them is
        /// active after this call, even when proof is false.
        /// </summary>
        public void SetPurchaseProof(bool proof)
        {
            DesctiptionPanel.SetActive(!proof);
            PurchasePanel.SetActive(proof);

            ProofGlow.SetActive(proof && EnoughResources());

            setPriceParent(proof ? PricePurchaseContainer : PriceDescContainer);

            PurchaseProofPanel.SetActive(EnoughResources());
            NotEnoughPanel.SetActive(!EnoughResources());
        }

        public void ShowDiscount()
        {
            Discount.SetActive(true);
        }

        /// <summary>
        /// A missing cost key means that resource is not charged, and keys other than AU, FD and SC
        /// are ignored. Example: Cost {AU:100, SC:2} with Gold 150 and Scrolls 1 gives false
        /// because of scrolls. An empty Cost gives true.
        /// </summary>
        public bool EnoughResources()
        {
            var modelProperties = _gameModelService.PlayerModel.Properties;

            return
                (!_item.Cost.ContainsKey ("AU") || _item.Cost["AU"] <= modelProperties.Gold) &&
                (!_item.Cost.ContainsKey ("FD") || _item.Cost["FD"] <= modelProperties.Food) &&
                (!_item.Cost.ContainsKey ("SC") || _item.Cost["SC"] <= modelProperties.Scrolls);
        }

        /// <summary>
        /// True after showLock and false after hideAllPanels. The flag is reset on each SetModel
        /// call.
        /// </summary>
        public bool IsLocked()
        {
            return LockPanel.active;
        }

        /// <summary>
        /// Hides the description, content and price and shows the spinning loader with the glow.
        /// HideLoading turns the same five objects back the other way.
        /// </summary>
        public void ShowLoading()
        {
            DesctiptionPanel.SetActive(false);
            ContentPanel.SetActive(false);
            PricePanel.gameObject.SetActive(false);
            LoadingPanel.SetActive(true);
            ProofGlow.SetActive(true);
        }

        public void HideLoading()
        {
            DesctiptionPanel.SetActive(true);
            ContentPanel.SetActive(true);
            PricePanel.gameObject.SetActive(true);
            LoadingPanel.SetActive(false);
            ProofGlow.SetActive(false);
        }

        private void showContent()
        {
            // A catalog other than the three below leaves prefabPath empty and ProofText as it
            // was.
            var prefabPath = string.Empty;
            
            switch (_item.Catalog)
            {
                case "Defenders":
                    prefabPath = "ShopDefender";
                    ProofText.text = _localizationService.Localize("shop-buy-hire");
                    break;
                case "Weapons":
                    prefabPath = "ShopWeapon";
                    ProofText.text = _localizationService.Localize("shop-buy-create");
                    break;
                case "Spells":
                    prefabPath = "ShopSpell";
                    ProofText.text = _localizationService.Localize("shop-buy-create");
                    break;
            }

            // The content prefab gets _item as its model and is placed at zero inside
            // ContentPanel.
            FactoryDescriptionBuilder bld = FactoryDescriptionBuilder
                .Object(EFactoryType.UI).Parent(ContentPanel).Model(_item).PositionStyle(EPositionSettings.OverridePosition).AtPosition(Vector3.zero)
                .Prefab("Shop\\" + prefabPath);

            // An earlier model's content is destroyed, so only the new one stays in the panel.
            foreach (Transform child in ContentPanel.transform)
                Destroy(child.gameObject);
            var contentGO = _uiService.Factory.Create(bld.Build());
            _content = contentGO.GetComponent<IShopCardContent>();

            // Good shows the good frame, every other quality the common one.
            if (_content.GetQuality() == EQuality.Good)
            {
                GoodQualityStroke.SetActive(true);
                CommonQualityStroke.SetActive(false);
            }
            else
            {
                GoodQualityStroke.SetActive(false);
                CommonQualityStroke.SetActive(true);
            }
        }

        /// <summary>
        /// Old entries are removed first so that repeated calls, including those from the resource
        /// event, don't stack entries. Each recognised cost is then shown in the Cost dictionary's
        /// enumeration order. Example: AU 100 with Gold 80 marks the gold entry as not enough,
        /// while Gold 100 does not, matching the &lt;= in EnoughResources.
        /// </summary>
        private void refreshPrice()
        {
            foreach (Transform child in PriceHorizontalLayout.transform)
                Destroy(child.gameObject);

            var playerProperties = _gameModelService.PlayerModel.Properties;

            foreach (var cost in _item.Cost)
            {
                switch (cost.Key)
                {
                    case "AU":
                        var goldResource = createResource(EShopResource.Gold, cost.Value);
                        if (playerProperties.Gold < cost.Value)
                            goldResource.SetNotEnoughResource(true);
                        break;
                    case "FD":
                        var foodResource = createResource(EShopResource.Food, cost.Value);
                        if (playerProperties.Food < cost.Value)
                            foodResource.SetNotEnoughResource(true);
                        break;
                    case "SC":
                        var scrollResource = createResource(EShopResource.Scrolls, cost.Value);
                        if (playerProperties.Scrolls < cost.Value)
                            scrollResource.SetNotEnoughResource(true);
                        break;
                }
            }
        }

        /// <summary>
        /// The locked view hides the price and both quality frames, and the unlock-level text is
        /// built from the content's level.
        /// </summary>
        private void showLock()
        {
            LockPanel.SetActive(true);
            PriceDescContainer.gameObject.SetActive(false);
            CommonQualityStroke.SetActive(false);
            GoodQualityStroke.SetActive(false);

            var unlockLevel = _content.GetUnlockLevel();
            UnlockLevelText.text = _localizationService.Localize("shop-unlock-level", unlockLevel);
        }

        /// <summary>
        /// PricePanel is a single object that moves between the two containers. Zeroing
        /// localPosition places it at the new parent's origin instead of keeping its old offset.
        /// </summary>
        private void setPriceParent(Transform priceParent)
        {
            PricePanel.SetParent(priceParent);
            PricePanel.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Builds one ShopResource prefab under PriceHorizontalLayout and sets its icon and amount.
        /// The caller applies the not-enough colour.
        /// </summary>
        private ShopResourceBehaviour createResource(EShopResource type, int value)
        {
            FactoryDescriptionBuilder bld = FactoryDescriptionBuilder
                .Object(EFactoryType.UI).Parent(PriceHorizontalLayout).PositionStyle(EPositionSettings.OverridePosition).AtPosition(Vector3.zero)
                .Prefab("Shop\\ShopResource");

            var resourceGO = _uiService.Factory.Create(bld.Build());
            var resource = resourceGO.GetComponent<ShopResourceBehaviour>();

            resource.SetResource(type, value);

            return resource;
        }

        /// <summary>
        /// PurchasePanel and ContentPanel are left untouched. SetModel and the other methods set
        /// them.
        /// </summary>
        private void hideAllPanels()
        {
            DesctiptionPanel.SetActive(false);
            PurchaseProofPanel.SetActive(false);
            LockPanel.SetActive(false);
            NotEnoughPanel.SetActive(false);
            LoadingPanel.SetActive(false);
        }

        private void Update()
        {
            // The loader spins at 70 degrees per second around z. Unscaled delta time keeps it
            // turning even when Time.timeScale is 0.
            if (LoadingPanel.activeSelf)
                LoadingImage.transform.Rotate(Vector3.forward * 70f * Time.unscaledDeltaTime);
        }

        private bool handleUIMainResourcesChange(UIMainResourcesChangeEvent e)
        {
            refreshPrice();

            return true;
        }
    }
}
