// Stand-in for Unity IAP (namespaces UnityEngine.Purchasing, .Extension and .Security), written from the
// game's calls. There is no store: initialising succeeds at once with the products added to the builder
// (price 0, no currency), and every purchase is declined at once.
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum AppStore
    {
        /// <summary>
        /// Only GooglePlay is defined here; Unity IAP's AppStore names other stores too.
        /// </summary>
        GooglePlay
    }

    public enum ProductType
    {
        /// <summary>
        /// Unity IAP also has NonConsumable and Subscription; this stub defines Consumable alone.
        /// </summary>
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        /// <summary>
        /// Unity IAP also has Pending; it is not defined here.
        /// </summary>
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

        /// <summary>
        /// The store argument is ignored in this stub.
        /// </summary>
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

        /// <summary>
        /// The product type is not stored in this stub; only the id is kept.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!ProductIds.Contains(id))
            {
                ProductIds.Add(id);
            }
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
        private readonly Dictionary<string, Product> _byId = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<string> ids)
        {
            foreach (var id in ids)
            {
                _byId[id] = new Product(id);
            }
        }

        public Product WithID(string id)
        {
            Product product;
            return id != null && _byId.TryGetValue(id, out product) ? product : null;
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
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized runs before Initialize returns, with the controller also acting as the
            // extension provider; in Unity IAP the listener hears back later, once the store
            // answers.
            var controller = new StoreController(listener, new ProductCollection(builder.ProductIds));
            listener.OnInitialized(controller, controller);
        }

        private class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            /// <summary>Every purchase is declined at once: there is no store here.</summary>
            public void InitiatePurchase(string productId)
            {
                Debug.Log("Unity IAP stand-in: the purchase of " + productId + " is declined (there is no store here)");
                _listener.OnPurchaseFailed(products.WithID(productId) ?? new Product(productId), PurchaseFailureReason.PaymentDeclined);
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
