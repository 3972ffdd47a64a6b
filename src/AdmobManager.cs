/*
 * Wraps the AdmobAd plugin in a singleton that lasts across scenes and tracks banner and
 * interstitial state from the plugin's events. Init reads the persisted disabled flag and, when
 * ads are allowed, sets up the plugin with the ids for the current platform and starts loading
 * both ad kinds. A show request made before an ad is ready is stored in a showIf flag and carried
 * out by the matching receive callback. A failed load retries at once, and dismissing an
 * interstitial starts loading the next one. DisableAllAds and EnableAllAds save the choice for
 * later calls to Init.
 */
using UnityEngine;

public class AdmobManager : MonoBehaviour
{
    /// <summary>
    /// Android ids go to the plugin in InitAdMob, and the iOS pair is used on iPhone builds.
    /// </summary>
    public string BannerIdAndroid = "YOUR_ANDROID_BANNER_AD_UNIT_ID";
    public string InterstitialIdAndroid = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
    public string BannerIdIOS = string.Empty;
    public string InterstitialIdIOS = string.Empty;

    /// <summary>
    /// The layout applies only on Android; on iPhone LoadBanner computes a pixel position instead.
    /// </summary>
    public AdmobAd.BannerAdType BannerAdType = AdmobAd.BannerAdType.SmartBanner;
    public AdmobAd.AdLayout BannerAdPosition = AdmobAd.AdLayout.BottomCenter;
    /// <summary>
    /// When true, every plugin callback is printed.
    /// </summary>
    public bool debug = false;

    public static AdmobManager Instance = null;

    /// <summary>
    /// Passed by reference to AdmobAdAgent.RetainGameObject; as a static field it is shared by
    /// every manager.
    /// </summary>
    private static bool _instanceFound;

    private bool _isInterstitialReady;
    public bool isInterstitialReady { get { return _isInterstitialReady; }
        private set
        {
            _isInterstitialReady = value;
        }
    }

    private bool _isInterstitialLoading;
    public bool isInterstitialLoading { get { return _isInterstitialLoading; } private set { _isInterstitialLoading = value; } }

    private bool _isInterstitialVisible;
    public bool isInterstitialVisible { get { return _isInterstitialVisible; } private set { _isInterstitialVisible = value; } }

    private bool _showIfInterstitialReady;
    /// <summary>
    /// Set by ShowInterstitial when nothing is ready, then carried out and cleared by
    /// OnReceiveAdInterstitial.
    /// </summary>
    public bool showIfInterstitialReady {get { return _showIfInterstitialReady; } private set { _showIfInterstitialReady = value; } }

    private bool _isBannerReady;
    public bool isBannerReady {
        get { return _isBannerReady; }
        private set
        {
            _isBannerReady = value;
        }
    }

    private bool _isBannerLoading;
    public bool isBannerLoading { get { return _isBannerLoading; } private set { _isBannerLoading = value; } }

    private bool _isBannerVisible;
    public bool isBannerVisible { get { return _isBannerVisible; } private set { _isBannerVisible = value; } }

    private bool _showIfBannerReady;
    public bool showIfBannerReady {get { return _showIfBannerReady; } private set { _showIfBannerReady = value; } }

    /// <summary>
    /// Stored as an int so it can be written straight to PlayerPrefs; only 1 counts as disabled.
    /// </summary>
    private int _isAdvertsDisabled;
    public bool isAdvertsDisabled {
        get
        {
            return _isAdvertsDisabled == 1;
        }
        private set
        {
            _isAdvertsDisabled = value ? 1 : 0;
        }
    }

    /// <summary>
    /// The first manager becomes Instance and survives scene loads; any later one destroys its own
    /// GameObject.
    /// </summary>
    void Awake()
    {
        if(!Instance)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(gameObject);
            Debug.LogWarning("You have duplicate AdMob Managers in your scene!");
        }

        AdmobAdAgent.RetainGameObject(ref _instanceFound, gameObject);

