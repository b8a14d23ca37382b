//A banner ad unit, displayed at the bottom center of the screen when shown.
using System;

namespace FenvaZo
{
    /// <summary>
    /// Wraps one banner ad unit: the constructor loads its plugins and subscribes to MoPubManager's
    /// static banner events, Show creates and shows the banner at bottom center, Hide hides and
    /// destroys it, and Destroy also unsubscribes and drops every callback.
    /// </summary>
    public class BannerAd
    {
        // Display in pixel of the bottom space you should let free once this banner will be displayed.
        public Action<float> OnAdShown;
        public Action OnAdClicked;
        public Action OnAdFailed;

        /// <summary>
        /// Id compared against incoming click and failure events, since every banner instance
        /// receives all of MoPubManager's banner events.
        /// </summary>
        protected string _adUnit;

        public BannerAd(string adUnit)
        {
            UnityEngine.Debug.Log("Creating banner for ad unit " + adUnit);

            _adUnit = adUnit;

            MoPubWrapper.loadBannerPluginsForAdUnits (adUnit);
            RegisterEvents();
        }

        public void Show()
        {
            UnityEngine.Debug.Log("xxz, Showing banner for ad unit " + _adUnit);
            // Created anew on each Show because Hide destroys the native banner, so calling Show
            // after Hide rebuilds it.
            MoPub.createBanner(_adUnit, MoPubAdPosition.BottomCenter);
            MoPub.showBanner (_adUnit, true);
        }

        public void Hide()
        {
            UnityEngine.Debug.Log("Hiding banner for ad unit " + _adUnit);
            MoPub.showBanner (_adUnit, false);
            MoPub.destroyBanner (_adUnit);
        }

        public void Destroy()
        {
            // Hiding first removes the native banner; unsubscribing then stops the static events
            // from holding this instance and calling into it.
            Hide();

            UnityEngine.Debug.Log("Destroying banner for ad unit " + _adUnit);
            UnregisterEvents();
            OnAdShown = null;
            OnAdClicked = null;
            OnAdFailed = null;
        }

        void RegisterEvents()
        {
            MoPubManager.onAdLoadedEvent += OnMoPubAdLoaded;
            MoPubManager.onAdFailedEvent += OnMoPubAdFailed;
            MoPubManager.onAdClickedEvent += OnMoPubAdClicked;
        }

        void UnregisterEvents()
        {
            MoPubManager.onAdLoadedEvent -= OnMoPubAdLoaded;
            MoPubManager.onAdFailedEvent -= OnMoPubAdFailed;
            MoPubManager.onAdClickedEvent -= OnMoPubAdClicked;
        }

        void OnMoPubAdFailed(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            UnityEngine.Debug.Log("Banner ad failed: " + adUnit);

            if (OnAdFailed != null)
                OnAdFailed();
        }

        /// <summary>
        /// The loaded event gives only a height, with no ad unit to compare, unlike the click and
        /// failure handlers.
        /// </summary>
        void OnMoPubAdLoaded(float height)
        {
            UnityEngine.Debug.Log("Banner ad loaded (height : " + height + ").");
            if (OnAdShown != null)
                OnAdShown (height);
            // Cleared after one call, so a callback added by ShowBanner fires once, with the
            // height, on the next load.
            OnAdShown = null;
        }

        void OnMoPubAdClicked(string adUnit)
        {
            if (adUnit != _adUnit)
                return;

            UnityEngine.Debug.Log("Banner ad clicked.");
            if (OnAdClicked != null)
                OnAdClicked();
        }
    }
}
