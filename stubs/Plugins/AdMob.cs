// Stand-in for the AdMob plug-in (AdmobAd and AdmobAdAgent): a plain ad service with no ads. Each
// call prints `admob: ` and what was asked; it never raises the agent's events, so no ad is ever
// ready or shown. Own code, written from the callers.
using System;
using UnityEngine;

public class AdmobAd
{
    public enum BannerAdType { SmartBanner }
    public enum AdLayout { BottomCenter }

    static readonly AdmobAd instance = new AdmobAd();
    public static AdmobAd Instance() { return instance; }

    static void Asked(string what) { Debug.Log("admob: " + what); }

    public void Init(string bannerId, string interstitialId) { Asked("Init " + bannerId + " " + interstitialId); }
    public void LoadBannerAd(BannerAdType type, AdLayout layout, bool hide) { Asked("LoadBannerAd " + type + " " + layout); }
    public void LoadBannerAd(BannerAdType type, int x, int y, bool hide) { Asked("LoadBannerAd " + type + " at " + x + "," + y); }
    public void ShowBannerAd() { Asked("ShowBannerAd"); }
    public void HideBannerAd() { Asked("HideBannerAd"); }
    public void RefreshBannerAd() { Asked("RefreshBannerAd"); }
    public void DestroyBannerAd() { Asked("DestroyBannerAd"); }
    public void LoadInterstitialAd(bool hide) { Asked("LoadInterstitialAd"); }
    public void ShowInterstitialAd() { Asked("ShowInterstitialAd"); }
    public void DisableAd() { Asked("DisableAd"); }
    public void EnableAd() { Asked("EnableAd"); }

    public Vector2 GetAdSizeInPixels(BannerAdType type)
    {
        Asked("GetAdSizeInPixels " + type);
        return new Vector2(320, 50);
    }
}

public static class AdmobAdAgent
{
    public static event Action OnReceiveAd;
    public static event Action<string> OnFailedToReceiveAd;
    public static event Action OnReceiveAdInterstitial;
    public static event Action<string> OnFailedToReceiveAdInterstitial;
    public static event Action OnPresentScreenInterstitial;
    public static event Action OnDismissScreenInterstitial;
    public static event Action OnAdShown;
    public static event Action OnAdHidden;
    public static event Action OnLeaveApplicationInterstitial;
    public static event Action OnLeaveApplication;

    /// <summary>Keeps the ad manager's object for the whole run.</summary>
    public static void RetainGameObject(ref bool found, GameObject go)
    {
        if (!found) UnityEngine.Object.DontDestroyOnLoad(go);
        found = true;
    }
}
