//The SDK's settings asset, loaded from Resources/DalmevanSettings.
using UnityEngine;

namespace FenvaZo
{
    /// <summary>
    /// The A/B tests running, the cohort forced for debugging and the ad unit ids. Internal, as
    /// DebugForcedCohort is.
    /// </summary>
    internal class DalmevanSettings : ScriptableObject
    {
        [Tooltip("The cohorts a player may be drawn into, besides \"Control\"")]
        public string[] RunningABTests;

        [Tooltip("0 forces nothing, 1 forces no cohort, 3 and above force RunningABTests[index - 3]")]
        public DebugForcedCohort DebugForcedCohort;

        [Tooltip("An empty id leaves that kind of ad disabled")]
        public string BannerAdUnit;
        public string InterstitialAdUnit;
        public string RewardedVideoAdUnit;
    }
}
