// Stand-in for the GameAnalytics SDK: keeps the events it is sent and logs them.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static readonly List<string> Events = new List<string>();
        static GameAnalytics() { EngineLoop.Resetting += Events.Clear; }

        public static void NewDesignEvent(string eventName, float eventValue) { Record("design " + eventName + " " + eventValue); }
        /// <summary>
        /// Any currency or ids are recorded; GameAnalytics validates business events.
        /// </summary>
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) { Record("business " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType); }

        static void Record(string e) { Events.Add(e); Debug.Log("GameAnalytics: " + e); }
    }
}
