/*
 * Keeps per-weapon kill and death counts for the current batch, plus lifetime totals. LoadStats
 * reads the totals from PlayerPrefs before the first scene loads. KillWith and DeathWith raise a
 * total, write it straight back to PlayerPrefs and count the weapon in its dictionary. Send passes
 * both dictionaries to AnalyticsManager.Track and then clears them, so the next batch starts
 * empty. The totals stay as they are.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerStats
{

    private readonly static Dictionary<string, object> kills = new Dictionary<string, object>();
    private readonly static Dictionary<string, object> deaths = new Dictionary<string, object>();
    
    // Stats saved locally

    private static int totalKills = 0;
    private static int totalDeaths = 0;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void LoadStats()
    {
        totalKills = PlayerPrefs.GetInt("TOTAL_KILLS", 0);
        totalDeaths = PlayerPrefs.GetInt("TOTAL_DEATHS", 0);
    }

    public static void Send()
    {
        AnalyticsManager.Track("Weapon Kills", kills);
        AnalyticsManager.Track("Weapon Deaths", deaths);
        PlayerStats.Reset();
    }

    public static void Reset()
    {
        kills.Clear();
        deaths.Clear();
    }

    public static void KillWith(string weapon)
    {
        PlayerPrefs.SetInt("TOTAL_KILLS", ++totalKills);
        if (!kills.ContainsKey(weapon))
        {
            kills.Add(weapon, 0);
        }
        // Values are stored as object, so each one is cast to int before adding; the Add of 0
        // above makes sure the key exists first.
        kills[weapon] = (int)kills[weapon] + 1;
    }

    public static void DeathWith(string weapon)
    {
        PlayerPrefs.SetInt("TOTAL_DEATHS", ++totalDeaths);
        if (!deaths.ContainsKey(weapon))
        {
            deaths.Add(weapon, 0);
        }
        deaths[weapon] = (int)deaths[weapon] + 1;
    }

    public static int GetKills()
    {
        return PlayerStats.totalKills;
    }

    public static int GetDeaths()
    {
        return PlayerStats.totalDeaths;
    }
    
    public static float GetKD()
    {
        // With no kills the ratio is 0, even if there are deaths.
        if (totalKills == 0)
        {
            return 0;
        }
        if(totalDeaths == 0)
        {
            return totalKills;
        }

        // Worked example: 7 kills and 3 deaths give 2.333…, rounded to 2.33. With no deaths, the
        // branch above returns the kill count as it is, so 5 kills give 5.
        return (float)System.Math.Round((double)totalKills / totalDeaths, 2, System.MidpointRounding.AwayFromZero);
    }
    
}
