/*
 * Tracks reward and interstitial ad state and turns completed rewards into game effects. The
 * doubler, hyper mode, free car and upgrade Show methods store the caller's callback in the shared
 * callbackFunction field. Each then calls its Completed method directly with true, which grants
 * the reward and runs the callback; passing false instead clears the ad flags. Update advances the
 * per-frame timers: the just-shown and watched-video cooldowns, the shop interstitial cooldown,
 * the hyper mode countdown and the free car cooldown. Hyper mode state is copied into
 * GameController and ParkingController, so those singletons must exist before a reward completes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

public class CM_AdController : MonoBehaviour
{
	public static CM_AdController Instance;

	/// <summary>
	/// Set when an ad or reward is triggered, and cleared by Update once adCooldown seconds have
	/// passed.
	/// </summary>
	private bool justShownAd = false;

    [Header("Shop Interstitial")]
	private float shopInterstitialCooldown;
	private float currShopInterstitialCooldown = 0f;
	private bool canShowShopInterstitial = true;

	private bool doublerSuccess = false;
	private bool doubledEarnings = false;
	private Alrenix.CarMerger.Value earnings;

	[Header("Hyper Mode Settings")]
	[SerializeField]
	private int hypermodeCooldown = 300;
	[SerializeField]
	private int hypermodeDuration = 60;

	public float currHypermodeDuration = 0f;
	private float currHypermodeCooldown = 0f;
	private bool canUseHypermode = true;
	private bool hypermodeFinished = false;
	private bool hypermodeSuccess = false;

	private int carLevel = 0;
	private bool canGetFreeCar = false;
	[Header("Free car settings")]
    [SerializeField]
	private float freeCarCooldown = 900f;
    [SerializeField]
	private float freeInterstitialCarCooldown = 150f;
	/// <summary>
	/// Starts at 300 of the default 900-second freeCarCooldown, so the first free car unlocks after
	/// 600 seconds. Later cycles restart from 0 through the CanGetFreeCar setter.
	/// </summary>
	private float currFreeCarCooldown = 300;
	private float currFreeInterstitialCar = 60;
	private bool freeCarSuccess = false;

	private bool upgradeCarSuccess = false;

	[Header("general")]
	[SerializeField]
	private float watchedVideoCooldown = 30;
	private float currWatchedVideoCooldown = 0;
	private bool justWatchedVideo = false;

	private float adCooldown = 0.02f;
	private float currAdCooldown = 0;

	public bool debugHypermode = false;
	private Action callbackFunction;
	private Action rewardedInterstitialCallback;

	private bool rewardedInterstitial = false;
	
	#region Accessors

	public bool JustShownAd
	{
		get
		{
			return justShownAd;
		}
		set
		{
			justShownAd = value;
		}
	}

	public bool CanShowShopInterstitial
	{
		get
		{
			return canShowShopInterstitial;
		}
		set
		{
			canShowShopInterstitial = value;
		}
	}

	public float CurrShopInterstitialCooldown
	{
		get
		{
			return currShopInterstitialCooldown;
		}
		set
		{
			currShopInterstitialCooldown = value;
		}
	}

	public bool DoubledEarnings
	{
		get
		{
			return doubledEarnings;
		}
		set
		{
			doubledEarnings = value;
		}
	}

	public float CurrHypermodeCooldown
	{
		get
		{
			return currHypermodeCooldown;
		}
		set
		{
			currHypermodeCooldown = value;
		}
	}

	public bool HypermodeFinished
	{
		get
		{
			return hypermodeFinished;
		}
		set
		{
			hypermodeFinished = value;
		}
	}

	public bool CanUseHyperMode
	{
		get
		{
			return canUseHypermode;
		}
	}

	public float HypermodeTimeLeft
	{
		get
		{
			return currHypermodeDuration;
		}
	}

	public float CurrFreeCarCooldown
	{
		get
		{
			return currFreeCarCooldown;
		}
        set
        {
            currFreeCarCooldown = value;
        }
    }

	public float CurrFreeInterstitialCar
	{
		get
		{
			return currFreeInterstitialCar;
		}
		set
		{
			currFreeInterstitialCar = value;
		}
	}

	public bool CanGetFreeCar
	{
		get
		{
			return canGetFreeCar;
		}
		set
		{
			canGetFreeCar = value;
			// Clearing the flag restarts the free car timer from zero, so the full freeCarCooldown
			// must pass again. Setting it to true leaves the counter as it is.
			if (value == false)
			{
				currFreeCarCooldown = 0;
			}
		}
	}

	public bool withHypermodeAnimation = false;

	#endregion

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
	}

	private void Start()
	{
		watchedVideoCooldown = 30;

		// A positive remaining duration at startup resumes hyper mode. Unless
		// withHypermodeAnimation was set, the stored remaining time is kept rather than reset to
		// the full duration, and no analytics event is sent.
		if (currHypermodeDuration > 0)
		{
			CompletedHypermodeVideo(true);
			GameController.Instance.CompletedHypermodeAdWatch();
		}
	}

	private void Update()
	{
		// Both cooldowns carry the overshoot forward. With adCooldown 0.02 and 0.016-second
		// frames, the counter goes 0.016, then 0.032, then drops to 0.012 as the flag clears, so
		// the next cooldown starts partly used.
		if (justShownAd)
		{
			if (currAdCooldown < adCooldown)
			{
				currAdCooldown += Time.deltaTime;
			}
			else
			{
				currAdCooldown -= adCooldown;
				justShownAd = false;
			}
		}

		if (justWatchedVideo)
		{
			if (currWatchedVideoCooldown < watchedVideoCooldown)
			{
				currWatchedVideoCooldown += Time.deltaTime;
			}
			else
			{
				currWatchedVideoCooldown -= watchedVideoCooldown;
				justWatchedVideo = false;
			}
		}

		// Inspector toggle that starts hyper mode without a video. It reuses the current
		// withHypermodeAnimation value and resets itself after one use.
		if (debugHypermode)
		{
			CompletedHypermodeVideo(true);
			debugHypermode = false;
		}

		UpdateShopInterstitialCooldown();
		UpdateHypermodeTime();
		UpdateFreeCarCooldown();
		UpdateUpgradeCar();
	}

	public void ShowRewardedInterstitial(Action _function)
	{
		Debug.Log("xxz, CM_AdController.ShowRewardedInterstitial(Action) : Void");

		justWatchedVideo = true;
        justShownAd = true;

		// The callback runs only if the flag is still set when the interstitial reports completion
		// to OnCompletedRewardedInterstitial.
		rewardedInterstitialCallback = _function;
		rewardedInterstitial = true;

		Alrenix.ComboPool.Ads.Ad.Instance.ShowInterstitialAd(OnCompletedRewardedInterstitial);
	}

	public void ShowInterstitial()
	{
		justShownAd = true;

		Alrenix.ComboPool.Ads.Ad.Instance.ShowInterstitialAd();
	}

	public void ShowShopInterstitial()
	{
		if (!canShowShopInterstitial)
			return;

		canShowShopInterstitial = false;
		ShowInterstitial();
	}

	public void OnCompletedRewardedInterstitial()
	{
		Debug.Log("xxz, CM_AdController.OnCompletedRewardedInterstitial() : Void");

		// The flag makes the callback run at most once per ShowRewardedInterstitial call, even if
		// completion is reported again or this method is called with no request pending.
		if(!rewardedInterstitial) 
			return;

		rewardedInterstitial = false;

		if(rewardedInterstitialCallback != null)
		{
            rewardedInterstitialCallback();
        }
	}

	private void UpdateShopInterstitialCooldown()
	{
		if (canShowShopInterstitial)
			return;
		// Counts up to shopInterstitialCooldown and then subtracts it, so overshoot carries into
		// the next cycle, as the cooldowns in Update do.
		if (currShopInterstitialCooldown < shopInterstitialCooldown)
		{
			currShopInterstitialCooldown += Time.deltaTime;
		}
		else
		{
			currShopInterstitialCooldown -= shopInterstitialCooldown;
			canShowShopInterstitial = true;
		}
	}

	public bool ShowDoublerVideo(Alrenix.CarMerger.Value _earnings, Action _function)
	{
        Debug.Log("xxz, CM_AdController.ShowDoublerVideo()");

		earnings = _earnings;
		callbackFunction = _function;

		// The reward is granted at once with success, so the value returned below is true whenever
		// this method returns.
		CompletedDoublerVideo(true);
		justShownAd = true;

		return doublerSuccess;
	}

	public void CompletedDoublerVideo(bool _success)
	{
		// On success, earnings are added to both the pending currency and the lifetime total
		// before the caller's callback runs. The callback is invoked without a null check.
		doublerSuccess = doubledEarnings = _success;
		if (_success)
		{
            Debug.Log("xxz, CompletedDoublerVideo(bool _success) -> 1");
            if (!VoodooTest.Instance)
            {
                Debug.Log("xxz, CompletedDoublerVideo(bool _success) -> 2");
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoReward:Doubler:Complete");
            }
            
			justWatchedVideo = true;
            Debug.Log("xxz, CompletedDoublerVideo(bool _success) -> 3");
            currWatchedVideoCooldown = 0f;
            GameController.Instance.CurrencyToAdd += earnings;
            GameController.Instance.LifetimeEarnings += earnings;
            Debug.Log("xxz, CompletedDoublerVideo(bool _success) -> 4");
            callbackFunction();
            Debug.Log("xxz, CompletedDoublerVideo(bool _success) -> 5");
        }
		else if (!_success)
		{
            justShownAd = false;
			justWatchedVideo = false;
		}
	}

	public bool ShowHypermodeVideo(Action _function = null)
	{
		Debug.Log("xxz, CM_AdController.ShowHypermodeVideo(Action) : Boolean");

		// Returns false and changes no state while the hyper mode countdown is running.
		if (!canUseHypermode)
			return false;

		withHypermodeAnimation = true;
		callbackFunction = _function;

		CompletedHypermodeVideo(true);

		justShownAd = true;

		return hypermodeSuccess;
	}

	public void CompletedHypermodeVideo(bool _success)
	{
		Debug.Log("xxz, CM_AdController.CompletedHypermodeVideo(Boolean) : Void");

		hypermodeSuccess = _success;

		if (_success)
		{
			if (!VoodooTest.Instance && withHypermodeAnimation)
            {
				GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoReward:Hypermode:Complete");
                Debug.Log("xxz, CM_AdController.CompletedHypermodeVideo(Boolean) -> 1");
            }
			// The callback runs before hyper mode state is applied, so it still sees
			// canUseHypermode as true and the old timescale.
			if(callbackFunction != null)
            {
				Debug.Log("xxz, CM_AdController.CompletedHypermodeVideo(Boolean) -> 2");
				callbackFunction();
            }
		    // When withHypermodeAnimation is false, the existing remaining time is kept; this is
		    // how Start resumes a saved countdown.
		    if (withHypermodeAnimation)
            {
                Debug.Log("xxz, CM_AdController.CompletedHypermodeVideo(Boolean) -> 3");
                justWatchedVideo = true;
                currWatchedVideoCooldown = 0f;

                currHypermodeDuration = hypermodeDuration;
			}

			hypermodeFinished = false;
			Debug.Log("xxz, CM_AdController.CompletedHypermodeVideo(Boolean) -> 4");
			// Setting canUseHypermode to false is what makes UpdateHypermodeTime run the countdown
			// each frame.
			canUseHypermode = false;

			// Sets the hyper mode timescale to 2 and lengthens trails. The failure branch and the
			// end of the countdown restore 1 and 0.05.
			GameController.Instance.HypermodeTimescale = 2f;
			GameController.Instance.HypermodeTrailTime = 0.75f;

			ParkingController.Instance.SetHypermode(true);
			GameController.Instance.hypermodeButtonImg.GetComponent<UnityEngine.UI.Button>().interactable = false;

            GameController.Instance.hypermodeTimeRemainingParent.gameObject.SetActive(true);
		}
		else if (!_success)
		{
			GameController.Instance.HypermodeTimescale = 1f;
			GameController.Instance.HypermodeTrailTime = 0.05f;

			canUseHypermode = true;
			ParkingController.Instance.SetHypermode(false);

			justShownAd = false;
			justWatchedVideo = false;
		}
	}

	private void UpdateHypermodeTime()
	{
		if (canUseHypermode)
			return;

		// Example: 75.4 seconds left gives minutes 1 and seconds 15, shown as 1:15. The text is
		// written before the decrement, so it shows the previous frame's value.
		int minutes = Mathf.FloorToInt(currHypermodeDuration / 60F);
		int seconds = Mathf.FloorToInt(currHypermodeDuration - minutes * 60);

		string timeString = string.Format("{0:0}:{1:00}", minutes, seconds);
		GameController.Instance.hypermodeTimeRemaining.text = timeString;

		if (currHypermodeDuration > 0)
		{
			currHypermodeDuration -= Time.deltaTime;
		}
		else
		{
			GameController.Instance.HypermodeTimescale = 1f;
			GameController.Instance.HypermodeTrailTime = 0.05f;

			GameController.Instance.hypermodeTimeRemainingParent.gameObject.SetActive(false);
			GameController.Instance.hypermodeButtonImg.GetComponent<UnityEngine.UI.Button>().interactable = true;

			// The timer is cleared so a saved game doesn't resume a finished hyper mode; the next
			// video sets the full duration.
			currHypermodeDuration = 0;

			hypermodeFinished = true;

			ParkingController.Instance.SetHypermode(false);
			canUseHypermode = true;
		}
	}

	public void ShowFreeCarVideo(int _carLevel, Action _function)
	{
        Debug.Log("xxz, CM_AdController.ShowFreeCarVideo(Int32, Action) : Void");

		// Ignored while the free car cooldown runs: no flags are set and the callback is dropped.
		if (!canGetFreeCar)
			return;

		justShownAd = true;

        callbackFunction = _function;

		carLevel = _carLevel;
        CompletedFreeCarVideo(true);
	}

	public void CompletedFreeCarVideo(bool _success)
	{
        Debug.Log("xxz, CM_AdController.CompletedFreeCarVideo(Boolean) : Void");

        freeCarSuccess = _success;

		if (_success)
		{
            if (!VoodooTest.Instance)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoReward:FreeCar:Complete");
            }
			
			justWatchedVideo = true;
			currWatchedVideoCooldown = 0f;

			// Blocks the shop interstitial until its own cooldown ends, and resets the free car
			// timer through the property setter.
			canShowShopInterstitial = false;
			CanGetFreeCar = false;

			GameController.Instance.SpawnNewCar(carLevel, true, true);

            callbackFunction();
        }
		else
		{
			justWatchedVideo = false;
			justShownAd = false;
		}
	}

	private void UpdateFreeCarCooldown()
	{
		if (canGetFreeCar)
			return;

		// Unlike the other timers, this counter is not reduced here. It stays at or above
		// freeCarCooldown until setting CanGetFreeCar to false resets it.
		if (currFreeCarCooldown < freeCarCooldown)
		{
			currFreeCarCooldown += Time.deltaTime;
		}
		else
		{
			canGetFreeCar = true;
		}
	}

    public void ShowUpgradeCarVideo(Action _function)
	{
        Debug.Log("xxz, CM_AdController.ShowUpgradeCarVideo(Action) : Void");

        justShownAd = true;

        callbackFunction = _function;

        // Passes true, so the upgrade is granted at once by running the stored callback.
        CompletedUpgradeCarVideo(true);
	}

	private void CompletedUpgradeCarVideo(bool _success)
	{
		upgradeCarSuccess = _success;

		if (_success)
		{
            if (!VoodooTest.Instance)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoReward:UpgradeCar:Complete");
            }

            currWatchedVideoCooldown = 0f;
            justWatchedVideo = true;

            callbackFunction();
        }
		else
		{
            UpgradeCarPopup.Instance.HideUpgradeCar();
            justWatchedVideo = false;
            justShownAd = false;
        }
	}

	private void UpdateUpgradeCar()
	{
	}
}
