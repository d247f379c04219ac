/*
 * Offers a rewarded video ad in a dialog, preloading it on Show and hiding the offer button once a
 * reward arrives. The ad SDK's callback only sets static flags, and Update polls them each frame
 * to do the UI and SDK work, so callback events take effect on the next frame. ShowVideoAd plays a
 * loaded ad at once or leaves the tap pending until the load event arrives. Show clears every
 * flag, and all instances share them.
 */
using AerServ;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyMissionReactivate : MonoBehaviour
{
    public GameObject button;
    [Header("Dialog")]
    public GameObject loading;

    const int AdEventFailed = 0;
    const int AdEventEnded = 4;
    const int AdEventLoaded = 5;
    const int AdEventRewarded = 8;

    /// <summary>
    /// Static because the static callback writes them; Update reads and clears them.
    /// </summary>
    static bool adLoaded = false;
    static bool adShouldShow = false;
    static bool isPlaying = false;

    static bool rewarded = false;
    static bool failed = false;

    public void Show()
    {
        adLoaded = adShouldShow = isPlaying = rewarded = failed = false;

        button.SetActive(true);

        (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMissions();

        gameObject.SetActive(true);

        string placementId = "AERSERV_PLACEMENT_ID_DAILY_MISSION";
        var listener = (OnAerServEvent)AerServEventCallBack;
        var info = new Dictionary<string, object> { { "userId", MenuUtil.UID() } };
        SDK.PreloadInterstitial(placementId, listener, info);
    }

    private void Update()
    {
        if (isPlaying)
        {
            AudioListener.volume = 0f;
        }
        else
        {
            // Restores the stored volume setting, default 1, on every frame in which no ad is
            // playing.
            AudioListener.volume = PlayerPrefs.GetInt("SETTINGS_VOLUME", 1);
        }

        if (rewarded)
        {
            rewarded = false;
            button.SetActive(false);
            loading.SetActive(false);

            AnalyticsManager.Track("Daily Mission Reactivate");
        }

        // Handles a tap made before the ad finished loading; both flags are cleared so the ad is
        // shown only once.
        if (adLoaded && adShouldShow)
        {
            adLoaded = false;
            adShouldShow = false;
            isPlaying = true;

            SDK.ShowInterstitial();
        }

        // A failed ad reruns Show, which resets the flags and preloads again, so the dialog can
        // retry; a tap that waits for the ad still waits for the new one.
        if (failed)
        {
            failed = false;
            bool show = adShouldShow;
            Show();
            adShouldShow = show;
        }
    }

    public void ShowVideoAd()
    {
        loading.SetActive(true);
        if (adLoaded)
        {
            adLoaded = false;
            isPlaying = true;
            SDK.ShowInterstitial();
        }
        else
        {
            // The loading overlay stays up, and Update shows the ad when the load event sets
            // adLoaded.
            adShouldShow = true;
        }
    }

    /// <summary>
    /// Kept static for the native callback attribute; event codes other than the four constants are
    /// ignored.
    /// </summary>
    [MonoPInvokeCallback(typeof(OnAerServEvent))]
    static void AerServEventCallBack(int eventType, string args)
    {
        switch (eventType)
        {
            case AdEventLoaded:
                adLoaded = true;
                break;
            case AdEventRewarded:
                rewarded = true;
                break;
            case AdEventEnded:
                isPlaying = false;
                break;
            case AdEventFailed:
                failed = true;
                break;
        }
    }

    public void Close()
    {
        (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMissions();

        gameObject.GetComponent<WindowManager>().Close();
    }
}
