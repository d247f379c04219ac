// Stand-in for Unity IAP: a local store that lists the products with prices from a small table but
// takes no payment: every InitiatePurchase ends in OnPurchaseFailed(PaymentDeclined). Only a test's
// own call to UnityPurchasing.CompletePurchaseForTest lets a purchase through to ProcessPurchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable,
        UserCancelled,
        PaymentDeclined,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }

        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal price)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            localizedPrice = price;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        /// <summary>The store's receipt, set once a purchase went through.</summary>
        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.availableToPurchase = availableToPurchase;
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> all = new List<Product>();

        internal void Add(Product product)
        {
            all.Add(product);
        }

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The module argument is ignored and a new, empty builder comes back each time; in Unity
        /// IAP the module decides which store the builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>The store's prices in US dollars; products not listed are unavailable.</summary>
        public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>
        {
            { "starter_package", 1.99m },
            { "small_gold_medals", 0.99m },
            { "medium_gold_medals", 4.99m },
            { "big_gold_medals", 9.99m },
            { "giant_gold_medals", 19.99m },
            { "royale_gold_medals", 49.99m },
            { "epic_gold_medals", 99.99m }
        };

        private static LocalStore store;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            store = new LocalStore(listener, builder.products);
            // The listener hears back before Initialize returns, while Unity IAP reports success
            // or failure later, after the store answers. A test can therefore read the store
            // controller as soon as Initialize returns.
            listener.OnInitialized(store, store);
        }

        /// <summary>
        /// For tests only: lets one purchase of the product through, handing the initialized
        /// store's listener a Google Play style receipt in ProcessPurchase.
        /// </summary>
        public static PurchaseProcessingResult CompletePurchaseForTest(string productId)
        {
            if (store == null)
            {
                throw new InvalidOperationException("The store is not initialized.");
            }
            Product product = store.products.WithID(productId);
            if (product == null || !product.availableToPurchase)
            {
                throw new ArgumentException("The store does not sell " + productId + ".", nameof(productId));
            }
            store.orders++;
            product.receipt = Receipt(productId, "local-order-" + store.orders);
            return store.listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        /// <summary>
        /// Unity IAP's receipt: the Google Play purchase JSON and signature wrapped as strings in
        /// Payload.
        /// </summary>
        private static string Receipt(string productId, string orderId)
        {
            string purchase = "{\"orderId\":\"" + orderId + "\",\"packageName\":\"example.game.android\",\"productId\":\""
                + productId + "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                + ",\"purchaseState\":0,\"purchaseToken\":\"" + orderId + "-token\"}";
            // The signature is a fixed text, not a Google Play signature over the purchase JSON. A
            // receipt check that verifies signatures with the app's key, as Unity IAP's receipt
            // validator does, would reject it.
            string payload = "{\"json\":" + Quote(purchase) + ",\"signature\":\"local-signature\"}";
            return "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + orderId + "\",\"Payload\":" + Quote(payload) + "}";
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private class LocalStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public readonly IStoreListener listener;
            public int orders;

            public ProductCollection products { get; } = new ProductCollection();

            public LocalStore(IStoreListener listener, List<ProductDefinition> definitions)
            {
                this.listener = listener;
                foreach (ProductDefinition definition in definitions)
                {
                    decimal price;
                    bool sold = Prices.TryGetValue(definition.id, out price);
                    string priceString = sold ? "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
                    // The title is the product id and the description is empty, where a real store
                    // supplies the text entered in its console.
                    products.Add(new Product(definition, new ProductMetadata(priceString, sold ? definition.id : string.Empty, string.Empty, sold ? "USD" : string.Empty, price), sold));
                }
            }

            public void InitiatePurchase(Product product)
            {
                listener.OnPurchaseFailed(product, product.availableToPurchase ? PurchaseFailureReason.PaymentDeclined : PurchaseFailureReason.ProductUnavailable);
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            /// <summary>
            /// Nothing was ever paid here, so there is nothing to restore.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                // Reports success at once without asking the App Store, so no ProcessPurchase call
                // ever follows a restore here.
                callback?.Invoke(true);
            }
        }
    }
}
