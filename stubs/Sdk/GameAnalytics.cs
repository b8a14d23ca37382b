// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK, the analytics server): a plain stand-in
// written from its callers in src/. A design event is logged and kept, in the order sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        /// <summary>
        /// Every design event sent in this process.
        /// </summary>
        public static readonly List<string> DesignEvents = new List<string>();

        public static void NewDesignEvent(string _eventName)
        {
            DesignEvents.Add(_eventName);
            Debug.Log("GameAnalytics: design event " + _eventName);
        }
    }
}
