using FenvaZo;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The publisher SDK's front: premium, ads, A/B cohorts, analytics and purchases. The first call
/// sets the SDK up; it is set up again when its kept behaviour is gone (a new run destroyed it).
/// </summary>
public static class VoodooSauce
{
    #region Variables
    private const string PremiumKey = "VoodooSauce_Premium";
    private const string CohortKey = "VoodooSauce_Cohort";
    private const string ControlCohort = "Control";

    private static DalmevanSettings settings;
    private static DalmevanSauceBehaviour sdkBehaviour;
    private static IPurchaseDelegate purchaseDelegate;
    #endregion

    #region Setup
    /// <summary>
    /// Loads the settings and gives the ads their units, once for the life of the SDK's behaviour.
    /// </summary>
    private static void SetUp()
    {
        if (sdkBehaviour != null)
        {
            return;
        }
        sdkBehaviour = DalmevanSauceBehaviour.Instance;

        settings = Resources.Load<DalmevanSettings>("DalmevanSettings");
        DalmevanAds.Init();
        DalmevanAds.SetAdUnit(AdUnitType.Banner, settings.BannerAdUnit);
        DalmevanAds.SetAdUnit(AdUnitType.Interstitial, settings.InterstitialAdUnit);
        DalmevanAds.SetAdUnit(AdUnitType.RewardedVideo, settings.RewardedVideoAdUnit);
    }
    #endregion

    #region Premium
    public static bool IsPremium()
    {
        SetUp();
        return PlayerPrefs.GetInt(PremiumKey, 0) == 1;
    }

    /// <summary>
    /// Called for a paid remove-ads product; kept in PlayerPrefs.
    /// </summary>
    public static void EnablePremium()
    {
        SetUp();
        PlayerPrefs.SetInt(PremiumKey, 1);
        PlayerPrefs.Save();
    }
    #endregion

    #region Ads
    public static void ShowBanner(System.Action<float> _onBannerDisplayed)
    {
        SetUp();
        // Premium players get no banner.
        if (IsPremium())
        {
            return;
        }
        DalmevanAds.ShowBanner(_onBannerDisplayed);
    }

    public static void HideBanner()
    {
        SetUp();
        DalmevanAds.HideBanner();
    }

    public static void ShowInterstitial(System.Action _onComplete)
    {
        SetUp();
        // Premium players get no interstitial, but callers still get their completion.
        if (IsPremium())
        {
            if (_onComplete != null)
            {
                _onComplete();
            }
            return;
        }
        DalmevanAds.ShowInterstitial(_onComplete);
    }

    public static void ShowRewardedVideo(System.Action<bool> _onComplete)
    {
        SetUp();
        DalmevanAds.ShowRewardedVideo(_onComplete);
    }

    public static bool IsRewardedVideoAvailable()
    {
        SetUp();
        return DalmevanAds.IsRewardedVideoAvailable();
    }

    public static void SetInterstitialAdsDisplayConditions(int _delayInSecondsBeforeFirstInterstitialAd,
                                                           int _delayInSecondsBetweenInterstitialAds,
                                                           int _maxGamesBetweenInterstitialAds)
    {
        SetUp();
        DalmevanAds.SetInterstitialAdsDisplayConditions(_delayInSecondsBeforeFirstInterstitialAd,
                                                        _delayInSecondsBetweenInterstitialAds,
                                                        _maxGamesBetweenInterstitialAds);
    }
    #endregion

    #region Cohorts
    public static bool IsPlayerPartOfCohort(string _cohort)
    {
        SetUp();
        return GetPlayerCohort() == _cohort;
    }

    /// <summary>
    /// The settings' forced cohort when one is set (none: an empty name), else the cohort drawn
    /// once among the running A/B tests and "Control", kept in PlayerPrefs.
    /// </summary>
    private static string GetPlayerCohort()
    {
        DebugForcedCohort _forcedCohort = settings.DebugForcedCohort;
        if (_forcedCohort != null && _forcedCohort.IsNotEmpty())
        {
            return _forcedCohort.HasForcedNoCohort() ? string.Empty : _forcedCohort.GetCohort();
        }

        string _cohort = PlayerPrefs.GetString(CohortKey, string.Empty);
        if (_cohort == string.Empty)
        {
            string[] _tests = settings.RunningABTests;
            int _draw = Random.Range(0, _tests.Length + 1);
            _cohort = _draw < _tests.Length ? _tests[_draw] : ControlCohort;
            PlayerPrefs.SetString(CohortKey, _cohort);
            PlayerPrefs.Save();
            Debug.Log("VoodooSauce: player drawn into cohort " + _cohort);
        }
        return _cohort;
    }
    #endregion

    #region Analytics
    public static void TrackTenjinCustomEvent(string _eventName)
    {
        SetUp();
        GameAnalytics.NewDesignEvent(_eventName);
    }
    #endregion

    #region Purchases
    public static void RegisterPurchaseDelegate(IPurchaseDelegate _purchaseDelegate)
    {
        SetUp();
        purchaseDelegate = _purchaseDelegate;
    }

    public static void Purchase(string _productId)
    {
        SetUp();
        PurchaseFailureReason _failureReason;
        bool _paid = BillingStore.Purchase(_productId, out _failureReason);
        if (purchaseDelegate == null)
        {
            return;
        }

        if (_paid)
        {
            purchaseDelegate.OnPurchaseComplete(_productId);
        }
        else
        {
            purchaseDelegate.OnPurchaseFailure(_productId, _failureReason);
        }
    }

    public static void RestorePurchases()
    {
        SetUp();
        foreach (string _productId in BillingStore.RestorePurchases())
        {
            if (purchaseDelegate != null)
            {
                purchaseDelegate.OnPurchaseComplete(_productId);
            }
        }
    }
    #endregion
}