        AdmobAd.Instance();
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable stops a disabled or destroyed manager from
    /// receiving plugin events.
    /// </summary>
    private void OnEnable()
    {
        AdmobAdAgent.OnReceiveAd += OnReceiveAd;
        AdmobAdAgent.OnFailedToReceiveAd += OnFailedToReceiveAd;
        AdmobAdAgent.OnReceiveAdInterstitial += OnReceiveAdInterstitial;
        AdmobAdAgent.OnFailedToReceiveAdInterstitial += OnFailedToReceiveAdInterstitial;
        AdmobAdAgent.OnPresentScreenInterstitial += OnPresentScreenInterstitial;
        AdmobAdAgent.OnDismissScreenInterstitial += OnDismissScreenInterstitial;
        AdmobAdAgent.OnAdShown += OnAdShown;
        AdmobAdAgent.OnAdHidden += OnAdHidden;
        AdmobAdAgent.OnLeaveApplicationInterstitial += OnLeaveApplicationInterstitial;
        AdmobAdAgent.OnLeaveApplication += OnLeaveApplication;
    }

    private void OnDisable()
    {
        AdmobAdAgent.OnReceiveAd -= OnReceiveAd;
        AdmobAdAgent.OnFailedToReceiveAd -= OnFailedToReceiveAd;
        AdmobAdAgent.OnReceiveAdInterstitial -= OnReceiveAdInterstitial;
        AdmobAdAgent.OnFailedToReceiveAdInterstitial -= OnFailedToReceiveAdInterstitial;
        AdmobAdAgent.OnPresentScreenInterstitial -= OnPresentScreenInterstitial;
        AdmobAdAgent.OnDismissScreenInterstitial -= OnDismissScreenInterstitial;
        AdmobAdAgent.OnAdShown -= OnAdShown;
        AdmobAdAgent.OnAdHidden -= OnAdHidden;
        AdmobAdAgent.OnLeaveApplicationInterstitial -= OnLeaveApplicationInterstitial;
        AdmobAdAgent.OnLeaveApplication -= OnLeaveApplication;
    }

    /// <summary>
    /// A missing key is saved as 0, so adverts start enabled on first run; otherwise the stored
    /// value decides. When ads are enabled, both loads start and each ad can be shown as soon as it
    /// arrives.
    /// </summary>
    public void Init(bool showBanner = false, bool showInterstitial = false)
    {
        if (PlayerPrefs.HasKey("AdmobDisabled"))
        {
            _isAdvertsDisabled = PlayerPrefs.GetInt("AdmobDisabled");
        }
        else
        {
            _isAdvertsDisabled = 0; // default adverts enabled
            PlayerPrefs.SetInt("AdmobDisabled", _isAdvertsDisabled);
        }

        if (!isAdvertsDisabled)
        {
            InitAdMob();

            LoadBanner(showBanner);
            LoadInterstitial(showInterstitial);
        }
    }

