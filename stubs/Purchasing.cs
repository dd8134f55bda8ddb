// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: initializing hands back a
// store holding the products that were added, and that store answers every purchase unpaid. Only
// the tests may set it to paid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelledPurchase, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The module argument is ignored.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public string storeSpecificId => id;
        public ProductType type { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        /// <summary>
        /// Always true here, whereas in Unity IAP this reflects the product data the store
        /// returned.
        /// </summary>
        public bool availableToPurchase => true;
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreStandIn store = new StoreStandIn(listener);
            store.products.all.AddRange(builder.products.Select(d => new Product(d)));
            // OnInitialized is called at once and OnInitializeFailed never is, whereas Unity IAP
            // initializes asynchronously and can fail.
            listener.OnInitialized(store, store);
        }
    }

    sealed class StoreStandIn : IStoreController, IExtensionProvider
    {
        /// <summary>Set only by the tests; the store answers unpaid otherwise.</summary>
        internal static bool Paid;
        readonly IStoreListener listener;
        internal StoreStandIn(IStoreListener listener) { this.listener = listener; }
        public ProductCollection products { get; } = new ProductCollection();

        public void InitiatePurchase(Product product)
        {
            // Unless Paid is set, every purchase fails as PaymentDeclined with no store dialog,
            // unlike Unity IAP, which goes through the store.
            if (Paid)
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            else
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }
}
