//Handles the initialization of the ad network interface and the display of ads.
using UnityEngine;

namespace FenvaZo
{
	/// <summary>
	/// Static front for ads: holds at most one banner, interstitial and rewarded video wrapper,
	/// each replaced through SetAdUnit, and gates interstitials behind a conditions object that
	/// Init or SetInterstitialAdsDisplayConditions must create before ShowInterstitial or
	/// OnGamePlayed is called, or those calls dereference null.
	/// </summary>
	internal static class DalmevanAds
	{
		/// <summary>
		/// Read by the interstitial and rewarded video wrappers: when true they request an ad on
		/// creation, after each display, on expiry and after a failed load.
		/// </summary>
		public static bool AutoFetch = true;

		static BannerAd _bannerAd;
		static InterstitialAd _interstitialAd;
		static RewardedVideoAd _rewardedVideoAd;
		static InterstitialAdDisplayConditions _interstitialAdDisplayConditions;

		public static void Init()
		{
			UnityEngine.Debug.Log ("Initializing Ads ...");
			// Default conditions until SetInterstitialAdsDisplayConditions replaces this object.
			_interstitialAdDisplayConditions = new InterstitialAdDisplayConditions();
			UnityEngine.Debug.Log ("Interstitial ads display conditions set to : " + _interstitialAdDisplayConditions);

			UnityEngine.Debug.Log ("Initializing Mopub and ad networks ...");

			// MoPubManager's static constructor must run first; only then can the ad networks be initialized.
			MoPubWrapper.InitializeMoPubManager();

			AdZoneInit.Initialize();
		}
		public static void SetAdUnit(AdUnitType adUnitType, string adUnit)
		{
			// Any type that is neither Banner nor Interstitial goes to the rewarded video slot.
			if (adUnitType == AdUnitType.Banner)
				UpdateBannerAdUnit(adUnit);
			else if (adUnitType == AdUnitType.Interstitial)
				UpdateInterstitialAdUnit(adUnit);
			else
				UpdateRewardedVideoAdUnit(adUnit);
		}
			
		public static void SetInterstitialAdsDisplayConditions(int delayInSecondsBeforeFirstInterstitialAd,
		                                                       int delayInSecondsBetweenInterstitialAds,
		                                                       int maxGamesBetweenInterstitialAds)
		{
			UnityEngine.Debug.Log ("Setting interstitial ad display conditions to : " + delayInSecondsBeforeFirstInterstitialAd + "s before the first interstitial, " + delayInSecondsBetweenInterstitialAds + "s OR " + maxGamesBetweenInterstitialAds + " max games between two interstitial ads.");
			// Builds a new conditions object instead of updating the current one.
			_interstitialAdDisplayConditions = new InterstitialAdDisplayConditions(delayInSecondsBeforeFirstInterstitialAd,
			                                                                      delayInSecondsBetweenInterstitialAds,
			                                                                      maxGamesBetweenInterstitialAds);
		}

		public static void ShowBanner(System.Action<float> onBannerDisplayed)
		{
            UnityEngine.Debug.Log("xxz, FenvaZo.DalmevanAds.ShowBanner(Action<Single>) : Void");
            
            // With no banner unit set, onBannerDisplayed is never called.
            if (_bannerAd == null)
                return;

            UnityEngine.Debug.Log ("Showing banner ...");
            // BannerAd clears OnAdShown after its next loaded event, so this callback fires once
            // with the banner height.
            _bannerAd.OnAdShown += onBannerDisplayed;
            _bannerAd.Show();
		}

		public static void HideBanner()
		{
			if (_bannerAd == null)
				return;

            UnityEngine.Debug.Log ("Hiding banner ...");
			_bannerAd.Hide();
		}

		internal static bool IsInterstitialAvailable()
		{
			return _interstitialAd != null && _interstitialAd.IsLoaded;
		}