    /// <summary>
    /// On platforms other than Android and iPhone the plugin is not initialised.
    /// </summary>
    public void InitAdMob()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AdmobAd.Instance().Init(BannerIdAndroid, InterstitialIdAndroid);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            AdmobAd.Instance().Init(BannerIdIOS, InterstitialIdIOS);
        }
    }

    /// <summary>
    /// A request is made only when none is in flight and no ready ad is waiting, so repeated calls
    /// do not stack requests.
    /// </summary>
    public void LoadInterstitial(bool showInterstitial = false)
    {
        if (!isInterstitialLoading && !isInterstitialReady)
        {
            AdmobAd.Instance().LoadInterstitialAd(true);
            isInterstitialLoading = true;
        }

        if (showInterstitial)
        {
            ShowInterstitial();
        }
    }

    public void ShowInterstitial()
    {
        if (isInterstitialReady)
        {
            AdmobAd.Instance().ShowInterstitialAd();
        }
        else
        {
            showIfInterstitialReady = true;
        }
    }

    /// <summary>
    /// Uses the same guard as LoadInterstitial. On iPhone the first numeric position is half the
    /// screen height minus half the banner height; for a screen 1136 high and a banner 100 high
    /// that gives (int)(568 - 50) = 518.
    /// </summary>
    public void LoadBanner(bool showBanner = false)
    {
        if (!isBannerLoading && !isBannerReady)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AdmobAd.Instance().LoadBannerAd(BannerAdType, BannerAdPosition, true);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Vector2 bannerSize = AdmobAd.Instance().GetAdSizeInPixels(BannerAdType);

                AdmobAd.Instance().LoadBannerAd(BannerAdType, (int)(Screen.height/2f - bannerSize.y/2f), 0, true);
            }

            isBannerLoading = true;
        }

        if (showBanner)
        {
            ShowBanner();
        }
    }

    public void ShowBanner()
    {
        if (isBannerReady)
        {
            AdmobAd.Instance().ShowBannerAd();
        }
        else
        {
            showIfBannerReady = true;
        }
    }

    /// <summary>
    /// Also cancels any pending show, so a banner that arrives later stays hidden.
    /// </summary>
    public void HideBanner()
    {
        isBannerVisible = false;
        showIfBannerReady = false;
        AdmobAd.Instance().HideBannerAd();
    }

    public void RefreshBanner()
    {
        AdmobAd.Instance().RefreshBannerAd();
    }

    /// <summary>
    /// Clearing ready lets the next LoadBanner request a fresh banner.
    /// </summary>
    public void DestroyBanner()
    {
        isBannerReady = false;
        AdmobAd.Instance().DestroyBannerAd();
    }

    /// <summary>
    /// The setter writes 1 to the backing int, and saving it makes later calls to Init skip
    /// loading.
    /// </summary>
    public void DisableAllAds()
    {
        AdmobAd.Instance().DisableAd();
        isAdvertsDisabled = true;
        PlayerPrefs.SetInt("AdmobDisabled", _isAdvertsDisabled);
    }

    public void EnableAllAds()
    {
        AdmobAd.Instance().EnableAd();
        isAdvertsDisabled = false;
        PlayerPrefs.SetInt("AdmobDisabled", _isAdvertsDisabled);
    }

    #region AdMob Callbacks
    // Banner Callbacks
    void OnReceiveAd()
    {
        if (debug) print(GetType().ToString() + " - OnReceiveAd() Fired.");
        // Ready is set before ShowBanner, so its ready check passes; the pending show is then
        // dropped.
        isBannerReady = true;
        isBannerLoading = false;
        if (showIfBannerReady)
        {
            ShowBanner();
            showIfBannerReady = false;
        }
    }

    /// <summary>
    /// Retries at once and carries any pending show into the new request, unless ads have been
    /// disabled in the meantime.
    /// </summary>
    void OnFailedToReceiveAd(string error)
    {
        if (debug) print(GetType().ToString() + " - OnFailedToReceiveAd() Fired. Error: " + error);
        isBannerLoading = false;

        // try to load again and also show
        if (!isAdvertsDisabled)
        {
            LoadBanner(showIfBannerReady);
        }
    }

    void OnAdShown()
    {
        if (debug) print(GetType().ToString() + " - OnAdShown() Fired.");

        isBannerVisible = true;
    }

    void OnAdHidden()
    {
        if (debug) print(GetType().ToString() + " - OnAdHidden() Fired.");

        isBannerVisible = false;
    }

    void OnLeaveApplication()
    {
        if (debug) print(GetType().ToString() + " - OnLeaveApplication() Fired.");
        // Leaving the app through the banner is logged as a click.
        GoogleAnalytics.Instance.LogEvent("AdMob Clicks", "Banner clicked", string.Empty, 0);
    }

    // Interstitial Callbacks
    void OnReceiveAdInterstitial()
    {
        if (debug) print(GetType().ToString() + " - OnReceiveAdInterstitial() Fired.");
        isInterstitialReady = true;
        isInterstitialLoading = false;

        if (showIfInterstitialReady)
        {
            ShowInterstitial();
            showIfInterstitialReady = false;
        }
    }
    
    void OnFailedToReceiveAdInterstitial(string error)
    {
        if (debug) print(GetType().ToString() + " - OnFailedToReceiveAdInterstitial() Fired. Error: " + error);

        // Clearing loading lets LoadInterstitial's guard allow a new request, and any pending show
        // is kept.
        isInterstitialLoading = false;
        LoadInterstitial(showIfInterstitialReady);
    }

    void OnPresentScreenInterstitial()
    {
        if (debug) print(GetType().ToString() + " - OnPresentScreenInterstitial() Fired.");

        // The shown ad is used up, so clearing ready is what lets the reload in
        // OnDismissScreenInterstitial get past its guard.
        isInterstitialReady = false;
        isInterstitialVisible = true;
    }
    
    void OnDismissScreenInterstitial()
    {
        if (debug) print(GetType().ToString() + " - OnDismissScreenInterstitial() Fired.");

        isInterstitialVisible = false;
        LoadInterstitial(false); // Now let's cache one right away for next time.
    }
    
    void OnLeaveApplicationInterstitial()
    {
        if (debug) print(GetType().ToString() + " - OnLeaveApplicationInterstitial() Fired.");
        GoogleAnalytics.Instance.LogEvent("AdMob Clicks", "Interstitial clicked", string.Empty, 0);
    }

    #endregion
}
