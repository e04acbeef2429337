/*
 * Wraps Unity IAP behind IIAP and reports outcomes to an InAppPurchaseProxy. Init must come first:
 * it stores the proxy, registers one non-consumable product under the same ID for Google Play and
 * the Apple App Store, and starts asynchronous initialization with this object as the listener.
 * When OnInitialized later stores the controller, IsInited turns true and Buy can start purchases.
 * Store callbacks then pass each success or failure to the proxy by product ID. Restore has an
 * empty body, and the restore and deferred handlers only log.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Utils;

public class UnityIAP : MonoBehaviour, IStoreListener, IIAP
{

    /// <summary>
    /// Null until OnInitialized runs; IsInited relies on this.
    /// </summary>
    private IStoreController m_Controller;
    private IAppleExtensions m_AppleExtensions;
    private ISamsungAppsExtensions m_SamsungExtensions;

    /// <summary>
    /// Set by Init; every purchase result reported below goes through it.
    /// </summary>
    private InAppPurchaseProxy _proxy;

    //------------------------------------------------------------------------------
    public bool IsInited()
    {
        return (m_Controller != null);
    }

    //------------------------------------------------------------------------------
    public void Buy(string sku)
    {
        Log.Debug("UnityIAP BuyProductID {0}", sku);

        if (IsInited())
        {
            Product product = m_Controller.products.WithID(sku);
            // A product that is unknown or not purchasable only produces a log line in this
            // branch. The proxy is told only when the store is not initialized.
            if (product != null && product.availableToPurchase)
            {
                Log.Debug("UnityIAP Purchasing product asychronously: '{0}'", product.definition.id);
                m_Controller.InitiatePurchase(product);
            }
            else
            {
                Log.Debug("UnityIAP BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase {0}", sku);
            }
        }
        else
        {
            _proxy.OnPurchaseNotPossible(sku);
            Log.Debug("UnityIAP BuyProductID: FAIL. Not initialized.");
        }
    }

    //------------------------------------------------------------------------------
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Log.Debug("UnityIAP OnInitialized");

        m_Controller = controller;
        m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
        m_SamsungExtensions = extensions.GetExtension<ISamsungAppsExtensions>();

        // Deferred purchases, such as those awaiting approval, reach OnDeferred, which only logs
        // them.
        m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

        Log.Debug("UnityIAP Available items:");

        foreach (var item in controller.products.all)
        {
            if (item.availableToPurchase)
            {
                Log.Debug(string.Join(" - ",
                    new[]
                        {
                            item.metadata.localizedTitle,
                            item.metadata.localizedDescription,
                            item.metadata.isoCurrencyCode,
                            item.metadata.localizedPrice.ToString(),
                            item.metadata.localizedPriceString,
                            item.transactionID,
                            item.hasReceipt.ToString(),
                            item.definition.id
                        }));
            }

            // Every product that already has a receipt is reported to the proxy as bought on each
            // initialization. So the proxy can get OnPurchaseOk for an ID it has already seen.
            if (item.hasReceipt)
            {
                Log.Debug("auto-restoring purchase {0}", item.definition.id);
                _proxy.OnPurchaseOk(item.definition.id);
            }
        }

        var utilObject = GameObject.Find("IAPUtil");
        Log.Debug("UnityIAP utilObject {0}", utilObject.GetHashCode());
        // Keeps the IAPUtil object alive across scene loads.
        Utils.SceneData.MakeObjectPersistent(utilObject);
    }

    //------------------------------------------------------------------------------
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Log.Debug("UnityIAP Purchase OK: " + e.purchasedProduct.definition.id);
        Log.Debug("UnityIAP Receipt present: " + e.purchasedProduct.hasReceipt);

        _proxy.OnPurchaseOk(e.purchasedProduct.definition.id);
        // Complete tells Unity IAP that the purchase is finished, so it is not delivered again on
        // a later start.
        return PurchaseProcessingResult.Complete;
    }

    //------------------------------------------------------------------------------
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        Log.Debug("UnityIAP Purchase failed: " + item.definition.id);
        Log.Debug(r.ToString());

        _proxy.OnPurchaseFailed(item.definition.id);
    }

    //------------------------------------------------------------------------------
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Log.Debug("UnityIAP Billing failed to initialize!");

        // Only AppNotKnown is logged as an error. No failure reason is passed to the proxy.
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Log.Error("UnityIAP Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Log.Debug("UnityIAP Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Log.Debug("UnityIAP No products available for purchase!");
                break;
        }
    }

    //------------------------------------------------------------------------------
    public void Init(InAppPurchaseProxy proxy)
    {
        _proxy = proxy;

        Log.Debug("UnityIAP attempt to Init");

        var module = StandardPurchasingModule.Instance();

        // This setting only affects the fake store that Unity IAP uses where no real store is
        // available.
        module.useFakeStoreUIMode = FakeStoreUIMode.Default;

        var builder = ConfigurationBuilder.Instance(module);

        // The IDs table maps the product to the same store-side ID on each listed store.
        builder.AddProduct("destinies0", ProductType.NonConsumable, new IDs
        {
            { "destinies0", GooglePlay.Name },
            { "destinies0", AppleAppStore.Name },
        }
            );

        UnityPurchasing.Initialize(this, builder);
    }

    //------------------------------------------------------------------------------
    private void OnTransactionsRestored(bool success)
    {
        Log.Debug("UnityIAP Transactions restored.");
    }

    //------------------------------------------------------------------------------
    private void OnDeferred(Product item)
    {
        Log.Debug("UnityIAP Purchase deferred: " + item.definition.id);
    }

    public void Restore()
    {
    }
}
