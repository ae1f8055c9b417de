// Stand-in for the OpenIAB billing library, which can't be had here: only what src/ calls. No
// store is reached and nothing is charged: every purchase is answered unpaid, unless a test's own
// call sets paid.
using System;
using System.Collections.Generic;

namespace OnePF
{
    public static class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
    }

    public enum OptionsVerifyMode
    {
        VERIFY_EVERYTHING,
    }

    public enum SearchStrategy
    {
        INSTALLER_THEN_BEST_FIT,
    }

    public class Options
    {
        public int checkInventoryTimeoutMs;
        public int discoveryTimeoutMs;
        public bool checkInventory;
        public OptionsVerifyMode verifyMode;
        public string[] prefferedStoreNames;
        public string[] availableStoreNames;
        public Dictionary<string, string> storeKeys;
        public SearchStrategy storeSearchStrategy;
    }

    public class Inventory
    {
    }

    public class Purchase
    {
        public string Sku;

        public override string ToString() => "SKU:" + Sku;
    }

    public static class OpenIABEventManager
    {
        public static Action billingSupportedEvent;
        public static Action<string> billingNotSupportedEvent;
        public static Action<Inventory> queryInventorySucceededEvent;
        public static Action<string> queryInventoryFailedEvent;
        public static Action<Purchase> purchaseSucceededEvent;
        public static Action<int, string> purchaseFailedEvent;
        public static Action<Purchase> consumePurchaseSucceededEvent;
        public static Action<string> consumePurchaseFailedEvent;
    }

    public static class OpenIAB
    {
        internal static readonly Dictionary<string, string> skus = new Dictionary<string, string>();
        internal static readonly List<Purchase> sold = new List<Purchase>();
        /// <summary>Whether the user pays; only a test's own call sets it.</summary>
        internal static bool paid;

        /// <summary>
        /// storeName is ignored here, so each SKU keeps one store SKU for all stores. The real
        /// OpenIAB keeps a separate mapping for each store.
        /// </summary>
        public static void mapSku(string sku, string storeName, string storeSku)
        {
            skus[sku] = storeSku;
        }

        public static void init(Options options)
        {
            foreach (var store in options.availableStoreNames)
                if (options.storeKeys.ContainsKey(store))
                {
                    OpenIABEventManager.billingSupportedEvent?.Invoke();
                    return;
                }
            OpenIABEventManager.billingNotSupportedEvent?.Invoke("no store has a key");
        }

        /// <summary>
        /// developerPayload is ignored here. The real OpenIAB passes it to the store along with the
        /// purchase.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload = "")
        {
            if (!skus.ContainsKey(sku))
                OpenIABEventManager.purchaseFailedEvent?.Invoke(-1, "unknown SKU: " + sku);
            else if (!paid)
                OpenIABEventManager.purchaseFailedEvent?.Invoke(1, "user canceled: " + sku);
            else
            {
                var purchase = new Purchase { Sku = sku };
                sold.Add(purchase);
                OpenIABEventManager.purchaseSucceededEvent?.Invoke(purchase);
            }
        }

        public static void consumeProduct(Purchase purchase)
        {
            if (sold.Remove(purchase))
                OpenIABEventManager.consumePurchaseSucceededEvent?.Invoke(purchase);
            else
                OpenIABEventManager.consumePurchaseFailedEvent?.Invoke("not owned: " + purchase);
        }
    }
}
