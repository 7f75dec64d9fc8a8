/*
 * Gates and triggers interstitial, banner and rewarded video ads through AndroidUtils native
 * calls, and reports interstitial starts and ends to AnalyseManager. adPlaceMap holds each place's
 * minimum interval and last show time, while shared timestamps keep interstitials apart from each
 * other and from rewarded videos. Showing an interstitial or a video turns interstitials off until
 * the native side calls OnAdFinished or OnShowVideoAdEnd, and OnShowVideoAdEnd also blocks them
 * for ten seconds. Callbacks go to the single IAdListener set through SetAdListener.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class AdsManager: UnitySingleton<AdsManager> {
    /// <summary>
    /// Keyed by the AdsPlace values 1 through the enum's member count, as filled in SingletonInit;
    /// indexing with any other key throws KeyNotFoundException.
    /// </summary>
    private Dictionary<AdsPlace, AdPlaceInfo> adPlaceMap = new Dictionary<AdsPlace, AdPlaceInfo>();
    /// <summary>
    /// Cleared while an interstitial or rewarded video is showing and set again by the end
    /// callbacks.
    /// </summary>
    private bool enabledInterstitialAd = true;
    private IAdListener adListener;
    /// <summary>
    /// Absolute millisecond deadline; IsInterstitialDisabled reports true until it passes.
    /// </summary>
    private long disableInterstitialTime = 0;
    /// <summary>
    /// Millisecond timestamps used for the 5-second spacing checks in ShowInterstitial.
    /// </summary>
    private long lastInterstitialTime = 0;
    private long lastRewardedTime = 0;
    /// <summary>
    /// Recorded when an interstitial is shown so OnAdFinished can name it in analytics.
    /// </summary>
    private AdsPlace currentPlace;


    #region DLLImports
    [DllImport("__Internal")]
    private static extern void showInterstitalAd(string place);

    [DllImport("__Internal")]
    private static extern void showBannerAd(string place);

    [DllImport("__Internal")]
    private static extern void showNativeAd(string place);

    [DllImport("__Internal")]
    private static extern bool isShowNativeAd(string place);

    [DllImport("__Internal")]
    private static extern void removeNativeAd(string place);

    [DllImport("__Internal")]
    private static extern void removeBannerAd(string place);

    [DllImport("__Internal")]
    private static extern bool isShowBannerAd(string place);

    [DllImport("__Internal")]
    private static extern void showCrossPromoteAd();

    [DllImport("__Internal")]
    private static extern bool isRewardVideoReady();

    [DllImport("__Internal")]
    private static extern bool isInterstitialAdReady(string place);

    [DllImport("__Internal")]
    private static extern bool isNativeAdReady(string place);

    [DllImport("__Internal")]
    private static extern void showRewardVideoAd(string place);
    #endregion

    /// <summary>
    /// Each place's clock starts at init, so no interstitial can show until its interval has passed
    /// since startup.
    /// </summary>
    public override void SingletonInit() {
        int placeCount = System.Enum.GetNames(typeof(AdsPlace)).Length;

        for(int i = 1; i <= placeCount; i++) {
            AdsPlace place = (AdsPlace)i;
            AdPlaceInfo adInfo = new AdPlaceInfo();
            adInfo.interval = Constant.AdInterval;
            adInfo.lastShowTime = Utils.Instance.GetTotalMilliseconds(System.DateTime.Now);
            adPlaceMap.Add(place, adInfo);
        }
    }

    /// <summary>
    /// Takes seconds and stores milliseconds for every place, e.g. 30 becomes 30000.
    /// </summary>
    public void SetAdInterval(int interval) {
        foreach(AdPlaceInfo placeInfo in adPlaceMap.Values) {
            placeInfo.interval = interval * 1000;
        }
    }

    public void SetAdListener(IAdListener listener) {
        adListener = listener;
    }


    public bool IsRemovedAds() {
        // Reads player directly, so the player must be loaded before any ad call that checks this.
        return PlayerMan.Instance.player.removeAds;
    }

    public void ShowBannerAd(string placement) {
        if(IsRemovedAds()) {
            return;
        }

        // Skips the native show when the banner for this placement already reports shown.
        if(IsShowBannerAds(placement)) {
            return;
        }

        AndroidUtils.Instance.CallStatic("showBannerAd", placement);
    }

    public void RemoveBannerAd(string placement) {
        AndroidUtils.Instance.CallStatic("removeBannerAd", placement);
    }

    public bool IsShowBannerAds(string placement) {
        return AndroidUtils.Instance.CallStaticReturnInt("isShowBannerAd", placement) > 0;
    }

    public bool IsShowNativeAd(string placement) {
        return AndroidUtils.Instance.CallStaticReturnInt("isShowNativeAd", placement) > 0;
    }

    public bool IsNativeAdReady(string placement) {
        return AndroidUtils.Instance.CallStaticReturnInt("isNativeAdReady", placement) > 0;
    }

    public bool IsInterstitialAdReady(string placement) {
        return AndroidUtils.Instance.CallStaticReturnInt("isInterstitialAdReady", placement) > 0;
    }

    public bool ShowInterstitial(AdsPlace place) {
        // The argument is overwritten, so every interstitial uses Pass's interval, analytics name
        // and currentPlace.
        place = AdsPlace.Pass;
        // Checks run in order: the enabled flag, removed ads, the timed block, native readiness
        // (tracked as WatchISNotReady), the per-place interval, 5 s since the last interstitial
        // and 5 s since the last rewarded video. Any failure returns false without showing.
        if(!enabledInterstitialAd) {
            return false;
        }

        if(IsRemovedAds()) {
            return false;
        }

        if(IsInterstitialDisabled()) {
            return false;
        }

        AdPlaceInfo info = adPlaceMap[place];
        // Readiness and show both use the fixed placement "default", whatever the place.
        string placement = "default";
        if(!IsInterstitialAdReady(placement)) {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("name", GetAdsPlaceName(place));
            AnalyseManager.Instance.TrackEvent("WatchISNotReady", param);
            return false;
        }

        long current = Utils.Instance.GetTotalMilliseconds(System.DateTime.Now);
        Debug.Log("AdsManager showInterstitial place:" + place + ", interval:" + info.interval + ",current interval:" + (current - info.lastShowTime));
        // With interval 30000, a last show 20000 ms ago fails this check and one 30000 ms ago
        // passes.
        if(current - info.lastShowTime < info.interval) {
            return false;
        }

        long spanFromLastShow = current - lastInterstitialTime;
        if(spanFromLastShow < 5000) {
            Debug.Log("AdsManager showInterstitial interval less than 5 seconds");
            return false;
        }

        spanFromLastShow = current - lastRewardedTime;
        if(spanFromLastShow < 5000) {
            Debug.Log("AdsManager showInterstitial rewarded video disable interstitial 5 seconds");
            return false;
        }

        // Timestamps are updated before the native call, so the spacing restarts even if the
        // native side shows nothing.
        info.lastShowTime = current;

        Debug.Log("AdsManager showInterstitial place:" + place + " showed");
        lastInterstitialTime = current;

        currentPlace = place;
        Dictionary<string, string> startParam = new Dictionary<string, string>();
        startParam.Add("name", GetAdsPlaceName(place));
        AnalyseManager.Instance.TrackEvent("WatchISSourceStart", startParam);

        // Interstitials stay off until OnAdFinished turns them on again.
        EnabledInterstitial(false);
        AndroidUtils.Instance.CallStatic("showInterstitalAd", placement);
        return true;
    }

    public bool IsInterstitialDisabled() {
        long current = Utils.Instance.GetTotalMilliseconds(System.DateTime.Now);
        // The initial value of 0 lies in the past, so interstitials are not blocked until
        // DisableInterstitialWithTime is called.
        return disableInterstitialTime - current > 0;
    }

    public void ShowNativeAd(string placement) {

    }

    public void RemoveNativeAd(string placement) {
        bool isRemovedAds = IsRemovedAds();
    }

    /// <summary>
    /// Restarts one place's interval clock without showing anything; the place must be a key in
    /// adPlaceMap.
    /// </summary>
    public void SetInterstitialShowed(AdsPlace place) {
        adPlaceMap[place].lastShowTime = Utils.Instance.GetTotalMilliseconds(System.DateTime.Now);
    }

    public bool IsRewardVideoReady() {
        return AndroidUtils.Instance.CallStaticReturnInt("isRewardVideoReady") > 0;
    }

    public void ShowRewardVideoAd(string placement) {
        if(!IsRewardVideoReady()) {
            return;
        }

        // The video also holds interstitials off; OnShowVideoAdEnd turns them on again and adds a
        // 10 s block.
        EnabledInterstitial(false);
        AndroidUtils.Instance.CallStatic("showRewardVideoAd", placement);
    }

    public void EnabledInterstitial(bool enable) {
        enabledInterstitialAd = enable;
    }


    /// <summary>
    /// Replaces any earlier deadline, e.g. 10 gives now + 10000 ms.
    /// </summary>
    public void DisableInterstitialWithTime(long seconds) {
        disableInterstitialTime = Utils.Instance.GetTotalMilliseconds(System.DateTime.Now) + seconds * 1000;
    }

    /// <summary>
    /// Native callback when an interstitial closes; the JSON's channelName is passed to the
    /// listener.
    /// </summary>
    public void OnAdFinished(string json) {
        InterstitialReturnInfo returnInfo = JsonUtility.FromJson<InterstitialReturnInfo>(json);
        string channel = returnInfo.channelName;
        Debug.Log("channel :" + channel + " show interstitial ads finished");
        if(adListener != null) {
            adListener.OnInterstitialAdEnd(channel);
        }

        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("name", GetAdsPlaceName(currentPlace));
        AnalyseManager.Instance.TrackEvent("WatchISSourceEnd", param);

        EnabledInterstitial(true);
    }

    public void OnVideoAdFinished(string json) {
        Debug.Log("NativeCallBack OnVideoAdFinished");
        VideoReturnInfo returnInfo = JsonUtility.FromJson<VideoReturnInfo>(json);
        // A video that was not skipped counts as rewarded: the listener is told and the player's
        // rewarded ad count grows. Interstitials are turned on again in OnShowVideoAdEnd, not
        // here.
        bool rewarded = !returnInfo.isSkipped;
        if(adListener != null) {
            adListener.OnRewardedVideoFinished(rewarded);
        }

        if(rewarded) {
            PlayerMan.Instance.AddRewardedAdCount();
        }
    }

    public void OnShowVideoAdBegin() {
        Debug.Log("AdsManager OnShowVideoAdBegin");
        if(adListener != null) {
            Debug.Log("AdsManager OnShowVideoAdBegin 2");
            adListener.OnShowVideoAdBegin();
        }
    }

    public void OnShowVideoAdEnd() {
        Debug.Log("AdsManager OnShowVideoAdEnd");
        if(adListener != null) {
            adListener.OnShowVideoAdEnd();
        }

        EnabledInterstitial(true);
        //disable interstitial ad 10 seconds
        DisableInterstitialWithTime(10);
        // Anchors the 5-second rewarded-to-interstitial gap checked in ShowInterstitial.
        lastRewardedTime = Utils.Instance.GetTotalMilliseconds(System.DateTime.Now);
    }

    /// <summary>
    /// Lowercase analytics label; values not listed give "default".
    /// </summary>
    private string GetAdsPlaceName(AdsPlace place) {
        var str = "";

        switch (place)
        {
            case AdsPlace.Home:
                str = "home";
                break;
            case AdsPlace.Pass:
                str = "pass";
                break;
            case AdsPlace.Refresh:
                str = "refresh";
                break;
            case AdsPlace.BackGround:
                str = "background";
                break;
            case AdsPlace.Merge:
                str = "merge";
                break;
            default:
                str = "default";
                break;
        }
        return str;
    }
}
