/*
 * Static helpers shared by the menu. They read the Google Play Games user, look up item counts and
 * flags in PlayerPrefs, copy the server inventory into those prefs, and compute levels from exp.
 * They also hold the unlock and referral tables filled through AddWeaponUnlock and
 * AddReferralReward. Inventory counts live under ACCOUNT_ plus the item id, which is what
 * GetObjectCount and MainMenu read back.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using SimpleJSON;
using SimpleLocalization;
using UnityEngine;

public class MenuUtil {
    public const int VERSION = 19;
    public static List<int> _weaponUnlocks = new List<int>();
    public static Dictionary<int, string> _referralRewards = new Dictionary<int, string>();


    /// <summary>
    /// Indexed by rarity 0 to 4, and an index outside that range throws IndexOutOfRangeException.
    /// The transparent table holds the same colors with alpha 150 instead of 255.
    /// </summary>
    private static Color32[] rarityColors = {
        new Color32(255, 255, 255, 255),
        new Color32(33, 150, 243, 255),
        new Color32(213, 0, 249, 255),
        new Color32(251, 192, 45, 255),
        new Color32(244, 67, 54, 255)
    };

    private static Color32[] rarityColorsTransparent = {
        new Color32(255, 255, 255, 150),
        new Color32(33, 150, 243, 150),
        new Color32(213, 0, 249, 150),
        new Color32(251, 192, 45, 150),
        new Color32(244, 67, 54, 150)
    };

    /// <summary>
    /// Maps a weapon type index to its pref key: types 0 to 3 share the main slot, 4 is secondary
    /// and 5 is special. originalWeaponKeys is the three-slot form, indexed 0 to 2.
    /// </summary>
    private static string[] weaponKeys = {
        "MAIN_WEAPON", "MAIN_WEAPON", "MAIN_WEAPON", "MAIN_WEAPON", "SECONDARY_WEAPON", "SPECIAL_WEAPON"
    };

    private static string[] originalWeaponKeys = {
        // Main, Second, Special
        "MAIN_WEAPON", "SECONDARY_WEAPON", "SPECIAL_WEAPON"
    };

    /// <summary>
    /// These casts require Play Games to be the active social platform; any other local user type
    /// throws InvalidCastException.
    /// </summary>
    public static string UID() {
        return ((PlayGamesLocalUser) Social.localUser).id;
    }

    public static string UserName() {
        return ((PlayGamesLocalUser) Social.localUser).userName;
    }

    public static string UserEmail() {
        return ((PlayGamesLocalUser) Social.localUser).Email;
    }

    public static int GetObjectCount(string name) {
        // When the WEAPON_TEST pref names this item, it counts as owned once. Otherwise the count
        // comes from the ACCOUNT_ pref written by UpdateUserInventory, or 0 if that is absent.
        return PlayerPrefs.GetString("WEAPON_TEST").Equals(name) ? 1 : PlayerPrefs.GetInt("ACCOUNT_" + name);
    }

    public static string GetStoreURL() {
        return "https://play.google.com/store/apps/details?id=example.game.android";
    }

    public static void SendPushNotification() {
        // Keying a pref by today's local date in M/d/yyyy form limits this to one scheduled push
        // per day. The message goes only to this device's OneSignal player id and is set to arrive
        // 20 hours later, with the time in universal format.
        if (PlayerPrefs.GetInt(DateTime.Now.ToString("M/d/yyyy")) == 0) {
            var userId = OneSignal.GetPermissionSubscriptionState().subscriptionStatus.userId;
            var notification = new Dictionary<string, object> {
                {
                    "contents",
                    new Dictionary<string, string> {
                        {
                            "en",
                            I18n.Get("push.dailymission.content")
                        }
                    }
                },
                {
                    "include_player_ids", new List<string> {
                        userId
                    }
                },
                {
                    "send_after", DateTime.Now.ToUniversalTime().AddHours(20).ToString("U")
                }
            };
            OneSignal.PostNotification(notification);

            PlayerPrefs.SetInt(DateTime.Now.ToString("M/d/yyyy"), 1);
        }
        else {
            Debug.Log("Already set push for: " + DateTime.Now.ToString("M/d/yyyy"));
        }
    }

    public static void OpenSettings() {
    }

    public static int GetIndex(string ID) {
        // Drops the first character of an id and parses the rest, so "c4" gives 4. An id without
        // digits after its first character throws FormatException.
        return int.Parse(ID.Substring(1));
    }

    /// <summary>
    /// Each category in the reply is an object mapping id to count, stored as ACCOUNT_ plus the id.
    /// Ids from all categories share that prefix, so they must not collide. success is called with
    /// true only when the request succeeds.
    /// </summary>
    public static void UpdateUserInventory(MonoBehaviour monoBehaviour, Action<bool> success = null) {
        ServerRequest.GetUserInventory().Success(delegate(string resp) {
            var response = JSON.Parse(resp);
            PlayerPrefs.SetInt("GRENADE_COUNT", response["grenades"].AsInt);

            // Weapons
            foreach (KeyValuePair<string, JSONNode> weapon in response["weapons"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + weapon.Key, weapon.Value);
            }

            // Extensions
            foreach (KeyValuePair<string, JSONNode> extension in response["extensions"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + extension.Key, extension.Value);
            }

            // Skins
            foreach (KeyValuePair<string, JSONNode> skin in response["skins"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + skin.Key, skin.Value);
            }

            // Chests
            foreach (KeyValuePair<string, JSONNode> chest in response["chests"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + chest.Key, chest.Value);
            }

            // Accessories
            foreach (KeyValuePair<string, JSONNode> acc in response["accessories"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + acc.Key, acc.Value);
            }

            if (success != null)
                success(true);
        }).Start(monoBehaviour);
    }

    /// <summary>
    /// Uses the same threshold walk as MainMenu.UpdateUserLevel: leaving level L costs 25 + 25·L.
    /// So 50 exp reaches level 2, and 125 reaches level 3 with nothing left over.
    /// </summary>
    public static int GetLevel(int exp) {
        var level = 1;

        while (exp > 0) {
            if (exp >= 25 + level * 25) {
                exp -= 25 + level * 25;
                level++;
            }
            else {
                break;
            }
        }

        return level;
    }

    public static void AddWeaponUnlock(int unlock) {
        if (_weaponUnlocks != null) {
            _weaponUnlocks.Add(unlock);
        }
    }

    /// <summary>
    /// Returns the live list, not a copy. MainMenu compares each entry with the reached level.
    /// </summary>
    public static List<int> WeaponUnlocks() {
        return _weaponUnlocks;
    }

    /// <summary>
    /// Keyed by exp, so adding the same exp twice keeps only the last reward.
    /// </summary>
    public static void AddReferralReward(int exp, string reward) {
        if (_referralRewards != null) {
            // The settings are loaded again on a resume or another user's sign-in.
            _referralRewards[exp] = reward;
        }
    }

    public static Dictionary<int, string> ReferralRewards() {
        return _referralRewards;
    }

    public static Color32 GetRarityColor(int rarity) {
        return rarityColors[rarity];
    }

    public static Color32 GetRarityColorTransparent(int rarity) {
        return rarityColorsTransparent[rarity];
    }

    public static string GetWeaponKey(int type) {
        return weaponKeys[type];
    }

    public static string GetOriginalWeaponKey(int type) {
        return originalWeaponKeys[type];
    }
}
