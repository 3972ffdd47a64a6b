/*
 * Wraps OpenIAB to sell the ad-removal item. Awake publishes the instance, OnEnable and OnDisable
 * attach and detach the store event handlers, and Init starts the store connection with the given
 * options. Billing counts as ready only after the store raises billingSupportedEvent. A Purchase
 * call before then only calls Init, so the player has to press a second time. A successful
 * purchase of the admob SKU turns off AdMob through AdmobManager.
 */
using UnityEngine;
using System.Collections.Generic;
using OnePF;

public class BillingManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake wins. There is no duplicate check.
    /// </summary>
    public static BillingManager Instance;

    public const string SKU_ADMOB = "admob";
    const string PUBLIC_KEY = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    bool _isInitialized;

    Inventory _inventory;

    public bool IsInitialized
    {
        get { return _isInitialized; }
    }

	// Use this for initialization
	void Awake ()
    {
        Instance = this;
	}

    // Subscribe to events
    void OnEnable()
    {
        // Paired with OnDisable, so an object that is disabled and re-enabled doesn't end up with
        // duplicate handlers.
        OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
        OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

    }

    // Unsubscribe to events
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

    public void MapSKU()
    {
        // Maps the admob id to the identical id on the Google, iOS and Windows Phone stores.
        OpenIAB.mapSku(SKU_ADMOB, OpenIAB_Android.STORE_GOOGLE, SKU_ADMOB);
        OpenIAB.mapSku(SKU_ADMOB, OpenIAB_iOS.STORE, SKU_ADMOB);
        OpenIAB.mapSku(SKU_ADMOB, OpenIAB_WP8.STORE, SKU_ADMOB);

    }

    public void Init()
    {
        Options opt = new Options();
        // Waits up to 20 seconds for inventory and 10 seconds for store discovery. Inventory is
        // not checked during setup.
        opt.checkInventoryTimeoutMs = 20000;
        opt.discoveryTimeoutMs = 10000;
        opt.checkInventory = false;
        // Only stores with a key in storeKeys are verified, which here means Google Play with
        // PUBLIC_KEY.
        opt.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
        opt.storeKeys = new Dictionary<string, string>
        {
            {OpenIAB_Android.STORE_GOOGLE, PUBLIC_KEY}
        };
        // Prefers the store that installed the app, and otherwise the best-matching store.
        opt.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
        OpenIAB.init(opt);
    }

    public void Purchase(string SKU)
    {
        // Only billingSupportedEvent sets _isInitialized. If setup keeps failing, every press just
        // calls Init again and no purchase starts.
        if (_isInitialized)
            OpenIAB.purchaseProduct(SKU, string.Empty);
        else
            Init();
    }

    public void PurchaseSubscription(string SKU)
    {
        if (_isInitialized)
            OpenIAB.purchaseSubscription(SKU, string.Empty);
        else
            Init();
    }
    
    private void billingSupportedEvent()
    {
        _isInitialized = true;
        Debug.Log("billingSupportedEvent");
    }
    private void billingNotSupportedEvent(string error)
    {
        Debug.Log("billingNotSupportedEvent: " + error);
    }
    private void queryInventorySucceededEvent(Inventory inventory)
    {
        Debug.Log("queryInventorySucceededEvent: " + inventory);

        // A null result keeps the previous inventory.
        if (inventory != null)
        {
            _inventory = inventory;
        }
    }

    private void queryInventoryFailedEvent(string error)
    {
        Debug.Log("queryInventoryFailedEvent: " + error);
    }
    private void purchaseSucceededEvent(Purchase purchase)
    {
        Debug.Log("purchaseSucceededEvent: " + purchase);

        // Only the admob SKU has an effect; any other SKU is only logged.
        switch(purchase.Sku)
        {
            case SKU_ADMOB:
                AdmobManager.Instance.DisableAllAds();
                break;
        }
    }

    private void purchaseFailedEvent(int errorCode, string errorMessage)
    {
        Debug.Log("purchaseFailedEvent: " + errorMessage);
    }
    private void consumePurchaseSucceededEvent(Purchase purchase)
    {
        Debug.Log("consumePurchaseSucceededEvent: " + purchase);
    }
    private void consumePurchaseFailedEvent(string error)
    {
        Debug.Log("consumePurchaseFailedEvent: " + error);
    }
}
