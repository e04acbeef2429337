// Stand-in for Unity IAP (UnityEngine.Purchasing): a local fake store that initialises at once and declines every payment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum FakeStoreUIMode { Default }

    public interface IStoreListener
    {
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension { void RegisterPurchaseDeferredListener(Action<Product> callback); }
    public interface ISamsungAppsExtensions : IStoreExtension { }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductDefinition(string id) { this.id = id; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        readonly Product[] m_Products;
        internal ProductCollection(Product[] products) { m_Products = products; }

        public Product WithID(string id) { return m_Products.FirstOrDefault(p => p.definition.id == id); }
        public Product[] all { get { return m_Products; } }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> m_Dic = new Dictionary<string, string>();

        public void Add(string id, params string[] stores) { foreach (var s in stores) m_Dic[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_Dic.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

        /// <summary>
        /// Both module arguments are ignored and a bare builder is returned, whereas in Unity IAP
        /// the builder is created around the modules passed in.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the id is kept: the product type and the per-store ids are dropped. Unity IAP
            // keeps both in the product definition.
            m_Products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public static class UnityPurchasing
    {
        // Initialisation succeeds at once (synchronously) with every configured product on sale and none owned.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.m_Products.Select(d => new Product
            {
                definition = d,
                availableToPurchase = true,
                metadata = new ProductMetadata
                {
                    localizedTitle = "Fake title for " + d.id, localizedDescription = "Fake description for " + d.id,
                    isoCurrencyCode = "USD", localizedPrice = 0.01m, localizedPriceString = "$0.01"
                }
            }).ToArray();
            var store = new FakeStore(listener, new ProductCollection(products));
            // The listener hears of success before Initialize returns. In Unity IAP, OnInitialized
            // or OnInitializeFailed arrives later, once the store has answered.
            listener.OnInitialized(store, store);
        }
    }

    // The store and its extensions. A purchase is declined unless a test itself sets WillPay (nothing else may).
    public class FakeStore : IStoreController, IExtensionProvider, IAppleExtensions, ISamsungAppsExtensions
    {
        public static bool WillPay;

        readonly IStoreListener m_Listener;
        internal FakeStore(IStoreListener listener, ProductCollection products) { m_Listener = listener; this.products = products; }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (!WillPay)
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            else
            {
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\"}";
                // The value ProcessPurchase returns is ignored, so no transaction is ever held
                // pending. Unity IAP keeps a Pending purchase open until ConfirmPendingPurchase is
                // called.
                m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
        /// <summary>
        /// The callback is dropped, so no deferred purchase is ever reported. On Apple's store,
        /// Unity IAP calls it when a purchase is waiting for approval.
        /// </summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
    }
}
