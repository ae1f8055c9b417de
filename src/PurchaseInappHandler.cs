/*
 * Wraps OpenIAB in-app billing for the Google store in one persistent component. Start keeps the
 * first instance, subscribes to the library's billing events, maps each product and pack SKU to an
 * identical store SKU, and initializes billing. Each Purchase overload builds a SKU from a price,
 * records one pending callback and starts the store flow. The purchase-succeeded event then
 * consumes the item and invokes whichever callback is recorded. Failure, inventory and consume
 * events are only logged.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;
using OnePF;

public class PurchaseInappHandler : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start; any later copy destroys its own GameObject instead
    /// of registering.
    /// </summary>
    public static PurchaseInappHandler mInstance = null;
    /// <summary>
    /// At most one of these two callbacks is set at a time: each Purchase overload assigns its own
    /// and nulls the other, so a new purchase replaces any pending one.
    /// </summary>
    private Action<bool> purchaseCallback = null;
    private UnityEngine.Events.UnityEvent purchaseCallback2 = null;
    /// <summary>
    /// Lock object that serializes the consume-and-report step in purchaseSucceededEvent.
    /// </summary>
    private System.Object syncObject = new System.Object();

    void Start()
    {
        // Unity's bool conversion treats a destroyed instance as false, so if the kept object is
        // ever destroyed, a later handler can take over even though mInstance still holds the old
        // reference.
        if (mInstance) Destroy(gameObject);
        else
        {
            mInstance = this;
            // Only the kept instance subscribes; a destroyed duplicate still runs OnDisable, where
            // removing a handler that was never added has no effect.
            OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
            OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
            OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

            // Names here must match what Purchase builds: the prefix plus the price with
            // punctuation removed, so an item priced "0.99" resolves to the 099 entry.
            OpenIAB.mapSku("archerfight_product_jdi_099", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_099");
            OpenIAB.mapSku("archerfight_product_jdi_199", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_199");
            OpenIAB.mapSku("archerfight_product_jdi_299", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_299");
            OpenIAB.mapSku("archerfight_product_jdi_499", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_499");
            OpenIAB.mapSku("archerfight_product_jdi_599", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_599");
            OpenIAB.mapSku("archerfight_product_jdi_699", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_699");
            OpenIAB.mapSku("archerfight_product_jdi_899", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_899");
            OpenIAB.mapSku("archerfight_product_jdi_999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_999");
            OpenIAB.mapSku("archerfight_product_jdi_1399", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_1399");
            OpenIAB.mapSku("archerfight_product_jdi_1499", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_1499");
            OpenIAB.mapSku("archerfight_product_jdi_1999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_1999");
            OpenIAB.mapSku("archerfight_product_jdi_2099", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_2099");
            OpenIAB.mapSku("archerfight_product_jdi_2999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_2999");
            OpenIAB.mapSku("archerfight_product_jdi_3999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_3999");
            OpenIAB.mapSku("archerfight_product_jdi_5999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_5999");
            OpenIAB.mapSku("archerfight_product_jdi_7999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_7999");
            OpenIAB.mapSku("archerfight_product_jdi_8999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_8999");
            OpenIAB.mapSku("archerfight_product_jdi_11999", OpenIAB_Android.STORE_GOOGLE, "archerfight_product_jdi_11999");

            // Pack SKUs are reached through the float overload of Purchase, which formats the
            // price itself.
            OpenIAB.mapSku("archerfight_pack_jdi_099", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_099");
            OpenIAB.mapSku("archerfight_pack_jdi_199", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_199");
            OpenIAB.mapSku("archerfight_pack_jdi_299", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_299");
            OpenIAB.mapSku("archerfight_pack_jdi_399", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_399");
            OpenIAB.mapSku("archerfight_pack_jdi_499", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_499");
            OpenIAB.mapSku("archerfight_pack_jdi_599", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_599");
            OpenIAB.mapSku("archerfight_pack_jdi_699", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_699");
            OpenIAB.mapSku("archerfight_pack_jdi_799", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_799");
            OpenIAB.mapSku("archerfight_pack_jdi_899", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_899");
            OpenIAB.mapSku("archerfight_pack_jdi_999", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_999");
            OpenIAB.mapSku("archerfight_pack_jdi_1099", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1099");
            OpenIAB.mapSku("archerfight_pack_jdi_1199", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1199");
            OpenIAB.mapSku("archerfight_pack_jdi_1299", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1299");
            OpenIAB.mapSku("archerfight_pack_jdi_1399", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1399");
            OpenIAB.mapSku("archerfight_pack_jdi_1499", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1499");
            OpenIAB.mapSku("archerfight_pack_jdi_1599", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1599");
            OpenIAB.mapSku("archerfight_pack_jdi_1699", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1699");
            OpenIAB.mapSku("archerfight_pack_jdi_1799", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1799");
            OpenIAB.mapSku("archerfight_pack_jdi_1899", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1899");
            OpenIAB.mapSku("archerfight_pack_jdi_1999", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_1999");
            OpenIAB.mapSku("archerfight_pack_jdi_2099", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2099");
            OpenIAB.mapSku("archerfight_pack_jdi_2199", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2199");
            OpenIAB.mapSku("archerfight_pack_jdi_2299", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2299");
            OpenIAB.mapSku("archerfight_pack_jdi_2399", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2399");
            OpenIAB.mapSku("archerfight_pack_jdi_2499", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2499");
            OpenIAB.mapSku("archerfight_pack_jdi_2599", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2599");
            OpenIAB.mapSku("archerfight_pack_jdi_2699", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2699");
            OpenIAB.mapSku("archerfight_pack_jdi_2799", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2799");
            OpenIAB.mapSku("archerfight_pack_jdi_2899", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2899");
            OpenIAB.mapSku("archerfight_pack_jdi_2999", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_2999");
            OpenIAB.mapSku("archerfight_pack_jdi_3099", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3099");
            OpenIAB.mapSku("archerfight_pack_jdi_3199", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3199");
            OpenIAB.mapSku("archerfight_pack_jdi_3299", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3299");
            OpenIAB.mapSku("archerfight_pack_jdi_3399", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3399");
            OpenIAB.mapSku("archerfight_pack_jdi_3499", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3499");
            OpenIAB.mapSku("archerfight_pack_jdi_3599", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3599");
            OpenIAB.mapSku("archerfight_pack_jdi_3699", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3699");
            OpenIAB.mapSku("archerfight_pack_jdi_3799", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3799");
            OpenIAB.mapSku("archerfight_pack_jdi_3899", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3899");
            OpenIAB.mapSku("archerfight_pack_jdi_3999", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_3999");
            OpenIAB.mapSku("archerfight_pack_jdi_4099", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4099");
            OpenIAB.mapSku("archerfight_pack_jdi_4199", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4199");
            OpenIAB.mapSku("archerfight_pack_jdi_4299", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4299");
            OpenIAB.mapSku("archerfight_pack_jdi_4399", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4399");
            OpenIAB.mapSku("archerfight_pack_jdi_4499", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4499");
            OpenIAB.mapSku("archerfight_pack_jdi_4599", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4599");
            OpenIAB.mapSku("archerfight_pack_jdi_4699", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4699");
            OpenIAB.mapSku("archerfight_pack_jdi_4799", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4799");
            OpenIAB.mapSku("archerfight_pack_jdi_4899", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4899");
            OpenIAB.mapSku("archerfight_pack_jdi_4999", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_4999");
            OpenIAB.mapSku("archerfight_pack_jdi_5499", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_5499");
            OpenIAB.mapSku("archerfight_pack_jdi_5999", OpenIAB_Android.STORE_GOOGLE, "archerfight_pack_jdi_5999");

            InitBilling();

            // Keeps the single billing handler alive across scene loads, so its stored callbacks
            // and event subscriptions survive.
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Unsubscribes every handler so a disabled or destroyed instance stops receiving OpenIAB
    /// events.
    /// </summary>
    void OnDisable()
    {
        OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
    }

    /// <summary>
    /// Restricts OpenIAB to the Google store and supplies that store's key. It verifies every
    /// purchase and turns off the inventory check. It allows 10000 ms for store discovery and sets
    /// a 20000 ms inventory timeout.
    /// </summary>
    public void InitBilling()
    {
        string _base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        Options opt = new Options();
        opt.checkInventoryTimeoutMs = 20000;
        opt.discoveryTimeoutMs = 10000;
        opt.checkInventory = false;
        opt.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
        opt.prefferedStoreNames = new string[] { OpenIAB_Android.STORE_GOOGLE };
        opt.availableStoreNames = new string[] { OpenIAB_Android.STORE_GOOGLE };
        opt.storeKeys = new Dictionary<string, string> { { OpenIAB_Android.STORE_GOOGLE, _base64EncodedPublicKey } };
        opt.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
        OpenIAB.init(opt);
    }

    /// <summary>
    /// Reads the price string of shop item index from ShopCoinPref.sinstance.items, so index must
    /// lie within that collection. For example, a price "1.99" loses its dot and yields
    /// archerfight_product_jdi_199.
    /// </summary>
    public void Purchase(UnityEngine.Events.UnityEvent action,int index)
    {
        purchaseCallback2 = action;
        purchaseCallback = null;
        // The pattern keeps letters, digits, spaces and hyphens, so a price containing spaces or
        // hyphens produces a SKU that matches none of the mapped names.
        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9 -]");
        string product_str = "archerfight_product_jdi_" + rgx.Replace(ShopCoinPref.sinstance.items[index].price, String.Empty);
        OpenIAB.purchaseProduct(product_str, String.Empty);
    }

    /// <summary>
    /// price.ToString() uses the current culture, but the regex strips a dot or comma alike. For
    /// example, 4.99f gives "4.99" and then archerfight_pack_jdi_499. A whole value such as 5f
    /// formats as "5", giving archerfight_pack_jdi_5.
    /// </summary>
    public void Purchase(System.Action<bool> action, float price)
    {
        purchaseCallback = action;
        purchaseCallback2 = null;
        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9 -]");
        string product_str = "archerfight_pack_jdi_" + rgx.Replace(price.ToString(), String.Empty);
        OpenIAB.purchaseProduct(product_str, String.Empty);
    }

    /// <summary>
    /// Calls the Action&lt;bool&gt; with true when it is set, and otherwise calls the UnityEvent.
    /// The SKU argument is not read, so the success goes to whichever Purchase call ran last.
    /// </summary>
    void successpurchase(string iap_packname)
    {
        if (purchaseCallback != null)
        {
            purchaseCallback(true);
        }
        else if (purchaseCallback2 != null)
        {
            purchaseCallback2.Invoke();
        }
    }

    #region Events

    // event fires after connection
    private void billingSupportedEvent()
    {
        // Logging is the only response, so Purchase calls proceed the same way whether or not
        // billing connected.
        Debug.Log("billingSupportedEvent");
    }

    private void billingNotSupportedEvent(string error)
    {
        // An unsupported store is only logged; nothing here stops later Purchase calls from
        // reaching OpenIAB.
        Debug.Log("billingNotSupportedEvent: " + error);
    }

    private void queryInventorySucceededEvent(Inventory inventory)
    {
        // Inventory results are only logged; this class never reads owned items from them.
        Debug.Log("queryInventorySucceededEvent: " + inventory);

    }

    private void queryInventoryFailedEvent(string error)
    {
        Debug.Log("queryInventoryFailedEvent: " + error);

    }

    private void purchaseSucceededEvent(Purchase purchase)
    {
        // Consumes first so a consumable SKU can be bought again, then reports success.
        // consumeProduct only starts the consume: its outcome arrives later through the consume
        // events, so the callback does not wait for it.
        Debug.Log("purchaseSucceededEvent: " + purchase);
        lock (syncObject)
        {
            OpenIAB.consumeProduct(purchase);
            successpurchase(purchase.Sku);
        }
    }

    private void purchaseFailedEvent(int errorCode, string errorMessage)
    {
        // Only logs; neither stored callback is invoked, so a caller waiting on an Action<bool>
        // never receives false from this path.
        Debug.Log("purchaseFailedEvent: " + errorMessage);

        
    }

    private void consumePurchaseSucceededEvent(Purchase purchase)
    {
        // A completed consume is only logged; the purchase callback has already run in
        // purchaseSucceededEvent.
        Debug.Log("consumePurchaseSucceededEvent: " + purchase);

    }

    private void consumePurchaseFailedEvent(string error)
    {
        // A failed consume is only logged and does not reverse the success already reported to the
        // purchase callback.
        Debug.Log("consumePurchaseFailedEvent: " + error);

    }
    #endregion

}
