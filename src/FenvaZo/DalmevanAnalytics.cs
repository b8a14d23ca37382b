//Reports the ads shown to the analytics server.
using GameAnalyticsSDK;

namespace FenvaZo
{
    internal static class DalmevanAnalytics
    {
        /// <summary>
        /// Sent when an ad is asked to show, as the design event "AdShown:" and the ad unit type.
        /// </summary>
        public static void OnAdShown(AdUnitType adUnitType)
        {
            GameAnalytics.NewDesignEvent("AdShown:" + adUnitType);
        }
    }
}
