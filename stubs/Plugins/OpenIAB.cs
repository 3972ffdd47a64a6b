// Stand-in for the OpenIAB billing plug-in: a store that answers unpaid. init answers
// billingSupportedEvent; every purchase is refused through purchaseFailedEvent. Each call prints
// `billing: `. Nothing in it can sell. Own code, written from the callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
    public enum OptionsVerifyMode { VERIFY_ONLY_KNOWN }
    public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

    public class Options
    {
        public int checkInventoryTimeoutMs;
        public int discoveryTimeoutMs;
        public bool checkInventory;
        public OptionsVerifyMode verifyMode;
        public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
        public SearchStrategy storeSearchStrategy;
    }

    public static class OpenIAB_Android { public const string STORE_GOOGLE = "com.google.play"; }
    public static class OpenIAB_iOS { public const string STORE = "appstore"; }
    public static class OpenIAB_WP8 { public const string STORE = "wp8"; }

    public class Inventory { }

    public class Purchase
    {
        public string Sku { get; private set; }
        public Purchase(string sku) { Sku = sku; }
        public override string ToString() { return "Purchase " + Sku; }
    }

    public static class OpenIABEventManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
        internal static void PurchaseFailed(int code, string message) { if (purchaseFailedEvent != null) purchaseFailedEvent(code, message); }
    }

    public static class OpenIAB
    {
        public static void mapSku(string sku, string storeName, string storeSku)
        {
            Debug.Log("billing: mapSku " + sku + " " + storeName + " " + storeSku);
        }

        /// <summary>
        /// The options are ignored, and billingSupportedEvent is raised inside this call whatever
        /// they hold.
        /// </summary>
        public static void init(Options options)
        {
            Debug.Log("billing: init");
            OpenIABEventManager.BillingSupported();
        }

        /// <summary>
        /// No store is asked: purchaseFailedEvent is raised inside this call with code 1, and the
        /// payload is ignored.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload = "")
        {
            Debug.Log("billing: purchaseProduct " + sku + " refused, unpaid");
            OpenIABEventManager.PurchaseFailed(1, "unpaid");
        }

        public static void purchaseSubscription(string sku, string developerPayload = "")
        {
            Debug.Log("billing: purchaseSubscription " + sku + " refused, unpaid");
            OpenIABEventManager.PurchaseFailed(1, "unpaid");
        }
    }
}
