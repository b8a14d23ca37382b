//When an interstitial may be displayed: not before a first delay since the game started, then
//once a delay has passed since the last interstitial or enough games were played since it.
using UnityEngine;

namespace FenvaZo
{
    /// <summary>
    /// Times are engine time (Time.realtimeSinceStartup), so the first delay counts from the start
    /// of the game, whenever these conditions were made.
    /// </summary>
    public class InterstitialAdDisplayConditions
    {
        const int DefaultDelayInSecondsBeforeFirstInterstitialAd = 30;
        const int DefaultDelayInSecondsBetweenInterstitialAds = 30;
        const int DefaultMaxGamesBetweenInterstitialAds = 3;

        int _delayInSecondsBeforeFirstInterstitialAd;
        int _delayInSecondsBetweenInterstitialAds;
        int _maxGamesBetweenInterstitialAds;

        bool _interstitialDisplayed;
        float _lastInterstitialTime;
        int _gamesSinceLastInterstitial;

        public InterstitialAdDisplayConditions()
            : this(DefaultDelayInSecondsBeforeFirstInterstitialAd,
                   DefaultDelayInSecondsBetweenInterstitialAds,
                   DefaultMaxGamesBetweenInterstitialAds)
        {
        }

        public InterstitialAdDisplayConditions(int delayInSecondsBeforeFirstInterstitialAd,
                                               int delayInSecondsBetweenInterstitialAds,
                                               int maxGamesBetweenInterstitialAds)
        {
            _delayInSecondsBeforeFirstInterstitialAd = delayInSecondsBeforeFirstInterstitialAd;
            _delayInSecondsBetweenInterstitialAds = delayInSecondsBetweenInterstitialAds;
            _maxGamesBetweenInterstitialAds = maxGamesBetweenInterstitialAds;
        }

        public bool AreConditionsMet()
        {
            float now = Time.realtimeSinceStartup;
            if (now < _delayInSecondsBeforeFirstInterstitialAd)
                return false;

            // After the first delay the first interstitial may show at once.
            if (!_interstitialDisplayed)
                return true;

            return now - _lastInterstitialTime >= _delayInSecondsBetweenInterstitialAds
                || _gamesSinceLastInterstitial >= _maxGamesBetweenInterstitialAds;
        }

        public void InterstitialDisplayed()
        {
            _interstitialDisplayed = true;
            _lastInterstitialTime = Time.realtimeSinceStartup;
            _gamesSinceLastInterstitial = 0;
        }

        public void GamePlayed()
        {
            _gamesSinceLastInterstitial++;
        }

        public override string ToString()
        {
            return _delayInSecondsBeforeFirstInterstitialAd + "s before the first interstitial, "
                + _delayInSecondsBetweenInterstitialAds + "s OR "
                + _maxGamesBetweenInterstitialAds + " max games between two interstitial ads";
        }
    }
}
