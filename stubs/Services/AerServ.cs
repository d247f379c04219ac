// Stand-in for the AerServ ads SDK: an interstitial preloads at once and, when shown, reports
// loaded, then rewarded, then closed through the game's own callback, with the SDK's event numbers.
// A test may make the next preload fail (no ad to fill it).
using System;
using System.Collections.Generic;

namespace AerServ
{
    public delegate void OnAerServEvent(int eventType, string args);

    /// <summary>
    /// Marks a static method that native code calls back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }

    public static class SDK
    {
        private const int EventAdFailed = 0;
        private const int EventFullScreenAdDidClose = 4;
        private const int EventAdLoaded = 5;
        private const int EventAdDidReward = 8;

        public static string AppId;
        /// <summary>Placements shown so far, oldest first.</summary>
        public static List<string> ShownPlacements = new List<string>();
        /// <summary>Set by a test: the next preload reports failed instead of loaded.</summary>
        public static bool FailNextPreload;

        private static string loadedPlacement;
        private static OnAerServEvent loadedListener;

        public static void InitSdk(string appId)
        {
            AppId = appId;
        }

        public static void PreloadInterstitial(string placementId, OnAerServEvent listener, Dictionary<string, object> parameters)
        {
            if (FailNextPreload)
            {
                FailNextPreload = false;
                listener?.Invoke(EventAdFailed, placementId);
                return;
            }
            loadedPlacement = placementId;
            loadedListener = listener;
            listener?.Invoke(EventAdLoaded, placementId);
        }

        /// <summary>
        /// Plays the preloaded ad to its end; does nothing when none is loaded.
        /// </summary>
        public static void ShowInterstitial()
        {
            if (loadedListener == null)
            {
                return;
            }
            OnAerServEvent listener = loadedListener;
            string placementId = loadedPlacement;
            loadedListener = null;
            loadedPlacement = null;
            ShownPlacements.Add(placementId);
            listener(EventAdDidReward, placementId);
            listener(EventFullScreenAdDidClose, placementId);
        }
    }
}
