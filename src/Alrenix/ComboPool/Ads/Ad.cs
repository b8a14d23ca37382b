/*
 * Wraps the VoodooSauce ad calls in a scene singleton. Awake publishes Instance, and Start runs a
 * banner loop unless the player is premium or a VoodooTest instance exists. The public Show
 * methods pass interstitial and rewarded requests straight through and log each call. Banner state
 * comes back only through OnBannerShown, which stores the size the loop checks before it asks for
 * another banner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Alrenix.ComboPool.Ads
{
    public class Ad : MonoBehaviour
    {
        public static Ad Instance;

        /// <summary>
        /// Holds the size from the last banner callback. While it is zero or below, the loop asks
        /// for a banner again every 15 seconds.
        /// </summary>
        private float BannerSize;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            if (!VoodooSauce.IsPremium() && !VoodooTest.Instance)
                StartCoroutine(RepeatShowBannerAd());
        }

        IEnumerator RepeatShowBannerAd()
        {
            // Premium status is checked only once per 15-second wait, so the banner is hidden up
            // to one wait after the player becomes premium.
            while (!VoodooSauce.IsPremium())
            {
                if (BannerSize <= 0)
                {
                    ShowBannerAd();
                }

                yield return new WaitForSeconds(15);
            }
            VoodooSauce.HideBanner(); 
        }            

        public void ShowBannerAd()
        {
            Debug.Log("xxz, Alrenix.ComboPool.Ads.Ad.ShowBannerAd() : Void");
            VoodooSauce.ShowBanner(OnBannerShown);
        }

        public void ShowInterstitialAd(System.Action _onComplete = null)
        {
            Debug.Log("xxz, Alrenix.ComboPool.Ads.Ad.ShowInterstitialAd(Action) : Void");

            // In the test setup no interstitial is shown and _onComplete is called at once.
            if (VoodooTest.Instance)
            {
                if (_onComplete != null)
                    _onComplete();
                return;
            }

            VoodooSauce.ShowInterstitial(_onComplete);
        }

        public void ShowRewardAd()
        {
            Debug.Log("xxz, Alrenix.ComboPool.Ads.Ad.ShowRewardAd() : Void");

            VoodooSauce.ShowRewardedVideo(OnRewardAdShown);
        }

        public void ShowRewardAd(System.Action<bool> _onComplete)
        {
            Debug.Log("xxz, Alrenix.ComboPool.Ads.Ad.ShowRewardAd(Action<Boolean>) : Void");

            VoodooSauce.ShowRewardedVideo(_onComplete);
        }

        public bool RewardAdIsAvailable()
        {
            return VoodooSauce.IsRewardedVideoAvailable();
        }

        void OnBannerShown(float f)
        {
            // Only a positive value stops the loop from asking for more banners.
            BannerSize = f;
            Debug.LogFormat("[Ads] Showing banner ad! Returned value: {0}", f);
        }

        void OnInterstitialShown()
        {
            Debug.Log("[Ads] Showing interstitial ad!");
        }

        void OnRewardAdShown(bool b)
        {
            Debug.LogFormat("[Ads] Showing rewarded ad! Returned value: {0}", b);
        }

    }
}
