// Stand-in for the GameAnalytics SDK: events are recorded (and logged); no remote configuration.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public static class GameAnalytics
    {
        /// <summary>The events sent, in order.</summary>
        public static readonly List<string> Events = new List<string>();
        public static bool Initialized { get; private set; }

        static void Record(string e)
        {
            Events.Add(e);
            Debug.Log("GameAnalytics: " + e);
        }

        /// <summary>
        /// Only sets Initialized here; the real call also sets up the SDK from its settings before
        /// events can be sent.
        /// </summary>
        public static void Initialize() => Initialized = true;
        public static void NewDesignEvent(string eventName) => Record("design:" + eventName);
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01) => Record(status + ":" + progression01);
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, int score) => Record(status + ":" + progression01 + ":" + score);
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02) => Record(status + ":" + progression01 + ":" + progression02);
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, int score) =>
            Record(status + ":" + progression01 + ":" + progression02 + ":" + score);

        /// <summary>No command centre here: no value.</summary>
        public static string GetCommandCenterValueAsString(string key) => null;
    }
}
