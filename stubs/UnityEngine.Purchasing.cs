// Stands in for Unity IAP (UnityEngine.Purchasing) and the app store behind it: no network; a purchase is declined unpaid unless a test calls StoreStandIn.PayNextPurchase().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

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
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }

        public bool hasReceipt
        {
            get { return receipt != null; }
        }
    }

    public class ProductCollection
    {
        readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        public Product WithID(string id)
        {
            return products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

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
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreStandIn.Store(listener, builder.products);
            // OnInitialized arrives only at the end of the next EngineLoop.Step, and
            // OnInitializeFailed is never called. Unity IAP reports a failed store connection
            // through OnInitializeFailed.
            EngineLoop.Post(() => listener.OnInitialized(store, store));
        }
    }

    // The app store: prices by the order the products were registered in ($0.99, $1.99, ...); unpaid unless a test pays.
    public static class StoreStandIn
    {
        static bool payNext;
        static readonly Dictionary<string, string> keptReceipts = new Dictionary<string, string>();

        public static void PayNextPurchase()
        {
            payNext = true;
        }

        internal class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;

            public ProductCollection products { get; private set; }

            public Store(IStoreListener listener, List<ProductDefinition> definitions)
            {
                this.listener = listener;
                products = new ProductCollection(definitions.Select((d, i) => new Product
                {
                    definition = d,
                    metadata = new ProductMetadata { localizedPrice = i + 0.99m, localizedPriceString = "$" + (i + 0.99m).ToString("0.00", CultureInfo.InvariantCulture), isoCurrencyCode = "USD" },
                    availableToPurchase = true,
                    receipt = keptReceipts.ContainsKey(d.id) ? keptReceipts[d.id] : null
                }).ToList());
            }

            public void InitiatePurchase(Product product)
            {
                // A second purchase started before the first completes is not refused with
                // ExistingPurchasePending, as Unity IAP does. It just takes or misses the single
                // payNext flag.
                bool paid = payNext;
                payNext = false;
                EngineLoop.Post(() =>
                {
                    if (!paid)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.receipt = JsonConvert.SerializeObject(new { Store = "StoreStandIn", TransactionID = Guid.NewGuid().ToString("N"), Payload = product.definition.id });
                    if (product.definition.type != ProductType.Consumable)
                    {
                        keptReceipts[product.definition.id] = product.receipt;
                    }
                    // The PurchaseProcessingResult returned here is dropped, so Pending has no
                    // effect. Unity IAP keeps a pending transaction and offers it again until it
                    // is confirmed.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }
    }
}
