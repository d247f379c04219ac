// Stand-in for the Tapjoy offerwall SDK and its Unity bridge (all of TapjoyUnity but the two files
// in src/TapjoyUnity): connected from the start; placements report their content ready when
// requested and count as shown when shown; tracked events, the user and scene changes are kept.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static string UserId;
        public static int UserLevel;
        /// <summary>Tracked events as category, name, parameter1, parameter2 (null where not given).</summary>
        public static List<string[]> TrackedEvents = new List<string[]>();
        /// <summary>Tracked purchases as sku details, purchase data, signature, campaign id.</summary>
        public static List<string[]> TrackedPurchases = new List<string[]>();

        /// <summary>
        /// The SDK is connected from the start, so each handler is told at once.
        /// </summary>
        public static event Action OnConnectSuccess
        {
            add { value?.Invoke(); }
            remove { }
        }

        public static void SetUserID(string userId)
        {
            UserId = userId;
        }

        public static void SetUserLevel(int level)
        {
            UserLevel = level;
        }

        public static void TrackEvent(string name)
        {
            TrackedEvents.Add(new string[] { null, name, null, null });
        }

        public static void TrackEvent(string category, string name, string parameter1, string parameter2)
        {
            TrackedEvents.Add(new string[] { category, name, parameter1, parameter2 });
        }

        public static void TrackPurchaseInGooglePlayStore(string skuDetails, string purchaseData, string dataSignature, string campaignId)
        {
            TrackedPurchases.Add(new string[] { skuDetails, purchaseData, dataSignature, campaignId });
        }
    }

    public class TJPlacement
    {
        /// <summary>Names of the placements shown so far, oldest first.</summary>
        public static List<string> Shown = new List<string>();

        public static event Action<TJPlacement> OnContentReady;

        public readonly string name;
        private bool contentReady;

        private TJPlacement(string name)
        {
            this.name = name;
        }

        public static TJPlacement CreatePlacement(string name)
        {
            return new TJPlacement(name);
        }

        public void RequestContent()
        {
            contentReady = true;
            OnContentReady?.Invoke(this);
        }

        /// <summary>
        /// Shows the requested content once; does nothing when none is ready.
        /// </summary>
        public void ShowContent()
        {
            if (contentReady)
            {
                contentReady = false;
                Shown.Add(name);
            }
        }
    }

    /// <summary>
    /// Supplies values that the SDK asks the game for.
    /// </summary>
    public abstract class TapjoyRuntimeCallbacks : MonoBehaviour
    {
        public abstract string GetFyberUserId();
    }
}

namespace TapjoyUnity.Internal
{
    using TapjoyUnity.Internal.UnityCompat;

    public static class ApiBindingAndroid
    {
        public static bool Installed;

        public static void Install()
        {
            Installed = true;
        }
    }

    /// <summary>
    /// The bridge's view of the engine: the game fills in the delegates and reports scene changes.
    /// </summary>
    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<SceneCompat> GetActiveScene;
        public static Func<int, SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static SceneCompat ActiveScene;
        public static SceneCompat LastLoadedScene;
        public static SceneCompat LastUnloadedScene;

        public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene)
        {
            ActiveScene = newScene;
        }

        public static void OnSceneLoaded(SceneCompat scene, int mode)
        {
            LastLoadedScene = scene;
        }

        public static void OnSceneUnloaded(SceneCompat scene)
        {
            LastUnloadedScene = scene;
        }
    }
}

namespace TapjoyUnity.Internal.UnityCompat
{
    public class SceneCompat
    {
        public readonly object scene;
        public readonly bool isValid;
        public readonly int buildIndex;
        public readonly string name;
        public readonly string path;

        public SceneCompat(object scene, bool isValid, int buildIndex, string name, string path)
        {
            this.scene = scene;
            this.isValid = isValid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }
    }
}
