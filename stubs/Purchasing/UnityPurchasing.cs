// Stand-in for Unity IAP (UnityEngine.Purchasing). Billing is not rebuilt: the store knows the
// products it is given but sells none. They carry no price and no receipt, and every purchase fails,
// unless a test itself sets TestPurchaseReceipt, which then completes purchases with that receipt.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable,
        DuplicateTransaction,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class MacAppStore
    {
        public const string Name = "MacAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController p_controller, IExtensionProvider p_extensions);
        void OnInitializeFailed(InitializationFailureReason p_error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs p_args);
        void OnPurchaseFailed(Product p_product, PurchaseFailureReason p_failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product p_product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        /// <summary>The callback says whether the restore ran; restored purchases would come to ProcessPurchase.</summary>
        void RestoreTransactions(Action<bool> p_callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    /// <summary>A product's ids in the stores, by store name.</summary>
    public class IDs
    {
        private readonly Dictionary<string, string> _dictIds = new Dictionary<string, string>();

        public void Add(string p_id, params string[] p_stores)
        {
            foreach (string __store in p_stores)
            {
                _dictIds[__store] = p_id;
            }
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _listProducts = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule p_module, params IPurchasingModule[] p_modules)
        {
            // The modules are ignored; in Unity IAP they choose which store is used.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string p_id, ProductType p_type, IDs p_storeIds)
        {
            // The type and store ids are dropped, so storeSpecificId is always the game's own id,
            // whereas Unity IAP takes it from the IDs entry for the current store.
            _listProducts.Add(new ProductDefinition(p_id, p_id));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string p_id, string p_storeSpecificId)
        {
            id = p_id;
            storeSpecificId = p_storeSpecificId;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }
    }

    /// <summary>What the store tells of a product: nothing, since no store is here.</summary>
    public class ProductMetadata
    {
        public string localizedPriceString { get { return ""; } }
        public string localizedTitle { get { return ""; } }
        public string localizedDescription { get { return ""; } }
        public string isoCurrencyCode { get { return ""; } }
        public decimal localizedPrice { get { return 0m; } }
    }

    public class Product
    {
        internal Product(ProductDefinition p_definition)
        {
            definition = p_definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase
        {
            // Always true here; in Unity IAP it follows what the store reported for the product.
            get { return true; }
        }

        /// <summary>Null: nothing was bought, unless a test completed a purchase.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> _listProducts = new List<Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> p_definitions)
        {
            foreach (ProductDefinition __definition in p_definitions)
            {
                _listProducts.Add(new Product(__definition));
            }
        }

        /// <summary>Null for an id the store was not given.</summary>
        public Product WithID(string p_id)
        {
            return _listProducts.Find(p => p.definition.id == p_id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product p_purchasedProduct)
        {
            purchasedProduct = p_purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>The receipt a purchase completes with; null (no purchase ever completes) unless a test sets it.</summary>
        public static string TestPurchaseReceipt { get; set; }

        public static void Initialize(IStoreListener p_listener, ConfigurationBuilder p_builder)
        {
            Store __store = new Store(p_listener, new ProductCollection(p_builder._listProducts));
            // Called at once, with every product given, whereas Unity IAP calls OnInitialized
            // later, after the store answers, or calls OnInitializeFailed.
            p_listener.OnInitialized(__store, __store);
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener _listener;

            public Store(IStoreListener p_listener, ProductCollection p_products)
            {
                _listener = p_listener;
                products = p_products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product p_product)
            {
                string __receipt = TestPurchaseReceipt;
                if (__receipt == null)
                {
                    _listener.OnPurchaseFailed(p_product, PurchaseFailureReason.PurchasingUnavailable);
                    return;
                }
                p_product.receipt = __receipt;
                // The returned Pending or Complete is ignored, whereas Unity IAP keeps a Pending
                // purchase open until it is confirmed.
                _listener.ProcessPurchase(new PurchaseEventArgs(p_product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T __extension ? __extension : default(T);
            }

            /// <summary>Nothing was bought, so nothing is restored.</summary>
            public void RestoreTransactions(Action<bool> p_callback)
            {
                p_callback?.Invoke(true);
            }
        }
    }
}
