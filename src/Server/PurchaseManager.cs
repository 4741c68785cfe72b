/*
 * Connects the store purchasing flow to PlayFab receipt validation for consumable products.
 * InitializePurchasing registers the shop's product IDs with Google Play and, once the store
 * reports initialization, returns each product's localized price and currency. Purchase keeps one
 * pending callback at a time; the store's ProcessPurchase or OnPurchaseFailed later resolves it
 * through returnCallback, which passes null on success or an error message.
 */
using Assets.Scripts.Models;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Server
{
    /// <summary>
    /// Price and ISO currency code as reported by the store's product metadata.
    /// </summary>
    public class LocalizedPrice
    {
        public decimal Price;
        public string CurrencyCode;
    }
    public class PurchaseManager : IStoreListener
    {
        private IStoreController _storeController;
        /// <summary>
        /// Product IDs from the shop models, set before store initialization so OnInitialized can
        /// look each one up.
        /// </summary>
        private List<string> _items;
        /// <summary>
        /// Non-null while a purchase is in flight; blocks another Purchase until returnCallback
        /// clears it.
        /// </summary>
        private Action<string> _purchaseCallback;
        private Action<Dictionary<string, LocalizedPrice>> _initializeCallback;

        public void InitializePurchasing(List<ResourcesShopItemModel> items, Action<Dictionary<string, LocalizedPrice>> callback)
        {
            // A second call returns early, so its callback is never invoked.
            if (IsInitialized)
            {
                Debug.LogError("PurchaseManager: Purchasing already initialized!");
                return;
            }

            Debug.Log("PurchaseManager: InitializePurchasing started");
            _items = items.Select((ResourcesShopItemModel i) => i.Id).ToList<string>();

            _initializeCallback = callback;

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(AppStore.GooglePlay));

            foreach (var item in _items)
            {
                builder.AddProduct(item, ProductType.Consumable);
            }

            Debug.Log("PurchaseManager: UnityPurchasing.Initialize(this, builder)");

            UnityPurchasing.Initialize((IStoreListener)this, builder);
        }

        public void Purchase(string productId, Action<string> callback)
        {
            // When a purchase is already pending, the new callback is only logged about and never
            // called.
            if (this._purchaseCallback == null)
            {
                if (!IsInitialized)
                {
                    // Thrown before _purchaseCallback is set, so no pending state is left behind.
                    throw new Exception("IAP Service is not initialized!");
                }

                _purchaseCallback = callback;

                _storeController.InitiatePurchase(productId);
            }
            else
            {
                Debug.LogError("Purchase already in progress!");
            }
        }

        public bool IsInitialized
        {
            get
            {
                // Both must be set: _items comes from InitializePurchasing and _storeController
                // from OnInitialized, so this stays false between the two.
                return this._storeController != null  && _items != null;
            }
        }

        void IStoreListener.OnInitialized(IStoreController storeController, IExtensionProvider extensionsProvider)
        {
            Debug.Log("PurchaseManager: OnInitialized() here");

            this._storeController = storeController;

            Dictionary<string, LocalizedPrice> result = new Dictionary<string, LocalizedPrice>();
            // A duplicate ID in the shop list just overwrites the same dictionary key.
            foreach (var item in _items)
            {
                result[item] = new LocalizedPrice
                {
                    Price = _storeController.products.WithID(item).metadata.localizedPrice,
                    CurrencyCode = _storeController.products.WithID(item).metadata.isoCurrencyCode
                };
                
            }

            _initializeCallback(result);
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            // Only logs; the callback given to InitializePurchasing is not invoked on this path.
            Debug.LogError((object)string.Format("OnInitializeFailed InitializationFailureReason:{0}", (object)error));
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            // Each early exit reports an error to any pending callback and still returns Complete
            // to the store.
            if (!this.IsInitialized)
            {
                returnCallback("IAP Service is not initialized!");
                return PurchaseProcessingResult.Complete;
            }
            if (e.purchasedProduct == null)
            {
                Debug.LogWarning((object)"Attempted to process purchase with unknown product. Ignoring");
                returnCallback("Unknown product");
                return PurchaseProcessingResult.Complete;
            }
            if (string.IsNullOrEmpty(e.purchasedProduct.receipt))
            {
                Debug.LogWarning((object)"Attempted to process purchase with no receipt: ignoring");
                returnCallback("Purchase has no receipt");
                return PurchaseProcessingResult.Complete;
            }
            Debug.Log((object)("Processing transaction: " + e.purchasedProduct.transactionID));

            GooglePurchase googlePurchase = GooglePurchase.FromJson(e.purchasedProduct.receipt);
            PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest()
            {
                CurrencyCode = e.purchasedProduct.metadata.isoCurrencyCode,
                PurchasePrice = (uint)(e.purchasedProduct.metadata.localizedPrice * 100),
                ReceiptJson = googlePurchase.PayloadData.json,
                Signature = googlePurchase.PayloadData.signature
            }, 
            result => {
                Debug.Log("Validation successful!");
                returnCallback();
            }, 
            error => {
                Debug.Log("Validation failed: " + error.GenerateErrorReport());
                returnCallback("Validation failed: " + error.GenerateErrorReport());
            });
            // Returned at once, before PlayFab's validation result arrives; the pending callback
            // is resolved later by the success or error handler.
            return PurchaseProcessingResult.Complete;
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // Resolves the pending callback with the failure reason before logging the product.
            returnCallback(string.Format("Purchase failed: {0}", failureReason));
            Debug.LogError((object)string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", (object)product.definition.storeSpecificId, (object)failureReason));
        }

        private void returnCallback()
        {
            returnCallback(null);
        }

        private void returnCallback(string error)
        {
            // Without a pending purchase the result is ignored; otherwise the callback runs and
            // the slot is then cleared for the next Purchase.
            if (_purchaseCallback != null)
            {
                _purchaseCallback(error);
                _purchaseCallback = null;
            }
        }
    }
}