		public static void ShowInterstitial(System.Action onComplete)
		{
            UnityEngine.Debug.Log("xxz, FenvaZo.DalmevanAds.ShowInterstitial(Action) : Void");
            
            // Each refusal branch falls through to call onComplete at once, so a caller is told
            // the flow is done whether or not an ad appears.
            if (_interstitialAd == null)
			{
                UnityEngine.Debug.Log("xxz, No registered interstitial ad unit.");
			}
			else if (!_interstitialAd.IsLoaded)
			{
                UnityEngine.Debug.Log("xxz, Interstitial ad is not loaded yet.");
			}
			else if (!_interstitialAdDisplayConditions.AreConditionsMet())
			{
                UnityEngine.Debug.Log("xxz, Interstitial ad display conditions not met.");
			}
			else
			{
                UnityEngine.Debug.Log("xxz, Displaying an interstitial ad ...");
				// InterstitialAd clears OnComplete after calling it, so both handlers added here
				// last for this one display and run when it is dismissed, conditions first.
				_interstitialAd.OnComplete += _interstitialAdDisplayConditions.InterstitialDisplayed;
                if (onComplete != null)
                    _interstitialAd.OnComplete += onComplete;
				DalmevanAnalytics.OnAdShown(AdUnitType.Interstitial);
				_interstitialAd.Show();
				// Returning skips the immediate onComplete below; it runs on dismissal instead.
				return;
			}

            if (onComplete != null)
                onComplete();
		}

		public static bool IsRewardedVideoAvailable()
		{
            return true;
		}

		public static void ShowRewardedVideo(System.Action<bool> onComplete)
		{
            UnityEngine.Debug.Log("xxz, FenvaZo.DalmevanAds.ShowRewardedVideo(Action<Boolean>) : Void");
            
            // Each refusal calls onComplete(false) at once; once shown, the video reports true
            // only if a reward event arrives before completion.
            if (_rewardedVideoAd == null)
			{
                UnityEngine.Debug.Log("xxz, No registered rewarded video ad unit.");
			}
			else if (!_rewardedVideoAd.IsLoaded())
			{
                UnityEngine.Debug.Log("xxz, Rewarded video ad is not loaded yet.");
			}
			else
			{
                UnityEngine.Debug.Log("xxz, Displaying a rewarded video ad ...");
                if (onComplete != null)
					_rewardedVideoAd.OnComplete += onComplete;
				DalmevanAnalytics.OnAdShown(AdUnitType.RewardedVideo);
				_rewardedVideoAd.Show();
				return;
			}
            if (onComplete != null)
                onComplete(false);
		}

		public static void OnGamePlayed()
		{
			_interstitialAdDisplayConditions.GamePlayed();
		}

		static void UpdateBannerAdUnit(string adUnit)
		{
			// The old wrapper is destroyed first so its handlers leave MoPubManager's static
			// events before a replacement subscribes; an empty or null id leaves the slot null,
			// turning that ad type off.
			if (_bannerAd != null)
			{
				_bannerAd.Destroy();
				_bannerAd = null;
			}
			if (string.IsNullOrEmpty(adUnit))
			{
				UnityEngine.Debug.Log("Banner ad unit is empty, no banners will be fetched or displayed.");
				return;
			}

			_bannerAd = new BannerAd(adUnit);
		}

		static void UpdateInterstitialAdUnit(string adUnit)
		{
			// Same replace-then-create order as the banner slot.
			if (_interstitialAd != null)
			{
				_interstitialAd.Destroy();
				_interstitialAd = null;
			}

			if (string.IsNullOrEmpty(adUnit))
			{
                UnityEngine.Debug.Log("Interstitial ad unit is empty, no interstitial ad will be fetched or displayed.");
				return;
			}

			_interstitialAd = new InterstitialAd(adUnit);
		}

		static void UpdateRewardedVideoAdUnit(string adUnit)
		{
			if (_rewardedVideoAd != null)
			{
				_rewardedVideoAd.Destroy();
				_rewardedVideoAd = null;
			}

			if (string.IsNullOrEmpty(adUnit))
			{
                UnityEngine.Debug.Log("Rewarded video ad unit is empty, no rewarded video ad will be fetched or displayed.");
				return;
			}

			_rewardedVideoAd = new RewardedVideoAd(adUnit);
		}
	}
}
