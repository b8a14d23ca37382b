//A full screen interstitial advertisement. If set to autofetch,
//created ads will be fetched automatically. Use IsLoaded to check if this interstitial is loaded and ready to
//be displayed.

using UnityEngine;

namespace FenvaZo
{
    /// <summary>
    /// Follows one interstitial unit through fetch, load, display and dismissal, keeping IsLoaded
    /// in step with MoPubManager's static interstitial events, which every instance receives and
    /// filters by ad unit.
    /// </summary>
    public class InterstitialAd
    {
        /// <summary>
        /// Invoked once when the ad is dismissed, then cleared, so subscribers must add themselves
        /// again for each display.
        /// </summary>
        public System.Action OnComplete;
        public System.Action OnAdClicked;
        public System.Action OnAdLoaded;
        public System.Action OnAdFailed;

        string _adUnit;

        public InterstitialAd(string adUnit)
        {
            UnityEngine.Debug.Log ("Creating an interstitial for ad unit " + adUnit);

            _adUnit = adUnit;

            MoPubWrapper.loadInterstitialPluginsForAdUnits (adUnit);
            RegisterEvents();

            // With AutoFetch off nothing is requested here, and Fetch is protected, so only a
            // subclass can start loading.
            if (DalmevanAds.AutoFetch)
                Fetch();
        }

        public bool IsLoaded
        {
            get;
            private set;
        }

        protected void Fetch()
        {
            Debug.Log("Fetching interstitial for ad unit " + _adUnit);

            // Reset before requesting so IsLoaded stays false until this unit's loaded event
            // arrives.
            IsLoaded = false;
            MoPub.requestInterstitialAd(_adUnit, string.Empty);
        }

        public void Show()
        {
            Debug.Log("xxz, Displaying interstitial for ad unit " + _adUnit);
            // IsLoaded stays true during display; only the dismissal, through Complete, changes
            // it.
            MoPub.showInterstitialAd (_adUnit);
        }

        void Complete()
        {
            // Loaded state is reset before callbacks run, so a callback checking IsLoaded sees
            // false in either branch.
            if (DalmevanAds.AutoFetch)
                Fetch();
            else
                IsLoaded = false;

            if (OnComplete != null)
                OnComplete();
            OnComplete = null;
        }

        public void Destroy()
        {
            Debug.Log("Destroying interstitial for ad unit " + _adUnit);
            // Handlers are detached from the static events first, so a destroyed instance no
            // longer reacts to this unit.
            UnregisterEvents();
            OnComplete = null;
            OnAdClicked = null;
            OnAdFailed = null;
            OnAdLoaded = null;
        }


        void RegisterEvents()
        {
            MoPubManager.onInterstitialLoadedEvent += OnMoPubLoadedEvent;
            MoPubManager.onInterstitialClickedEvent += OnMoPubClickedEvent;
            MoPubManager.onInterstitialDismissedEvent += OnMoPubClosedEvent;
            MoPubManager.onInterstitialExpiredEvent += OnMoPubExpiredEvent;
            MoPubManager.onInterstitialFailedEvent += OnMoPubFailedEvent;
        }

        void UnregisterEvents()
        {
            MoPubManager.onInterstitialLoadedEvent -= OnMoPubLoadedEvent;
            MoPubManager.onInterstitialClickedEvent -= OnMoPubClickedEvent;
            MoPubManager.onInterstitialDismissedEvent -= OnMoPubClosedEvent;
            MoPubManager.onInterstitialExpiredEvent -= OnMoPubExpiredEvent;
            MoPubManager.onInterstitialFailedEvent -= OnMoPubFailedEvent;
        }

        void OnMoPubLoadedEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Interstitial ad loaded for ad unit " + _adUnit);
            // Set only by this unit's loaded event; DalmevanAds checks it before showing.
            IsLoaded = true;

            if (OnAdLoaded != null)
                OnAdLoaded();
        }

        void OnMoPubClickedEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Interstitial ad clicked for ad unit " + _adUnit);
            if (OnAdClicked != null)
                OnAdClicked();
        }

        void OnMoPubClosedEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Interstitial ad for ad unit " + _adUnit + " displayed succesfully.");
            Complete();
        }

        void OnMoPubExpiredEvent(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            Debug.Log("Interstitial ad for ad unit " + _adUnit + " expired. Reloading ...");
            // An expired ad is requested again only under AutoFetch; otherwise the unit is marked not
            // loaded.
            if (DalmevanAds.AutoFetch)
                Fetch();
            else
                IsLoaded = false;
        }

        void OnMoPubFailedEvent(string errorMsg)
        {
            // Failure events carry an error message rather than an id, so this unit is matched by
            // substring.
            if (!errorMsg.Contains(_adUnit))
                return;

            Debug.Log("Interstitial ad for ad unit " + _adUnit + " failed to load.");
            if (DalmevanAds.AutoFetch)
            {
                // Offline, the refetch is delayed one second through
                // DalmevanSauceBehaviour.InvokeAfter, so each failure schedules one delayed retry;
                // online it retries at once.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Debug.Log("Network is not available, waiting 1 second before fetching another interstitial ...");
                    DalmevanSauceBehaviour.InvokeAfter(Fetch, 1.0f);
                }
                else
                    Fetch();
            }

            // OnAdFailed runs whether or not a retry was scheduled.
            if (OnAdFailed != null)
                OnAdFailed();
        }
    }
}
