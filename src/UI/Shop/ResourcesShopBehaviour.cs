/*
 * Runs the resources shop page: two catalog tabs whose cards are built from ResourcesShopContent,
 * labels with the player's gold, food and scrolls, and purchase requests sent to ShopManager. Tab
 * changes arrive as UiActiveFlagButtonChangedEvent, and card taps arrive as UiButtonPressedEvent
 * tagged ResourcesItem, through subscriptions made in Inject. A tap on an affordable card calls
 * ShopManager.ResourcesPurchase, and its callback purchaseResult either applies a success at once
 * or marks it for updateWaiting to apply when the feedback timer expires. The timers, the pending
 * item and the pending card are shared by purchaseResult, updateWaiting and the input handlers,
 * which ignore input while the limit timer exists.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Factories;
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
    /// Реализует поведение страницы магазина "Ресурсы".
    /// </summary>
    public class ResourcesShopBehaviour : BackstackHandlerBehaviour
    {
        // ReSharper disable once InconsistentNaming
        private const int RESOURCES_TAB_INDEX = 0;
        // ReSharper disable once InconsistentNaming
        private const int SCROLLS_TAB_INDEX = 1;
        // ReSharper disable once InconsistentNaming
        private const float WAITING_FEEDBACK_TIME = 1.3f;
        /// <summary>
        /// Length of the limit timer: when it expires, updateWaiting ends the wait whether or not a
        /// reply came. The shorter WAITING_FEEDBACK_TIME sets the feedback timer, and a success
        /// reported before that timer expires is held back until it does.
        /// </summary>
        private const float LIMIT_WAITING_FEEDBACK_TIME = 5f;
        #region components
        /// <summary>
        /// Список каталогов с различным контентом.
        /// </summary>
        public GameObject[] Catalogs;
        /// <summary>
        /// Панель для ввода ключа.
        /// </summary>
        public GameObject ImportPanel;
        /// <summary>
        /// Контроллер для скроллинга контента магазина.
        /// </summary>
        public ScrollRect ScrollCatalog;
        /// <summary>
        /// Заголовок страницы.
        /// </summary>
        public Text Title;
        /// <summary>
        /// Описание страницы.
        /// </summary>
        public Text Description;
        public Text Import;
        public Text ImportTimer;
        public Text Gold;
        public Text Food;
        public Text Scrolls;
        public GameObject WaitingFeedbackMarker;
        public FlagButtonGroupBehaviour FlagButtonGroup;
        #endregion
        #region private fields
        private EventService _eventService;
        private UiService _uiService;
        private ShopManager _shopManager;
        private LocalizationService _localizationService;
        private GameModelService _gameModelService;
        private TimeService _timeService;
        /// <summary>
        /// Card awaiting a confirming tap. Background taps, tab changes and failed purchases clear
        /// it through cancelPurchaseProofCard.
        /// </summary>
        private GameObject _purchaseProofCard;
        private ResourcesShopItemModel _buyingItem;
        private ResourcesShopCardBehaviour _buyingCard;
        /// <summary>
        /// Set when a success reply arrives while _waitingTimer still runs, so that updateWaiting
        /// applies the purchase when that timer expires.
        /// </summary>
        private bool _wasBuyedItem;
        private SubscriptionHolder _subscriptions;
        /// <summary>
        /// Starts at -1, which matches no tab, so the first tab event is never ignored as a repeat.
        /// </summary>
        private int _showingCatalogIndex = -1;
        private GameTimer _waitingTimer;
        /// <summary>
        /// The presence of this timer alone means the page is waiting: isWaiting tests only this
        /// field, startWaiting sets it and stopWaiting clears it.
        /// </summary>
        private GameTimer _waitingLimitTimer;
        private ResourcesShopContent _resourcesShopContent;
        #endregion
        /// <summary>
        /// Zenject calls this with the services before Start uses them. It subscribes to tab and
        /// button events through a SubscriptionHolder, which handleDestroy disposes, then empties
        /// the description and hides the import panel.
        /// </summary>
        [Inject]
        public void Inject(
            EventService eventService,
            UiService uiService,
            ShopManager shopManager,
            LocalizationService localizationService,
            GameModelService gameModelService,
            TimeService timeService)
        {
            _eventService = eventService;
            _uiService = uiService;
            _shopManager = shopManager;
            _localizationService = localizationService;
            _gameModelService = gameModelService;
            _timeService = timeService;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<UiActiveFlagButtonChangedEvent>(handleActiveFlagButtonChangedEvent);
            _subscriptions.Subscribe<UiButtonPressedEvent>(handleButtonPressedEvent);

            Description.text = string.Empty;
            ImportPanel.SetActive(false);
        }
        public void Start()
        {
            // Takes the shop content already held by GameModelService, which relies on Inject
            // having set _gameModelService.
            initialize(_gameModelService.ResourcesShopContent);
        }        
        public void HandleBackButtonClick()
        {
            // Back and background taps are ignored during a wait, so the page and the pending card
            // stay until the wait ends.
            if (isWaiting())
            {
                return;
            }
            _uiService.PopBackstack();
        }
        public void HandleBackgroundClick()
        {
            if (isWaiting())
            {
                return;
            }
            cancelPurchaseProofCard();
        }
        protected override void handleDestroy()
        {
            _subscriptions.Dispose();
        }
        #region private methods
        /// <summary>
        /// Stores the content first, because showCatalog reads its bundle lists, then opens the
        /// resources tab and fills the currency labels.
        /// </summary>
        private void initialize(ResourcesShopContent content)
        {
            _resourcesShopContent = content;
            showCatalog(RESOURCES_TAB_INDEX);
            showResources();
        }
        private void showResources()
        {
            // Only copies the current player values into the labels and changes no balance.
            var playerProps = _gameModelService.PlayerModel.Properties;
            Gold.text = playerProps.Gold.ToString();
            Food.text = playerProps.Food.ToString();
            Scrolls.text = playerProps.Scrolls.ToString();
        }
        /// <summary>
        /// Cards for a tab are created only while its catalog object has no children, so returning
        /// to a tab reuses the cards made before. Passing clear destroys them first and forces a
        /// rebuild.
        /// </summary>
        private void showCatalog(int catalogIndex, bool clear = false)
        {
            _showingCatalogIndex = catalogIndex;
            for (var i = 0; i < Catalogs.Length; i++)
            {
                Catalogs[i].SetActive(i == catalogIndex);
            }
            var catalog = Catalogs[catalogIndex];
            ScrollCatalog.content = catalog.GetComponent<RectTransform>();

            switch (catalogIndex)
            {
                case RESOURCES_TAB_INDEX:
                    Description.text = _localizationService.Localize("resources-shop-resources");
                    break;
                case SCROLLS_TAB_INDEX:
                    Description.text = _localizationService.Localize("resources-shop-scrolls");
                    break;
            }

            if (clear)
            {
                // DestroyImmediate removes the child at once, so childCount drops on each pass; a
                // deferred Destroy would leave the count unchanged and the loop would not end.
                while (catalog.transform.childCount > 0)
                {
                    DestroyImmediate(catalog.transform.GetChild(0).gameObject);
                }
            }

            if (catalog.transform.childCount <= 0)
            {
                var player = _gameModelService.PlayerModel;

                // Stays empty for an index outside both tabs, so no cards are made for it.
                var sellingItems = new List<ResourcesShopItemModel>();
                switch (catalogIndex)
                {
                    case RESOURCES_TAB_INDEX:
                        sellingItems = _resourcesShopContent.VirtualBundles;
                        break;
                    case SCROLLS_TAB_INDEX:
                        sellingItems = _resourcesShopContent.RealBundles;
                        break;
                }

                foreach (var item in sellingItems)
                {
                    var fd = FactoryDescriptionBuilder.Object(EFactoryType.UI).
                            Parent(catalog).
                            Model(item).
                            Prefab("Shop\\ResourcesShopCard").
                            Build();
                    var go = _uiService.Factory.Create(fd);
                    LocalizedPrice localizedPrice;
                    // Items with no entry under their Id keep the price taken from the card's
                    // model.
                    if (_resourcesShopContent.LocalizedPrices.TryGetValue(item.Id, out localizedPrice))
                    {
                        go.GetComponent<ResourcesShopCardBehaviour>().SetLocalizedPrice(localizedPrice);
                    }
                }

                
            }
        }
        #region callback handlers
        private bool handleActiveFlagButtonChangedEvent(UiActiveFlagButtonChangedEvent e)
        {
            // A repeat of the tab already shown, or any change during a wait, is swallowed.
            // Otherwise the tab switches and any confirming card is dropped.
            if (_showingCatalogIndex == e.Index || isWaiting())
            {
                return true;
            }
            showCatalog(e.Index);
            cancelPurchaseProofCard();
            return true;
        }
        private bool handleButtonPressedEvent(UiButtonPressedEvent e)
        {
            if (isWaiting())
            {
                return true;
            }
            // Cards report their model in e.Data. A card that cannot be afforded is ignored with
            // no feedback: that is a scroll cost above the balance, or a cost type other than
            // scrolls or real money.
            if (e.Tag == "ResourcesItem")
            {
                var buyingCard = e.ButtonGameObject.GetComponent<ResourcesShopCardBehaviour>();
                var enoughResources = buyingCard.EnoughResources();
                if (enoughResources)
                {
                    buyItem(e.Data as ResourcesShopItemModel, buyingCard);                    
                }
            }
            return true;
        }
        #endregion
        private void setPurchaseProofCard(GameObject card)
        {
            if (card != null)
            {
                _purchaseProofCard = card;
            }
        }
        private void cancelPurchaseProofCard()
        {
            if (_purchaseProofCard != null)
            {
                _purchaseProofCard = null;
            }
        }
        private void buyItem(ResourcesShopItemModel item, ResourcesShopCardBehaviour buyingCard)
        {
            // The item and card are kept for purchaseResult. That callback treats a null error
            // string as success.
            _buyingItem = item;
            _buyingCard = buyingCard;
            _shopManager.ResourcesPurchase(item, purchaseResult);
        }
        private void purchaseResult(string error)
        {
            // A success with an item still pending is only marked while the feedback timer runs,
            // and is applied with the wait closed when there is no timer. A failure, or a reply
            // after stopWaiting has cleared _buyingItem, only drops the confirming card and the
            // item.
            if (error == null && _buyingItem != null)
            {
                if (_waitingTimer != null)
                {
                    _wasBuyedItem = true;
                }
                else
                {
                    purchase();
                    stopWaiting();
                }
            }
            else
            {
                cancelPurchaseProofCard();
                _buyingItem = null;
            }
        }
        private void startWaiting()
        {
            // Clears the success mark, shows the card spinner, locks the tabs and starts both
            // timers. From here isWaiting is true.
            _wasBuyedItem = false;
            if (_buyingCard != null)
            {
                _buyingCard.ShowLoading();
            }
            FlagButtonGroup.SetClickability(false);
            _waitingTimer = new GameTimer(_timeService, WAITING_FEEDBACK_TIME, true);
            _waitingLimitTimer = new GameTimer(_timeService, LIMIT_WAITING_FEEDBACK_TIME, true);
        }
        private void stopWaiting()
        {
            // Dropping both timers ends isWaiting. The method then unlocks the tabs and hides the
            // spinner of the pending card, if there is one.
            _waitingTimer = null;
            _waitingLimitTimer = null;
            _buyingItem = null;
            FlagButtonGroup.SetClickability(true);
            if (_buyingCard != null)
            {
                _buyingCard.HideLoading();
                _buyingCard = null;
            }
        }
        private void purchase()
        {
            showResources();
            _buyingItem = null;
            _wasBuyedItem = false;
        }
        private bool isWaiting()
        {
            return _waitingLimitTimer != null;
        }
        private void updateWaiting()
        {
            // Worked case with limits of 1.3 and 5: a success at 0.8 is marked and applied when
            // the feedback timer expires at 1.3. A success at 2.0 comes after _waitingTimer was
            // dropped, so purchaseResult applies it at once. With no reply by 5.0 the wait ends
            // and _buyingItem is cleared, so a later success goes down the failure path.
            if (_waitingLimitTimer.Update())
            {
                stopWaiting();
            }
            else
            {
                if (_waitingTimer != null && _waitingTimer.Update())
                {
                    if (_wasBuyedItem && _buyingItem != null)
                    {
                        purchase();
                        stopWaiting();
                    }
                    else
                    {
                        _waitingTimer = null;
                    }
                }
            }

        }
        /// <summary>
        /// The timers advance only through this per-frame call, and only while waiting.
        /// </summary>
        void Update()
        {
            if (isWaiting())
            {
                updateWaiting();
            }
        }
        #endregion
    }
}
