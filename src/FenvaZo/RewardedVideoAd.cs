//A rewarded video ad unit. If set to autofetch, created ads will be fetched automatically. Use IsLoaded to check
//if this ad is loaded and ready to be displayed.

using UnityEngine;

namespace FenvaZo
{
    /// <summary>
    /// Follows one rewarded video unit: the constructor sets up global rewarded video support once,
    /// loads the unit's plugins, subscribes to nine MoPubManager events and may fetch; a display
    /// ends in Complete, which reports true on a reward and false on a close or a failure to play.
    /// </summary>
    public class RewardedVideoAd
    {
        public System.Action<bool> OnComplete;
        public System.Action OnAdLoaded;
        public System.Action OnAdFailed;

        /// <summary>
        /// Static and shared by every instance, so MoPub.initializeRewardedVideo runs only when the
        /// first one is constructed.
        /// </summary>
        static bool _rewardedVideoInitialized;

        string _adUnit;
        /// <summary>
        /// Set by this unit's loaded event and cleared by Fetch, Show, expiry without AutoFetch,
        /// and Complete.
        /// </summary>
        protected bool _loaded;

        public RewardedVideoAd(string adUnit)
        {
            if (!_rewardedVideoInitialized)
            {
                UnityEngine.Debug.Log ("Initializing global rewarded videos settings ...");
                MoPub.initializeRewardedVideo();
                _rewardedVideoInitialized = true;
            }

            UnityEngine.Debug.Log ("Creating an rewarded video for ad unit " + adUnit);

            _adUnit = adUnit;

            MoPubWrapper.loadRewardedVideoPluginsForAdUnits (adUnit);
            RegisterEvents();

            // With AutoFetch off nothing is requested, and Fetch is protected, so only a subclass
            // can start loading.
            if (DalmevanAds.AutoFetch)
                Fetch();
        }

        protected void Fetch()
        {
            Debug.Log("Fetching rewarded video for ad unit " + _adUnit);

            _loaded = false;
            MoPub.requestRewardedVideo(_adUnit, null, null, 99999d, 99999d, null);
        }

        public void Show()
        {
            Debug.Log("xxz, Displaying rewarded video for ad unit " + _adUnit);

            MoPub.showRewardedVideo (_adUnit);
            // Cleared as soon as display starts, so IsLoaded is false during playback and a second
            // Show is refused by DalmevanAds.
            _loaded = false;
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        /// <summary>
        /// Resets loaded state before invoking OnComplete, then clears it so only the first
        /// completion of a display is reported.
        /// </summary>
        void Complete(bool complete)
        {
            UnityEngine.Debug.Log("xxz, FenvaZo.RewardedVideoAd.Complete(Boolean) : Void");
            if (DalmevanAds.AutoFetch)
                Fetch();
            else
                _loaded = false;

            if (OnComplete != null)
                OnComplete(complete);
            OnComplete = null;
        }

        public void Destroy()
        {
            Debug.Log("Destroying rewarded video for ad unit " + _adUnit);
            UnregisterEvents();
            OnComplete = null;
            OnAdLoaded = null;
            OnAdFailed = null;
        }

        void RegisterEvents()
        {
            MoPubManager.onRewardedVideoLoadedEvent += OnMoPubLoadedEvent;
            MoPubManager.onRewardedVideoFailedEvent += OnMoPubFailedEvent;
            MoPubManager.onRewardedVideoFailedToPlayEvent += OnMoPubFailedToPlayEvent;
            MoPubManager.onRewardedVideoExpiredEvent += OnMoPubExpiredEvent;
            MoPubManager.onRewardedVideoShownEvent += OnMoPubShownEvent;
            MoPubManager.onRewardedVideoClickedEvent += OnMoPubClickedEvent;
            MoPubManager.onRewardedVideoClosedEvent += OnMoPubClosedEvent;
            MoPubManager.onRewardedVideoLeavingApplicationEvent += OnMoPubLeavingApplicationEvent;
            MoPubManager.onRewardedVideoReceivedRewardEvent += OnMoPubReceivedRewardEvent;
        }

        void UnregisterEvents()
        {
            MoPubManager.onRewardedVideoLoadedEvent -= OnMoPubLoadedEvent;
            MoPubManager.onRewardedVideoFailedEvent -= OnMoPubFailedEvent;
            MoPubManager.onRewardedVideoFailedToPlayEvent -= OnMoPubFailedToPlayEvent;
            MoPubManager.onRewardedVideoExpiredEvent -= OnMoPubExpiredEvent;
            MoPubManager.onRewardedVideoShownEvent -= OnMoPubShownEvent;
            MoPubManager.onRewardedVideoClickedEvent -= OnMoPubClickedEvent;
            MoPubManager.onRewardedVideoClosedEvent -= OnMoPubClosedEvent;
            MoPubManager.onRewardedVideoLeavingApplicationEvent -= OnMoPubLeavingApplicationEvent;
            MoPubManager.onRewardedVideoReceivedRewardEvent -= OnMoPubReceivedRewardEvent;
        }

        void OnMoPubLoadedEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Rewarded video ad loaded for ad unit " + _adUnit);
            _loaded = true;

            if (OnAdLoaded != null)
                OnAdLoaded();
        }

        void OnMoPubFailedEvent(string errorMsg)
        {
            // Failure events carry an error message rather than an id, so this unit is matched by
            // substring.
            if (!errorMsg.Contains(_adUnit))
                return;

            Debug.Log("Rewarded video ad for ad unit " + _adUnit + " failed to load.");
            if (DalmevanAds.AutoFetch)
            {
                // Offline, the refetch waits one second through
                // DalmevanSauceBehaviour.InvokeAfter; online it is requested at once, and
                // OnAdFailed runs either way.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Debug.Log("Network is not available, waiting 1 second before fetching another rewarded video ...");
                    DalmevanSauceBehaviour.InvokeAfter(Fetch, 1.0f);
                }
                else
                    Fetch();
            }

            if (OnAdFailed != null)
                OnAdFailed();
        }

        void OnMoPubFailedToPlayEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Rewarded video failed to play for ad unit " + _adUnit);
            // A video that cannot play reports no reward.
            Complete(false);
        }

        void OnMoPubExpiredEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Rewarded video expired for ad unit " + _adUnit);
            // Without AutoFetch, an expired video stays unloaded until something fetches it.
            if (DalmevanAds.AutoFetch)
                Fetch();
            else
                _loaded = false;
        }

        /// <summary>
        /// Logged only; the shown, clicked and leaving-application events change no state.
        /// </summary>
        void OnMoPubShownEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;
            
            Debug.Log("Displayed rewarded video for ad unit " + _adUnit);
        }

        void OnMoPubClickedEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Clicked on rewarded video ad for ad unit " + _adUnit);
        }

        /// <summary>
        /// Reports false; if the reward event already called Complete(true), OnComplete is null by
        /// now and the caller sees only true.
        /// </summary>
        void OnMoPubClosedEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Rewarded video closed for ad unit " + _adUnit);
            Complete(false);
        }

        void OnMoPubLeavingApplicationEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Leaving application for rewarded video (ad unit : " + _adUnit + ")");
        }

        void OnMoPubReceivedRewardEvent(MoPubManager.RewardedVideoData data)
        {
            // Reward data carries the unit in adUnitId instead of as the event's string argument.
            if (data.adUnitId != _adUnit)
                return;
            
            Debug.Log("Rewarded video ad complete for ad unit " + _adUnit);
            // The only path that reports true to the caller.
            Complete(true);
        }
    }
}
