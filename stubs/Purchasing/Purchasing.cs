// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that knows the products it was
// initialized with (prices from the "purchasing" settings: "prices": {"id": 0.99}, "currency":
// "USD") and answers every purchase as unpaid (PaymentDeclined), unless a test has called
// UnityPurchasing.PayNextPurchase. Answers come on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, Unknown }

    public interface IPurchasingModule { }
    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    /// <summary>A product's id in each store.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> _byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) _byStore[s] = id; }
        internal string For(string store, string fallback) { return _byStore.TryGetValue(store, out var id) ? id : fallback; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return _byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the Google Play id is used, falling back to the product id; Unity IAP picks the
            // id for the store it runs on.
            Products.Add(new ProductDefinition(id, storeIDs.For(GooglePlay.Name, id), type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; } = string.Empty;
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; } = new ProductMetadata();
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }
        /// <summary>
        /// Matches the product id only; Unity IAP's WithID also falls back to the store-specific
        /// id.
        /// </summary>
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IExtensionProvider { }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId, string payload);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public static class UnityPurchasing
    {
        static bool _payNext;
        static UnityPurchasing() { EngineLoop.Resetting += () => _payNext = false; }

        /// <summary>Stand-in only, for tests: the next purchase is paid.</summary>
        public static void PayNextPurchase() { _payNext = true; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var settings = StandInSettings.Section("purchasing");
            var currency = (string)settings["currency"] ?? "USD";
            var products = builder.Products.Select(d => new Product { definition = d }).ToArray();
            foreach (var p in products)
            {
                var price = (decimal?)settings["prices"]?[p.definition.id];
                // A product with no price in the settings keeps a zero price, an empty price
                // string and no currency, and can still be bought.
                if (price == null) continue;
                p.metadata = new ProductMetadata { localizedPrice = price.Value, isoCurrencyCode = currency, localizedPriceString = currency + " " + price.Value.ToString("0.00", CultureInfo.InvariantCulture) };
            }
            EngineLoop.RunOnMainThread(() =>
            {
                if (products.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else { var store = new Store(listener, products); listener.OnInitialized(store, store); }
            });
        }

        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener _listener;
            public ProductCollection products { get; private set; }
            public Store(IStoreListener listener, Product[] all) { _listener = listener; products = new ProductCollection { all = all }; }

            public void InitiatePurchase(string productId, string payload)
            {
                var product = products.WithID(productId);
                bool pay = _payNext && product != null;
                _payNext = false;
                // ProcessPurchase's answer is ignored, so a Pending purchase is never delivered
                // again, as Unity IAP would do until it is confirmed.
                EngineLoop.RunOnMainThread(() =>
                {
                    // An unknown id gets OnPurchaseFailed with ProductUnavailable on a product
                    // made from that id; Unity IAP logs a warning and sends no callback.
                    if (product == null) _listener.OnPurchaseFailed(new Product { definition = new ProductDefinition(productId, productId, ProductType.Consumable) }, PurchaseFailureReason.ProductUnavailable);
                    else if (!pay) _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    else { Pay(product, payload); _listener.ProcessPurchase(new PurchaseEventArgs(product)); }
                });
            }

            /// <summary>A Google Play receipt: the purchase's JSON inside the payload, as the store signs it.</summary>
            static void Pay(Product product, string payload)
            {
                product.transactionID = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16);
                var purchase = new JObject
                {
                    ["orderId"] = product.transactionID, ["productId"] = product.definition.storeSpecificId, ["developerPayload"] = payload,
                    ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["purchaseState"] = 0, ["purchaseToken"] = Guid.NewGuid().ToString("N"),
                };
                // The signature is left empty, where Google Play signs the purchase JSON.
                var googlePayload = new JObject { ["json"] = purchase.ToString(Newtonsoft.Json.Formatting.None), ["signature"] = string.Empty };
                product.receipt = new JObject { ["Store"] = GooglePlay.Name, ["TransactionID"] = product.transactionID, ["Payload"] = googlePayload.ToString(Newtonsoft.Json.Formatting.None) }.ToString(Newtonsoft.Json.Formatting.None);
            }
        }
    }
}

namespace UnityEngine.Purchasing.Security { internal static class NamespaceMarker { } }
