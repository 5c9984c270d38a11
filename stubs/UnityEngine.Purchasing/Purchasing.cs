// Stand-in for Unity IAP (UnityEngine.Purchasing; a billing stand-in: every purchase ends unpaid unless a test asks otherwise; not the real Unity code).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Imitates Unity IAP's store with no billing behind it. Initialize wraps each distinct product
    /// id from the builder in a Product and hands the controller to the listener on the next engine
    /// frame. InitiatePurchase reads and clears TestPaysNextPurchase at the call, then on the next
    /// frame either reports a UserCancelled failure or attaches a Google Play shaped receipt,
    /// records its purchase JSON in issuedPurchases and passes the product to ProcessPurchase.
    /// </summary>
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        UserCancelled
    }

    public enum InitializationFailureReason
    {
    }

    public interface IPurchasingModule
    {
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// Both modules are ignored here, whereas Unity IAP configures its stores from them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!definitions.Any(d => d.id == id))
            {
                definitions.Add(new ProductDefinition(id, type));
            }
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        // The test store's fixed price for every product.
        public string localizedPriceString { get { return "$0.99"; } }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get { return string.Empty; } }
        public string isoCurrencyCode { get { return "USD"; } }
        public decimal localizedPrice { get { return 0.99m; } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedTitle = definition.id };
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all)
        {
            this.all = all;
        }

        public Product[] all { get; private set; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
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
        // Stand-in only: a test's own call sets this to make the next purchase pay. Nothing else sets it.
        public static bool TestPaysNextPurchase;

        private static int orderNumber;

        // The purchases that this store has made: the only ones that a receipt validation may accept.
        internal static readonly HashSet<string> issuedPurchases = new HashSet<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreController controller = new StoreController(listener, builder.definitions.Select(d => new Product(d)).ToArray());
            EngineLoop.NextFrame(() => listener.OnInitialized(controller, controller));
        }

        private class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, Product[] products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                bool pays = TestPaysNextPurchase;
                TestPaysNextPurchase = false;
                EngineLoop.NextFrame(() =>
                {
                    if (!pays)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                        return;
                    }
                    product.receipt = TestReceipt(product);
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }

        // A receipt in the Google Play shape that Unity IAP hands to the game.
        private static string TestReceipt(Product product)
        {
            string order = "TEST." + (++orderNumber);
            string purchase = JsonConvert.SerializeObject(new { orderId = order, packageName = "test", productId = product.definition.storeSpecificId, purchaseTime = 0L, purchaseState = 0, purchaseToken = order });
            issuedPurchases.Add(purchase);
            string payload = JsonConvert.SerializeObject(new { json = purchase, signature = "test" });
            return JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = order, Payload = payload });
        }
    }
}
