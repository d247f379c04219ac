/*
 * Lets the player try a weapon by watching a rewarded video ad: on reward it stores the weapon as
 * the test weapon, puts it in the loadout slot for its type and closes. The ad SDK's static
 * callback only sets static flags, and Update polls them each frame to play the ad, apply the
 * reward or preload again after a failure. Show stores the weapon and loadout that the reward step
 * and the retry both reuse.
 */
using AerServ;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponTest : MonoBehaviour
{
    [Header("UI")]
    public Image icon;
    public Swipe swipe;

    [Header("Dialog")]
    public GameObject loading;

    const int AdEventFailed = 0;
    const int AdEventEnded = 4;
    const int AdEventLoaded = 5;
    const int AdEventRewarded = 8;

    static bool adLoaded = false;
    static bool adShouldShow = false;
    static bool isPlaying = false;

    static bool rewarded = false;
    static bool failed = false;

    /// <summary>
    /// Kept from Show so a failed ad can call Show again with the same weapon and loadout.
    /// </summary>
    string weaponID;
    LoadoutManager loadout;

    public void Show(string weaponID, LoadoutManager loadout)
    {
        adLoaded = adShouldShow = isPlaying = rewarded = failed = false;

        this.weaponID = weaponID;
        this.loadout = loadout;
        icon.sprite = Resources.Load<Sprite>("inventory/weapons/" + this.weaponID);

        SDK.PreloadInterstitial("AERSERV_PLACEMENT_ID_WEAPON_TEST", AerServEventCallBack, null);

        swipe.enabled = false;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (isPlaying)
        {
            AudioListener.volume = 0f;
        }
        else
        {
            AudioListener.volume = PlayerPrefs.GetInt("SETTINGS_VOLUME", 1);
        }

        if(rewarded)
        {
            rewarded = false;
            loading.SetActive(false);

            // Marks this weapon as tested and records it as the current test weapon.
            PlayerPrefs.SetInt("WEAPON_TEST" + weaponID, 1);
            PlayerPrefs.SetString("WEAPON_TEST", weaponID);

            WeaponStats _weapon = StatsManager.GetStats<WeaponStats>(weaponID);
            // Types 0, 1 and 2 map to the main, secondary and special slots; any other type
            // changes no slot.
            switch (_weapon.type)
            {
                case 0:
                    PlayerPrefs.SetString("MAIN_WEAPON", weaponID);
                    break;
                case 1:
                    PlayerPrefs.SetString("SECONDARY_WEAPON", weaponID);
                    break;
                case 2:
                    PlayerPrefs.SetString("SPECIAL_WEAPON", weaponID);
                    break;
            }

            loadout.UpdateUI();

            AnalyticsManager.Track("Weapon Test", new Dictionary<string, object> { { "type", _weapon.type } });

            // Close re-enables swiping and refreshes the loadout before the dialog hides.
            Close();
            gameObject.SetActive(false);
        }

        if (adLoaded && adShouldShow)
        {
            adLoaded = false;
            adShouldShow = false;
            isPlaying = true;

            SDK.ShowInterstitial();
        }

        // A tap that waits for the ad still waits for the one preloaded again.
        if (failed)
        {
            failed = false;
            bool show = adShouldShow;
            Show(weaponID, loadout);
            adShouldShow = show;
        }
    }
    
    public void ShowVideoAd()
    {
        // The overlay stays up until the reward step hides it; without a loaded ad, the tap waits
        // for Update to show the ad.
        loading.SetActive(true);
        if (adLoaded)
        {
            adLoaded = false;
            isPlaying = true;
            SDK.ShowInterstitial();
        }
        else
        {
            adShouldShow = true;
        }
    }

    /// <summary>
    /// Kept static for the native callback attribute, so it can only write static flags; unlisted
    /// event codes are ignored.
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
        swipe.enabled = true;
        loadout.UpdateUI();
    }
}
