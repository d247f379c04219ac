/*
 * Static registry of stats objects keyed first by type, then by name. The static constructor
 * installs one default for each of the five stats classes. GetStats, which can also be called as
 * an extension on the name string, returns the registered instance or falls back to that type's
 * default. Callers receive the stored object itself, so changes made through one caller are seen
 * by all.
 */
using System.Collections.Generic;
using UnityEngine;

public static class StatsManager
{
    private static readonly Dictionary<System.Type, Dictionary<string, object>> statsMap;
    private static readonly Dictionary<System.Type, object> defaultsMap;

    static StatsManager()
    {
        statsMap = new Dictionary<System.Type, Dictionary<string, object>>();
        defaultsMap = new Dictionary<System.Type, object>();
        SetDefault(WeaponStats.Default());
        SetDefault(SkinStats.Default());
        SetDefault(ExtensionStats.Default());
        SetDefault(ChestStats.Default());
        SetDefault(AccessoryStats.Default());
    }

    public static void AddStats<T>(string name, T stats) where T : class
    {
        if (!statsMap.ContainsKey(typeof(T)))
        {
            statsMap.Add(typeof(T), new Dictionary<string, object>());
        }
        // Adding stats under an existing name replaces the earlier entry.
        statsMap[typeof(T)][name] = stats;
    }

    public static void SetDefault<T>(T stats) where T : class
    {
        defaultsMap[typeof(T)] = stats;
    }

    public static bool HasStats<T>(string name) where T : class
    {
        if (!statsMap.ContainsKey(typeof(T)))
        {
            return false;
        }
        return statsMap[typeof(T)].ContainsKey(name);
    }

    public static T GetStats<T>(this string name) where T : class
    {
        if (!HasStats<T>(name))
        {
            // An unknown name returns the shared default for T, or null if no default was set.
            return defaultsMap.ContainsKey(typeof(T)) ? (defaultsMap[typeof(T)] as T) : null;
        }
        return statsMap[typeof(T)][name] as T;
    }

    public static int Count<T>() where T : class
    {
        // Only entries added with AddStats are counted, not the default.
        return statsMap.ContainsKey(typeof(T)) ? statsMap[typeof(T)].Count : 0;
    }
}
