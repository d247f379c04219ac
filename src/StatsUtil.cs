/*
 * Returns an accessory's value only while it is the accessory saved as equipped under ACCESSORY in
 * PlayerPrefs, and 0 otherwise.
 */
using UnityEngine;

/// <summary>
/// Calculates different game values.
/// </summary>
public static class StatsUtil
{

    public static float GetAccessory(int id)
    {
        // IDs are "a" plus the number, so 3 gives a3. An unregistered ID still receives the
        // default stats, so null only occurs without a default.
        var accessoryId = ("a" + id);
        var stats = StatsManager.GetStats<AccessoryStats>(accessoryId);
        if (stats == null)
        {
            return 0f;
        }
        if (PlayerPrefs.GetString("ACCESSORY") == accessoryId)
        {
            return stats.value;
        }
        return 0f;
    }
}
