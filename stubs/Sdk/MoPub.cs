// Stand-in for the MoPub ad network SDK (MoPub, MoPubManager, MoPubAdPosition, AdZoneInit): a plain
// stand-in written from its callers in src/FenvaZo/. Every ad is there at once and answers on the
// next frame, as a network answers after the call returns: a request raises the unit's loaded
// event, an interstitial shown raises dismissed, a rewarded video shown raises its reward then
// closed, and a banner created and shown raises loaded with its height.
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public enum MoPubAdPosition
{
    BottomCenter
}

public static class MoPub
{
    /// <summary>
    /// The height in pixels that a shown banner reports.
    /// </summary>
    public const float BannerHeight = 150f;

    // The banner units created and not yet destroyed.
    private static readonly HashSet<string> createdBanners = new HashSet<string>();

    #region Plugins
    // The ad networks behind a unit need no loading here.
    public static void loadBannerPluginsForAdUnits(string[] _adUnitIds)
    {
    }

    public static void loadInterstitialPluginsForAdUnits(string[] _adUnitIds)
    {
    }

    public static void loadRewardedVideoPluginsForAdUnits(string[] _adUnitIds)
    {
    }
    #endregion

    #region Banner
    public static void createBanner(string _adUnitId, MoPubAdPosition _position)
    {
        Debug.Log("MoPub: banner created for ad unit " + _adUnitId + " at " + _position);
        createdBanners.Add(_adUnitId);
    }

    public static void showBanner(string _adUnitId, bool _show)
    {
        if (_show && createdBanners.Contains(_adUnitId))
        {
            MoPubManager.RaiseNextFrame(MoPubManager.RaiseAdLoaded, BannerHeight);
        }
    }

    public static void destroyBanner(string _adUnitId)
    {
        createdBanners.Remove(_adUnitId);
    }
    #endregion

    #region Interstitial
    public static void requestInterstitialAd(string _adUnitId, string _keywords)
    {
        MoPubManager.RaiseNextFrame(MoPubManager.RaiseInterstitialLoaded, _adUnitId);
    }

    public static void showInterstitialAd(string _adUnitId)
    {
        Debug.Log("MoPub: interstitial shown for ad unit " + _adUnitId);
        MoPubManager.RaiseNextFrame(MoPubManager.RaiseInterstitialDismissed, _adUnitId);
    }
    #endregion

    #region Rewarded Video
    public static void initializeRewardedVideo()
    {
    }

    public static void requestRewardedVideo(string _adUnitId, string[] _mediationSettings, string _keywords,
                                            double _latitude, double _longitude, string _customerId)
    {
        MoPubManager.RaiseNextFrame(MoPubManager.RaiseRewardedVideoLoaded, _adUnitId);
    }

    public static void showRewardedVideo(string _adUnitId)
    {
        Debug.Log("MoPub: rewarded video shown for ad unit " + _adUnitId);
        MoPubManager.RaiseNextFrame(MoPubManager.RaiseRewardedVideoWatched, _adUnitId);
    }
    #endregion
}

/// <summary>
/// The ad network's answers, as static events for every unit.
/// </summary>
public static class MoPubManager
{
    public class RewardedVideoData
    {
        public string adUnitId;
    }

    #region Events
    public static event Action<float> onAdLoadedEvent;
    public static event Action<string> onAdFailedEvent;
    public static event Action<string> onAdClickedEvent;

    public static event Action<string> onInterstitialLoadedEvent;
    public static event Action<string> onInterstitialFailedEvent;
    public static event Action<string> onInterstitialDismissedEvent;
    public static event Action<string> onInterstitialExpiredEvent;
    public static event Action<string> onInterstitialClickedEvent;

    public static event Action<string> onRewardedVideoLoadedEvent;
    public static event Action<string> onRewardedVideoFailedEvent;
    public static event Action<string> onRewardedVideoFailedToPlayEvent;
    public static event Action<string> onRewardedVideoExpiredEvent;
    public static event Action<string> onRewardedVideoShownEvent;
    public static event Action<string> onRewardedVideoClickedEvent;
    public static event Action<string> onRewardedVideoClosedEvent;
    public static event Action<string> onRewardedVideoLeavingApplicationEvent;
    public static event Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;
    #endregion

    static MoPubManager()
    {
        Debug.Log("MoPubManager: ready for ad network events");
    }

    #region Raising
    /// <summary>
    /// Raises an answer on the next frame, from a MEC coroutine.
    /// </summary>
    internal static void RaiseNextFrame<T>(Action<T> _raise, T _argument)
    {
        Timing.RunCoroutine(AfterOneFrame(_raise, _argument));
    }

    private static IEnumerator<float> AfterOneFrame<T>(Action<T> _raise, T _argument)
    {
        yield return Timing.WaitForOneFrame;
        _raise(_argument);
    }

    internal static void RaiseAdLoaded(float _height)
    {
        if (onAdLoadedEvent != null)
            onAdLoadedEvent(_height);
    }

    internal static void RaiseInterstitialLoaded(string _adUnitId)
    {
        if (onInterstitialLoadedEvent != null)
            onInterstitialLoadedEvent(_adUnitId);
    }

    internal static void RaiseInterstitialDismissed(string _adUnitId)
    {
        if (onInterstitialDismissedEvent != null)
            onInterstitialDismissedEvent(_adUnitId);
    }

    internal static void RaiseRewardedVideoLoaded(string _adUnitId)
    {
        if (onRewardedVideoLoadedEvent != null)
            onRewardedVideoLoadedEvent(_adUnitId);
    }

    /// <summary>
    /// A video watched to its end: the reward, then the close.
    /// </summary>
    internal static void RaiseRewardedVideoWatched(string _adUnitId)
    {
        if (onRewardedVideoReceivedRewardEvent != null)
            onRewardedVideoReceivedRewardEvent(new RewardedVideoData { adUnitId = _adUnitId });
        if (onRewardedVideoClosedEvent != null)
            onRewardedVideoClosedEvent(_adUnitId);
    }
    #endregion
}

/// <summary>
/// Starts the ad networks behind MoPub; none needs starting here.
/// </summary>
public static class AdZoneInit
{
    public static void Initialize()
    {
        Debug.Log("AdZoneInit: ad networks initialized");
    }
}
