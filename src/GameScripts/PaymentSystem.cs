/*
 * Wraps Unity IAP for one non-consumable product. A scene component stores itself as the static
 * instance in Start, builds a purchasing configuration and registers itself as the store listener.
 * Static entry points forward to that instance. A purchase keeps one success callback and one fail
 * callback, starts the store purchase, and later ProcessPurchase or OnPurchaseFailed fires one of
 * them and clears both. Once initialized, it also checks the saved ad-free value against the store
 * receipt, and the price lookup returns a fixed string until product metadata has loaded.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class PaymentSystem : MonoBehaviour, IStoreListener
{
    // ### Internal Stuff ###
    private static PaymentSystem instance;
    public delegate void GenericCallback();
    public delegate void GenericCallbackWithString(string text);
    /// <summary>
    /// Off by default and gates only the verbose logs; the receipt and already-owned messages log
    /// regardless.
    /// </summary>
    private static bool PrintDebugOutput = false;
    /// <summary>
    /// Static so IsConnected works without an instance; it is set only in OnInitialized and never
    /// cleared.
    /// </summary>
    private static bool isInitialized;

    // The public payments set up in editor
    public const string ADFREEBOOSTS = "adfreeboosts";

    /// <summary>
    /// These callbacks belong to the request in flight; a new request overwrites them, and they are
    /// cleared after one fires, so each fires at most once.
    /// </summary>
    public GenericCallback m_ProductSuccesfullyPurchasedCallbacks;
    public GenericCallbackWithString m_ProductFailPurchasedCallbacks;

    /// <summary>
    /// Null until OnInitialized; PurchaseProduct_Internal treats null as not connected.
    /// </summary>
    private IStoreController m_Controller;
    private IExtensionProvider m_Extensions;    // Platform specific extentions
    /// <summary>
    /// TriggerFailCallback reads this when it runs, so the latest message set wins.
    /// </summary>
    private string m_LastError = string.Empty;

    // ### Interface functions ###
    private void Start()
    {
        // Must run before InitInternal so static calls made from store callbacks find the
        // instance.
        instance = this;
        InitInternal();
    }

    private void OnDestroy()
    {
    }

    public static void Init()
    {
        // Starts another initialization on the existing instance and throws NullReferenceException
        // if Start has not run yet.
        instance.InitInternal();
    }

    private void InitInternal()
    {
        if (PrintDebugOutput)
            Debug.Log("[Payment System] #### PaymentSystem INIT called ####");

        var module = StandardPurchasingModule.Instance();
        module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
        var builder = ConfigurationBuilder.Instance(module);
        // Turns off the Microsoft store's mock billing.
        builder.Configure<IMicrosoftConfiguration>().useMockBillingSystem = false;

        //this is where you add each product
        builder.AddProduct(ADFREEBOOSTS, ProductType.NonConsumable);

        // Asynchronous: the result arrives later in OnInitialized or OnInitializeFailed on this
        // object.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Called when Unity IAP is ready to make purchases.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        if (PrintDebugOutput)
            Debug.Log("[Payment System] #### Payment System initialized");

        m_Controller = controller;
        m_Extensions = extensions;
        // Set before the product check, so IsConnected reports true even when products are
        // missing; the price lookup checks again itself.
        isInitialized = true;

        // Each link of the chain is checked so a missing controller, product or metadata is logged
        // instead of throwing here.
        if ((m_Controller == null) || (m_Controller.products == null) ||
            (m_Controller.products.WithID(ADFREEBOOSTS) == null) || 
            (m_Controller.products.WithID(ADFREEBOOSTS).metadata == null))
        {
            Debug.LogError("There was an issue with the store initialization. Products couldn't be found.");
        }

        if(PrintDebugOutput)
        { 
            foreach (Product item in controller.products.all)
            {
                Debug.Log("[Payment System] ### Payment System: Product " + item + 
                    " MetaData: " + item.metadata.localizedTitle + 
                    " Trans ID: " + item.transactionID + 
                    " Definition (id and type): " + item.definition.id + " " + item.definition.type + 
                    " HasReceipt: " + item.hasReceipt + 
                    " Available: " + item.availableToPurchase);
            }
        }

        // When Gameplay.GetAFB() is true but the store holds no receipt for the product, m_AdFree
        // is reset to 0 and saved, so the saved value follows the store's record.
        if (Gameplay.GetAFB() && !controller.products.WithID(ADFREEBOOSTS).hasReceipt)
        {
            Debug.Log("[Payment System] ### Payment System: No AdFree Receipt - Refunded?");
            SaveGame.saveGame.playerData_LowFrequency.m_AdFree = 0;
            SaveGame.saveGame.playerData_LowFrequency.Save();
        }
    }

    public static bool IsConnected()
    {
        return isInitialized;
    }

    /// <summary>
    /// Called when Unity IAP encounters an unrecoverable initialization error.
    ///
    /// Note that this will not be called if Internet is unavailable; Unity IAP
    /// will attempt initialization until it becomes available.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("[Payment System] ### PaymentSystem was NOT initialized #### Error: " + error);
    }

    /// <summary>
    /// Returning Complete tells the store the purchase is finished so it is not delivered again;
    /// this also runs when no request set callbacks.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (PrintDebugOutput)
            Debug.Log("[Payment System] ### Processing purchase of " + e.purchasedProduct.definition.id);

        OnPurchaseProductSuccess(e.purchasedProduct.definition.id);
        return PurchaseProcessingResult.Complete;
    }

    private void OnPurchaseProductSuccess(string id)
    {
        // Send a success event
        if (m_ProductSuccesfullyPurchasedCallbacks != null)
            m_ProductSuccesfullyPurchasedCallbacks();

        // Cleared before the unlock runs, so the success callback fires before
        // Gameplay.OnAdFreeBoostsPurchased and a later request starts clean.
        m_ProductSuccesfullyPurchasedCallbacks = null;
        m_ProductFailPurchasedCallbacks = null;

        // Do the function now
        if (id.CompareTo(ADFREEBOOSTS) == 0)
        {
            Gameplay.OnAdFreeBoostsPurchased();
        }
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        // The store reports the product as already owned, so the path is handled as a success and
        // the unlock is applied again.
        if(p == PurchaseFailureReason.DuplicateTransaction)
        {
            Debug.Log("[Payment System] ### Product already owned");
            OnPurchaseProductSuccess(i.definition.id);
            return; // return so we don't trigger teh fail call back, but the success one
        }

        // For example, a cancel gives "Purchase failed. Reason: UserCancelled".
        m_LastError = "Purchase failed. Reason: " + p;

        if (m_ProductFailPurchasedCallbacks != null)
            m_ProductFailPurchasedCallbacks(m_LastError);

        m_ProductSuccesfullyPurchasedCallbacks = null;
        m_ProductFailPurchasedCallbacks = null;

        Debug.LogWarning("[Payment System] ### " + m_LastError);
    }

    public static void PurchaseProduct(string productID,
                                        GenericCallback successCallback,
                                        GenericCallbackWithString failCallback)
    {
        // With no instance, the fail callback gets the message at once and the success callback is
        // never called.
        if (instance != null)
            instance.PurchaseProduct_Internal(productID, successCallback, failCallback);
        else
        {
            if (failCallback != null) 
                failCallback("Payment System not connected");
        }
    }

    private void PurchaseProduct_Internal(  string productID,
                                            GenericCallback successCallback,
                                            GenericCallbackWithString failCallback)
    {
        if (m_Controller == null)
        {
            if (failCallback != null)
                failCallback("Payment System not connected");
            return;
        }

        // Replaces any callbacks left from an earlier request that has not finished.
        m_ProductSuccesfullyPurchasedCallbacks = successCallback;
        m_ProductFailPurchasedCallbacks = failCallback;


        if (PrintDebugOutput)
            Debug.Log("[Payment System] ### Attempting to purchase product with ID " + productID);

        // The outcome comes back asynchronously through ProcessPurchase or OnPurchaseFailed.
        m_Controller.InitiatePurchase(productID);
    }

    public static void RestorePurchases(GenericCallback successCallback,
                                        GenericCallbackWithString failCallback)
    {
        // Calls successCallback at once without contacting the store.
        if (successCallback != null) 
            successCallback();
    }

    public void RestorePurchases_Internal(  GenericCallback successCallback,
                                            GenericCallbackWithString failCallback)
    {
        if (PrintDebugOutput)
            Debug.Log("[Payment System] ### Attempting to restore purchases (works only on Apple devices)");

        m_ProductSuccesfullyPurchasedCallbacks = successCallback;
        m_ProductFailPurchasedCallbacks = failCallback;
        m_LastError = "Restoring Purchases failed";

        // Invoke runs TriggerFailCallback by name 4 seconds later; if a restored purchase has
        // reached ProcessPurchase first, the callbacks are already cleared and it fires nothing.
        Invoke("TriggerFailCallback", 4.0f); // Apple trigger themsleves, so allow 4 seconds

        // Fetch the Apple store-specific subsystem, and call Restore
        m_Extensions.GetExtension<IAppleExtensions>().RestoreTransactions(
               (bool result) => {
                   if (result)
                   {
                       if (PrintDebugOutput)
                           Debug.Log("[Payment System] ### Restoring purchases complete");
                   }
                   else
                   {
                       m_LastError = "Restoring purchases failed";

                       if (PrintDebugOutput)
                           Debug.Log("[Payment System] ### " + m_LastError);

                       // On a false result the fail callback fires now, and the scheduled Invoke
                       // later finds both callbacks null.
                       TriggerFailCallback();                   
                   }
               });
    }

    private void TriggerFailCallback()
    {
        // Passes the current m_LastError, then clears both callbacks so a repeat call does
        // nothing.
        if (instance.m_ProductFailPurchasedCallbacks != null)
            instance.m_ProductFailPurchasedCallbacks(m_LastError);

        instance.m_ProductSuccesfullyPurchasedCallbacks = null;
        instance.m_ProductFailPurchasedCallbacks = null;
    }

    public static void UpdateProductInfo()
    {
        // Logs title, description and price for each product, and needs the controller from
        // OnInitialized.
        foreach (Product item in instance.m_Controller.products.all)
        {
            Debug.Log("[Payment System] ### " + item.metadata.localizedTitle);
            Debug.Log("[Payment System] ### " + item.metadata.localizedDescription);
            Debug.Log("[Payment System] ### " + item.metadata.localizedPriceString);
        }
    }

    public static string GetAdFreeBoostsPriceString()
    {
        // Before initialization, a fixed fallback price string is returned.
        if (instance == null || IsConnected() == false)
        {
            return "USD 4.99";
        }

        // Same chain check as OnInitialized; a missing product or metadata also gives the
        // fallback.
        if ((instance.m_Controller == null) || (instance.m_Controller.products == null) ||
            (instance.m_Controller.products.WithID(ADFREEBOOSTS) == null) ||
            (instance.m_Controller.products.WithID(ADFREEBOOSTS).metadata == null))
        {
            return "USD 4.99";
        }

        // The price string as localized by the store for the player's region.
        return instance.m_Controller.products.WithID(ADFREEBOOSTS).metadata.localizedPriceString;
    }
}
