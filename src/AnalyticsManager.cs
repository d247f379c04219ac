/*
 * Sends each tracked event to Unity Analytics, Branch and Tapjoy in turn; the two instance methods
 * are fixed events built on the static Track overloads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using TapjoyUnity;

public class AnalyticsManager : MonoBehaviour {
    public static void Track(string name, Dictionary<string, object> data) {
        Analytics.CustomEvent(name, data);
        Branch.userCompletedAction(name, data);
        string tj_type = String.Empty;
        string tj_value = String.Empty;
        int i = 0;
        // Tapjoy takes only two strings, so the values of the first two entries in enumeration
        // order become its type and value; later entries are skipped, and missing ones stay empty.
        // OpenSocialMedia's single entry gives the media name as type and an empty value.
        foreach (KeyValuePair<string, object> pair in data) {
            switch (i) {
                case 0:
                    tj_type = pair.Value.ToString();
                    break;
                case 1:
                    tj_value = pair.Value.ToString();
                    break;
                default:
                    continue;                
            }
            i++;
        }
        Tapjoy.TrackEvent("in-app-event", name, tj_type, tj_value);
    }

    public static void Track(string name) {
        Analytics.CustomEvent(name);
        Branch.userCompletedAction(name);
        Tapjoy.TrackEvent(name);
    }

	public void DailyMissionCompleted() {
		Track("Daily Mission Collected");
	}

	public void OpenSocialMedia(string media) {
		Track("Open Social Media", new Dictionary<string, object>() {
			{"platform", media}
		});
    }
}
