// Stand-in for Unity IAP (namespaces UnityEngine.Purchasing, .Extension and .Security), written from the
// game's calls. There is no store: initialising succeeds at once with the products added to the builder
// (price 0, no currency), and every purchase is declined at once. Only a test's own call,
// UnityPurchasing.CompletePurchaseForTest, makes a purchase succeed.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum AppStore
    {
        GooglePlay
    }

    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    /// <summary>Initialising never fails here.</summary>
    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance(AppStore store)
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ProductIds = new List<string>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!ProductIds.Contains(id))
                ProductIds.Add(id);
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            storeSpecificId = id;
        }

        public string storeSpecificId { get; private set; }
    }

    /// <summary>There is no store to give prices: every price is 0 with no currency.</summary>
    public class ProductMetadata
    {
        public decimal localizedPrice { get { return 0m; } }
        public string isoCurrencyCode { get { return null; } }
    }

    public class Product
    {
        internal Product(string id)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<string> ids)
        {
            foreach (var id in ids)
                byId[id] = new Product(id);
        }

        public Product WithID(string id)
        {
            Product product;
            return id != null && byId.TryGetValue(id, out product) ? product : null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        private static readonly ConditionalWeakTable<IStoreListener, StoreController> controllers = new ConditionalWeakTable<IStoreListener, StoreController>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener, new ProductCollection(builder.ProductIds));
            controllers.AddOrUpdate(listener, controller);
            listener.OnInitialized(controller, controller);
        }

        /// <summary>
        /// For tests only: nothing in the game or the example calls this. It completes a purchase of one of
        /// the listener's products as a store would, giving the product a Google Play style receipt (the
        /// layout src/GooglePlayJson.cs parses, with an empty signature) and passing it to the listener's
        /// ProcessPurchase, whose answer it returns.
        /// </summary>
        public static PurchaseProcessingResult CompletePurchaseForTest(IStoreListener listener, string productId)
        {
            StoreController controller;
            if (!controllers.TryGetValue(listener, out controller))
                throw new InvalidOperationException("Unity IAP stand-in: this listener was never initialised");
            var product = controller.products.WithID(productId);
            if (product == null)
                throw new ArgumentException("Unity IAP stand-in: no product " + productId, "productId");

            var transactionId = "test-" + Guid.NewGuid().ToString("N");
            var purchase = JsonConvert.SerializeObject(new
            {
                orderId = transactionId,
                packageName = "",
                productId,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0,
                purchaseToken = transactionId
            });
            var payload = JsonConvert.SerializeObject(new { json = purchase, signature = "" });
            product.receipt = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = transactionId, Payload = payload });
            product.transactionID = transactionId;
            return listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        private class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            /// <summary>Every purchase is declined at once: there is no store here.</summary>
            public void InitiatePurchase(string productId)
            {
                Debug.Log("Unity IAP stand-in: the purchase of " + productId + " is declined (there is no store here)");
                listener.OnPurchaseFailed(products.WithID(productId) ?? new Product(productId), PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>The game imports this namespace but uses nothing from it: receipts are not checked here.</summary>
    internal static class Unused
    {
    }
}
