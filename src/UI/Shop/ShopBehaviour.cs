/*
 * Runs the main shop page, with defenders, weapons and magic tabs built from ShopContent that list
 * only the kinds the player does not own yet. Buying takes two taps on the same unlocked card. The
 * first tap marks the card; the second, if the card is affordable, calls ShopManager.Purchase. Its
 * callback purchaseResult shares the waiting state with updateWaiting, which Update drives each
 * frame. A completed purchase subtracts the costs from the player model, publishes the new
 * balances and hides the bought card. Each time a tab is shown, a tutorial trigger follows at the
 * end of the frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Server;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.Shop
{
    /// <summary>
    /// Реализует поведение страницы магазина.
    /// </summary>
    public class ShopBehaviour : BackstackHandlerBehaviour
    {
        // ReSharper disable once InconsistentNaming
        private const int DEFENDERS_TAB_INDEX = 0;
        // ReSharper disable once InconsistentNaming
        private const int WEAPONS_TAB_INDEX = 1;
        // ReSharper disable once InconsistentNaming
        private const int MAGIC_TAB_INDEX = 2;
        // ReSharper disable once InconsistentNaming
        private const float WAITING_FEEDBACK_TIME = 1.3f;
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
        private ShopContent _shopContent;
        /// <summary>
        /// Card marked by a first tap and awaiting the confirming second tap; null when no card is
        /// marked.
        /// </summary>
        private GameObject _purchaseProofCard;
        private SellingItemModel _buyingItem;
        private ShopCardBehaviour _buyingCard;
        /// <summary>
        /// Set when a success arrives while the feedback timer still runs, so that updateWaiting
        /// applies the purchase when the timer expires.
        /// </summary>
        private bool _wasBuyedItem;
        private SubscriptionHolder _subscriptions;
        /// <summary>
        /// Starts at -1, which matches no tab, so the first tab event is never treated as a repeat.
        /// </summary>
        private int _showingCatalogIndex = -1;
        /// <summary>
        /// Started by startWaiting for WAITING_FEEDBACK_TIME and set to null once it expires; after
        /// that, purchaseResult applies replies directly.
        /// </summary>
        private GameTimer _waitingTimer;
        /// <summary>
        /// The only flag behind isWaiting, which the input handlers, purchaseResult and Update all
        /// test.
        /// </summary>
        private bool _purchaseInProgress;
        #endregion
        /// <summary>
        /// Zenject calls this before Start. It subscribes to tab and button events through a
        /// SubscriptionHolder, which handleDestroy disposes, then empties the description and hides
        /// the import panel.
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
            // Until initialize stores this content, tab events are ignored.
            initialize(_gameModelService.ShopContent);
        }        
        public void HandleBackButtonClick()
        {
            if (isWaiting())
            {
                return;
            }
            _uiService.PopBackstack();
            // The Town tutorial trigger is sent after the page has been popped.
            _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.Town));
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
        private void handleLoadedShop(string error, ShopContent shopContent)
        {
            // Under Unity's overloaded equality, this == null holds once the component is
            // destroyed, so a load that ends after the page is gone, or one that failed, changes
            // nothing.
            if (this == null || error != null)
            {
                return;
            }
            initialize(shopContent);
        }
        private void initialize(ShopContent shopContent)
        {
            _shopContent = shopContent;
            showCatalog(DEFENDERS_TAB_INDEX);
            showResources();
        }
        /// <summary>
        /// Cost entries are keyed by currency code: AU comes off gold, FD off food and SC off
        /// scrolls, and each subtraction is followed by an event carrying only that balance; other
        /// keys are skipped. For example, a cost of AU 100 and SC 2 against 250 gold and 5 scrolls
        /// leaves 150 and 3 and sends two events.
        /// </summary>
        private void pickUpResources(SellingItemModel item)
        {
            var playerProps = _gameModelService.PlayerModel.Properties;
            foreach (var cost in item.Cost)
            {
                switch (cost.Key)
                {
                    case "AU":
                        playerProps.Gold -= cost.Value;
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(gold: playerProps.Gold));
                        break;
                    case "FD":
                        playerProps.Food -= cost.Value;
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(food: playerProps.Food));
                        break;
                    case "SC":
                        playerProps.Scrolls -= cost.Value;
                        _eventService.SendMessage(new UIMainResourcesChangeEvent(scrolls: playerProps.Scrolls));
                        break;
                }
            }
        }
        private void showResources()
        {
            var playerProps = _gameModelService.PlayerModel.Properties;
            Gold.text = playerProps.Gold.ToString();
            Food.text = playerProps.Food.ToString();
            Scrolls.text = playerProps.Scrolls.ToString();
        }
        /// <summary>
        /// Cards for a tab are built once, while its catalog is empty; clear forces a rebuild.
        /// DestroyImmediate drops childCount at once, which lets the removal loop end.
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

            if (clear)
            {
                while (catalog.transform.childCount > 0)
                {
                    DestroyImmediate(catalog.transform.GetChild(0).gameObject);
                }
            }

            // Ownership is checked only when cards are built, so an item bought later stays behind
            // as a hidden card instead of being filtered out.
            if (catalog.transform.childCount <= 0)
            {
                var sellingItems = new List<SellingItemModel>();
                var player = _gameModelService.PlayerModel;
                switch (catalogIndex)
                {
                    case DEFENDERS_TAB_INDEX:
                        foreach (var defender in _shopContent.Defenders)
                        {
                            // An item is offered only if the player holds no defender of the same
                            // Kind. Weapons and spells are filtered the same way by Kind.
                            var persistentDefender = player.Defenders.FirstOrDefault(d => d.Kind == defender.Kind);
                            if (persistentDefender == null)
                            {
                                sellingItems.Add(defender);
                            }
                        }
                        break;
                    case WEAPONS_TAB_INDEX:
                        foreach (var weapon in _shopContent.Weapons)
                        {
                            if (!player.Weapons.Where(w => w.Kind == weapon.Kind).Any())
                            {
                                sellingItems.Add(weapon);
                            }
                        }
                        break;
                    case MAGIC_TAB_INDEX:
                        foreach (var spell in _shopContent.Spells)
                        {
                            var persistentSpell = player.Spells.FirstOrDefault(s => s.Kind == spell.Kind);
                            if (persistentSpell == null)
                            {
                                sellingItems.Add(spell);
                            }
                        }
                        break;
                }
                var isFirstCard = true;
                foreach (var item in sellingItems)
                {
                    var fd = FactoryDescriptionBuilder.Object(EFactoryType.UI).
                            Parent(catalog).
                            Model(item).
                            Prefab("Shop\\ShopCard").
                            Build();
                    var go = _uiService.Factory.Create(fd);
                    // Only the first card built, on whichever tab, is renamed; the rest keep the
                    // name the factory gave them.
                    if (isFirstCard)
                    {
                        isFirstCard = false;
                        go.name = "CampDefenderSlot"; // для туториала
                    }
                }
            }

            var description = string.Empty;
            switch (catalogIndex)
            {
                case DEFENDERS_TAB_INDEX:
                    description = "shop-hire-defender";
                    break;
                case WEAPONS_TAB_INDEX:
                    description = "shop-create-weapon";
                    break;
                case MAGIC_TAB_INDEX:
                    description = "shop-create-spell";
                    break;
            }
            Description.text = _localizationService.Localize(description);

            // Started on every call, including returns to a tab whose cards already exist, so each
            // tab switch sends its trigger.
            StartCoroutine(sendingMessage(catalogIndex));
        }
        #region callback handlers
        private bool handleActiveFlagButtonChangedEvent(UiActiveFlagButtonChangedEvent e)
        {
            // Tab events are dropped when that tab is already shown, before the content has
            // loaded, or during a purchase.
            if (_showingCatalogIndex == e.Index || _shopContent == null || isWaiting())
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
            // Because && short-circuits, IsLocked is called only for events tagged Item. Events
            // from objects without a ShopCardBehaviour, where card is null, are never
            // dereferenced.
            var card = e.ButtonGameObject.GetComponent<ShopCardBehaviour>();
            if (e.Tag == "Item" && !card.IsLocked())
            {
                // Two-tap flow: tapping A marks A, and tapping A again buys it if it is
                // affordable. Tapping B instead only unmarks A, and B then needs its own first
                // tap.
                if (_purchaseProofCard == null)
                {
                    setPurchaseProofCard(e.ButtonGameObject);
                }
                else
                {
                    var buyingCard = _purchaseProofCard.GetComponent<ShopCardBehaviour>();
                    // Affordability is read before cancelPurchaseProofCard clears the field.
                    // Because the tapped object must equal the marked one, e.Data is that card's
                    // item.
                    var enoughResources = e.ButtonGameObject == _purchaseProofCard && buyingCard.EnoughResources();
                    cancelPurchaseProofCard();
                    if (enoughResources)
                    {
                        buyItem(e.Data as SellingItemModel, buyingCard);                    
                    }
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
                _purchaseProofCard.GetComponent<ShopCardBehaviour>().SetPurchaseProof(true);
            }
        }
        private void cancelPurchaseProofCard()
        {
            if (_purchaseProofCard != null)
            {
                _purchaseProofCard.GetComponent<ShopCardBehaviour>().SetPurchaseProof(false);
                _purchaseProofCard = null;
            }
        }
        private void buyItem(SellingItemModel item, ShopCardBehaviour buyingCard)
        {
            _buyingItem = item;
            _buyingCard = buyingCard;
            // Waiting starts before the request is sent, because purchaseResult ignores replies when
            // not waiting and a reply may come inside Purchase.
            startWaiting();
            _shopManager.Purchase(item, purchaseResult);
        }
        private void purchaseResult(string error)
        {
            // A reply that arrives when no purchase is waiting, such as one after stopWaiting, is
            // dropped.
            if (!isWaiting())
            {
                return;
            }
            if (error == null && _buyingItem != null)
            {
                // While the timer still runs, a success is only marked; once the timer has
                // expired, the purchase is applied now.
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
                // On failure the pending state stays until the timer expires and then
                // updateWaiting releases it; once the timer has expired the wait ends here.
                cancelPurchaseProofCard();
                _buyingItem = null;
                if (_waitingTimer == null)
                {
                    stopWaiting();
                }
            }
        }
        /// <summary>
        /// The backstack is blocked only when a card is set, and stopWaiting unblocks it under the
        /// same test, so the two stay paired. Only a feedback timer starts: if it expires with the
        /// reply still out, the wait ends when purchaseResult receives that reply.
        /// </summary>
        private void startWaiting()
        {
            _wasBuyedItem = false;
            if (_buyingCard != null)
            {
                _buyingCard.ShowLoading();
                _uiService.BlockBackstack(true);
            }
            FlagButtonGroup.SetClickability(false);
            _waitingTimer = new GameTimer(_timeService, WAITING_FEEDBACK_TIME, true);
            _purchaseInProgress = true;
        }
        private void stopWaiting()
        {
            // Clears every waiting field and restores the tabs and, when a card was set, back
            // navigation.
            _waitingTimer = null;
            _purchaseInProgress = false;
            _buyingItem = null;
            FlagButtonGroup.SetClickability(true);
            if (_buyingCard != null)
            {
                _buyingCard.HideLoading();
                _uiService.BlockBackstack(false);
                _buyingCard = null;
            }
        }
        private void purchase()
        {
            // Deducts the cost and refreshes the labels, then hides the bought card. The catalog
            // is not rebuilt, so the hidden card keeps the tab non-empty and no new cards are made
            // for it.
            pickUpResources(_buyingItem);
            showResources();
            _buyingItem = null;
            _wasBuyedItem = false;
            if (_buyingCard != null)
            {
                _buyingCard.gameObject.SetActive(false);
            }
        }
        private bool isWaiting()
        {
            return _purchaseInProgress;
        }
        private void updateWaiting()
        {
            // With a 1.3 timer: a success at 0.5 is applied at 1.3. A failure at 0.5 has already
            // cleared _buyingItem, so the wait ends at 1.3. With no reply by 1.3 the timer is
            // dropped, and a reply at 2.0 is handled directly in purchaseResult.
            if (_waitingTimer != null && _waitingTimer.Update())
            {
                // A success that came in early is applied when the timer expires, and a failure
                // ends the wait; otherwise dropping the timer lets purchaseResult apply a later
                // reply at once.
                if (_wasBuyedItem && _buyingItem != null)
                {
                    purchase();
                    stopWaiting();
                }
                else if (_buyingItem == null)
                {
                    stopWaiting();
                }
                else
                {
                    _waitingTimer = null;
                }
            }
        }
        void Update()
        {
            // The feedback timer advances only through this per-frame call, and only while a
            // purchase is in progress.
            if (isWaiting())
            {
                updateWaiting();
            }
        }
        private IEnumerator sendingMessage(int catalogIndex)
        {
            // WaitForEndOfFrame resumes after the current frame has rendered, so the trigger
            // follows the tab activation and card creation of that frame. An index outside the
            // three tabs sends ETutorialTrigger.None.
            yield return new WaitForEndOfFrame();
            var trigger = ETutorialTrigger.None;
            switch (catalogIndex)
            {
                case DEFENDERS_TAB_INDEX:
                    trigger = ETutorialTrigger.CampMenuDefenderTab;
                    break;
                case WEAPONS_TAB_INDEX:
                    trigger = ETutorialTrigger.CampMenuWeaponTab;
                    break;
                case MAGIC_TAB_INDEX:
                    trigger = ETutorialTrigger.CampMenuMagicTab;
                    break;
            }
            _eventService.SendMessage(new TutorialTriggerEvent(trigger));
        }
        #endregion
    }
}
