// Stand-in for Unity Analytics: keeps every custom event, the user id and the device-stats switch in
// public statics so a test can read them back.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static bool deviceStatsEnabled { get; set; }
        public static string UserId;
        /// <summary>Custom events in the order sent; data is null for events sent without it.</summary>
        public static List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }

        public static void CustomEvent(string customEventName)
        {
            CustomEvent(customEventName, null);
        }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
        }
    }
}
