// Stand-in for the Unity engine: scriptable assets, quality settings and device information.
// Data-only: they hold plain values that the host or a test may set.
namespace UnityEngine
{
    /// <summary>A data asset that lives outside any scene.</summary>
    public class ScriptableObject : Object
    {
    }

    public static class QualitySettings
    {
        private static int s_Level;

        public static int GetQualityLevel() { return s_Level; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_Level = index;
        }
    }

    public static class SystemInfo
    {
        /// <summary>Charge from 0 to 1, or -1 when the device has no battery (the default here).</summary>
        public static float batteryLevel { get; set; } = -1f;
    }
}
