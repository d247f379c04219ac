/*
 * Drives the splash scene. Translations load before any scene. On start the server's controlling
 * settings are stored in PlayerPrefs and the app version is checked, then the user signs in to the
 * game service and the backend, and content plus the user's inventory are loaded before the Menu
 * scene opens. All steps share one progress float: callbacks raise it, and Update copies it into
 * the slider and switches scenes once it reaches 1. Calls run as a chain (GetControlling, Auth,
 * FetchStats), and FetchStats fires two requests that finish in either order. A failed backend
 * login or a ban restarts from Auth, and resuming the app restarts from GetControlling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using GooglePlayGames;
using UnityEngine.UI;
using SimpleLocalization;
using UnityEngine.Analytics;
using TheNextFlow.UnityPlugins;

public class Login : MonoBehaviour {

    public Slider sProgress;

    /// <summary>
    /// Load fraction from 0 to 1. It is 0.2 after controlling or login, 0.5 when fetching starts,
    /// plus 0.25 from each fetch callback, so 0.5 + 0.25 + 0.25 reaches 1.0 only when content and a
    /// non-banned inventory have both arrived.
    /// </summary>
    public float progress;

    public Text tvLabel;

    public RectTransform canvas;
    
    /// <summary>
    /// Runs once before the first scene loads, so every I18n.Get in the splash already has its
    /// strings.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void LoadTranslations()
    {
        // A saved USER_LANG always wins. Without one, a German system language picks de_DE and
        // every other language picks en_US, so the file loaded is e.g. Locale/de_DE.
        string defaultLang = (Application.systemLanguage == SystemLanguage.German) ? "de_DE" : "en_US";
        I18n.LoadTranslation("Locale/" + PlayerPrefs.GetString("USER_LANG", defaultLang));
        // Unity's logger then drops plain Debug.Log messages and still passes warnings, errors and
        // exceptions, so the Debug.Log calls here print nothing.
        Debug.unityLogger.filterLogType = LogType.Warning;
    }

    void Start() {
        // Cleared on every app start so no round-end state from a previous run carries into the
        // menu.
        PlayerPrefs.SetInt("ROUND_END", 0);

        // Defaults to 30 frames per second until the player stores another value under
        // SETTINGS_FRAME.
        Application.targetFrameRate = PlayerPrefs.GetInt("SETTINGS_FRAME", 30);

        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", null).EndInit();
        // With None, OneSignal shows no notification while the app is in the foreground.
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.None;

        // No saved value gives quality level 0.
        QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("SETTINGS_QUALITY"));

        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        // Start and resume both begin at 0, and GetControlling raises progress from there.
        progress = 0;

        GetControlling();

    }

    void GetControlling() {
        // The whole response is parsed on success. There is no Error handler, so a failed request
        // leaves the splash waiting until the app is resumed. Each settings group is a JSON object
        // whose keys are appended to a PlayerPrefs prefix.
        ServerRequest.GetControlling().Success((resp) => {
            var json = SimpleJSON.JSON.Parse(resp);

            //sort of differnent settings
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["trophies"].AsObject) {
                // The server key is appended as it stands, e.g. key 3 under trophies is stored as
                // TRHOPY_CHANGES3. Readers must use the same prefix spelling.
                PlayerPrefs.SetInt("TRHOPY_CHANGES" + item.Key, item.Value);
            }
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["bonus"].AsObject) {
                PlayerPrefs.SetInt("BONUS_VALUE" + item.Key, item.Value);
            }
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["level_reward"].AsObject) {
                PlayerPrefs.SetFloat("LEVEL_REWARD" + item.Key, item.Value.AsFloat);
            }
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["healing"].AsObject) {
                // Keys are upper-cased here, so a healing key of small becomes HEAL_SMALL.
                PlayerPrefs.SetFloat("HEAL_" + item.Key.ToUpper(), item.Value.AsFloat);
            }
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["referral"].AsObject) {
                // The key must parse as an int, or int.Parse throws and the rest of this callback,
                // including Auth, never runs.
                MenuUtil.AddReferralReward(int.Parse(item.Key), item.Value.ToString());
            }
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["social_media"].AsObject) {
                // LOCAL_SOCIAL_MEDIA_ is written only while the stored SOCIAL_MEDIA_ value is
                // missing or 0. If the first run gets 5 and a later run gets 7, SOCIAL_MEDIA_
                // becomes 7 but LOCAL_SOCIAL_MEDIA_ stays 5.
                if (PlayerPrefs.GetInt("SOCIAL_MEDIA_" + item.Key.ToUpper(), 0) == 0) {
                    PlayerPrefs.SetInt("LOCAL_SOCIAL_MEDIA_" + item.Key.ToUpper(), item.Value.AsInt);
                }
                PlayerPrefs.SetInt("SOCIAL_MEDIA_" + item.Key.ToUpper(), item.Value.AsInt);
            }

            //single differnt setting
            PlayerPrefs.SetFloat("UPGRADE_EFFECT", json["upgrade_effect"].AsFloat);
            PlayerPrefs.SetInt("EXP_RATIO", json["exp_ratio"].AsInt);
            PlayerPrefs.SetInt("CURRENT_SEASON", json["current_season"].AsInt);
            PlayerPrefs.SetInt("INVITED_BONUS", json["invited_bonus"].AsInt);
            // ToString gives the JSON form of the node, quotes included, so they are stripped to
            // leave the bare link text.
            PlayerPrefs.SetString("SURVEY_LINK", json["survey_link"].ToString().Replace("\"", string.Empty));

            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["iap"].AsObject) {
                PlayerPrefs.SetInt("IAP_VALUE_" + item.Key, item.Value.AsInt);
            }

            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["silver"].AsObject) {
                PlayerPrefs.SetInt("SILVER_VALUE_" + item.Key, item.Value.AsInt);
            }
            
            // With VERSION 10: min_version 12 forces an update, min 8 with latest 12 offers one,
            // and latest 10 goes straight to Auth.
            int version = MenuUtil.VERSION;
            int min_version = json["versions"]["min_version"].AsInt;
            int latest_version = json["versions"]["latest_version"].AsInt;
            if (version < min_version) {

                // This dialog has only the update button and never calls Auth, so an app below the
                // minimum version stops at the splash.
                MobileNativePopups.OpenAlertDialog(
                    I18n.Get("dialog.update.header"),
                    I18n.Get("dialog.update.content"),
                    I18n.Get("button.update"),
                    () =>
                    {
                        Application.OpenURL(MenuUtil.GetStoreURL());
                    }
                );
                
            } else if (version < latest_version)
            {
                // Optional update: the back button continues with Auth as if the app were current.
                MobileNativePopups.OpenAlertDialog(
                    I18n.Get("dialog.update.header"),
                    I18n.Get("dialog.update.content"),
                    I18n.Get("button.update"),
                    I18n.Get("button.back"),
                    () =>
                    {
                        Application.OpenURL(MenuUtil.GetStoreURL());
                    },
                    () =>
                    {
                        Auth();
                    }
                );
            } else {
                Auth();
            }

            // Set after Auth is called, because Auth returns at once and its sign-in result
            // arrives later through a callback.
            progress = 0.2f;


        }).Start(this);
    }

    void Auth() {
        // Shown while the platform sign-in dialog is pending.
        tvLabel.text = I18n.Get("splash.status.service.android").ToUpper();

        // Everything after sign-in runs inside this callback, and the user id from MenuUtil.UID is
        // used only once sign-in has succeeded.
        Social.localUser.Authenticate((success) => {
            Debug.Log("Social Login: "+success);
            if (success) {
                progress = 0.2f;
                tvLabel.text = I18n.Get("splash.status.login").ToUpper();

                Analytics.SetUserId(MenuUtil.UID());
                Branch.setIdentity(MenuUtil.UID());

                // Only a stored LAST_USER that differs from the signed-in id triggers the wipe.
                // The first login has no LAST_USER and carries on. DeleteAll also clears
                // FIRST_START_v202, so the default loadout in FetchStats is written again for the
                // new user.
                if (PlayerPrefs.HasKey("LAST_USER") && !PlayerPrefs.GetString("LAST_USER").Equals(MenuUtil.UID())) {
                    PlayerPrefs.DeleteAll();
                    // The settings went with the last user's data: they are fetched again for this one,
                    // and with no LAST_USER left the next pass stores this user's below.
                    GetControlling();
                    return;
                }

                // Recorded only after the user check has passed, so the next start can detect an
                // account switch.
                PlayerPrefs.SetString("LAST_USER",MenuUtil.UID());

                OneSignal.SyncHashedEmail(MenuUtil.UserEmail());

                // Backend login. Success moves on to loading content and inventory. Error shows a
                // maintenance dialog whose OK button resets progress and retries Auth with no
                // limit.
                ServerRequest.Auth().Success(() => {
                    FetchStats();
                }).Error(() => {
                    MobileNativePopups.OpenAlertDialog(
                        I18n.Get("dialog.maintenance.header"),
                        I18n.Get("dialog.maintenance.content"),
                        I18n.Get("button.ok"),
                        () =>
                        {
                            progress = 0f;
                            Auth();
                        }
                    );
                }).Start(this);

            } else {
                // No retry happens on this path. Progress stays where it was, and only a later app
                // resume starts the chain again.
                tvLabel.text = I18n.Get("splash.status.service.error.android").ToUpper();
                Debug.Log("Game Service Login Faild!");
            }
        });
    }

    void Update() {
        // The slider is assumed to span 0 to 1, matching the progress steps.
        sProgress.value = progress;
        if (progress >= 1) {
            // Checked every frame, so the last of the two fetch callbacks to add 0.25 triggers the
            // scene change.
            SceneManager.LoadScene("Menu");
        }
    }
    void OnApplicationPause(bool pause) {
        // A false value means the app came back to the foreground. Pausing itself does nothing.
        if (!pause) {
            // The login under way stops, so only the new one counts towards the progress.
            StopAllCoroutines();
            progress = 0f;
            GetControlling();
        }
    }

    /// <summary>
    /// Sets progress to 0.5 and fires the content and inventory requests without waiting. Each adds
    /// 0.25 when it arrives. The default loadout block at the end runs straight away, before either
    /// response comes back.
    /// </summary>
    public void FetchStats() {
        progress = .5f;
        tvLabel.text = I18n.Get("splash.status.fetching").ToUpper();

        //	content stats
        ServerRequest.GetContent().Success((resp) => {
            var json = SimpleJSON.JSON.Parse(resp);
            //  weapon
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["weapons"].AsObject) {

                WeaponStats stats = new WeaponStats();
                stats.accuracy = item.Value["accuracy"].AsFloat;
                stats.damage = item.Value["damage"].AsFloat;
                // Only 0 means full auto; any other fire_mode value, or a missing one, which reads
                // as 0 only when absent, gives SINGLE.
                stats.fireMode = item.Value["fire_mode"].AsInt == 0 ? Weapon.FireMode.FULL_AUTO : Weapon.FireMode.SINGLE;
                stats.fireSpeed = item.Value["fire_rate"].AsFloat;
                stats.ammoPerMagazine = item.Value["magazine"].AsInt;
                stats.maxMagazines = item.Value["magazine_count"].AsInt;
                stats.maxRange = item.Value["max_range"].AsInt;
                stats.reloadTime = item.Value["reloade_time"].AsInt;
                // A zero or missing value leaves decreaseOverRange at whatever WeaponStats sets by
                // default.
                if (item.Value["decrease_over_range"].AsFloat != 0f) {
                    stats.decreaseOverRange = item.Value["decrease_over_range"].AsFloat;
                }
                stats.currency = item.Value["currency"].AsInt;
                stats.price = item.Value["price"].AsInt;
                stats.requiredLevel = item.Value["level"].AsInt;
				stats.rarity = item.Value["rarity"].AsInt;
                stats.type = item.Value["type"].AsInt;
                stats.extensionFactor = item.Value["extension_factor"].AsFloat;

                // Called once per weapon with its required level, so several weapons on one level
                // each register an unlock.
                MenuUtil.AddWeaponUnlock(item.Value["level"].AsInt);

                stats.id = item.Key;
                StatsManager.AddStats<WeaponStats>(item.Key, stats);
            }

            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["skins"].AsObject) {
                SkinStats stats = new SkinStats();
                stats.price = item.Value["price"].AsInt;
                stats.value = item.Value["value"].AsInt;
                stats.currency = item.Value["currency"].AsInt;
                // Dashes in the server key become dots, so a-b is stored under a.b.
                StatsManager.AddStats<SkinStats>(item.Key.Replace("-", "."), stats);
            }

            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["chests"].AsObject)
			{
                ChestStats stats = new ChestStats();
                stats.price = item.Value["price"].AsInt;
                // The rewards object is kept as raw JSON for later reading.
                stats.rewards = item.Value["rewards"].AsObject;
                stats.currency = item.Value["currency"].AsInt;
                StatsManager.AddStats<ChestStats>(item.Key, stats);
            }
			
			foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["accessories"].AsObject)
			{
                AccessoryStats stats = new AccessoryStats();
                stats.price = item.Value["price"].AsInt;
                stats.value = item.Value["value"].AsFloat;
                stats.currency = item.Value["currency"].AsInt;
                stats.rarity = item.Value["rarity"].AsInt;
                StatsManager.AddStats<AccessoryStats>(item.Key, stats);
            }
			
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["extensions"].AsObject) {
				ExtensionStats stats = new ExtensionStats();
                stats.price = item.Value["price"].AsInt;
                stats.currency = item.Value["currency"].AsInt;
                stats.efficacy = item.Value["efficacy"].AsFloat;
                StatsManager.AddStats<ExtensionStats>(item.Key, stats);
            }

            // One of the two 0.25 steps that take progress from 0.5 to 1.
            progress += .25f;

        }).Start(this);

        //	items by userid
        ServerRequest.GetUserInventory().Success((resp) => {

            var json = SimpleJSON.JSON.Parse(resp);

            // Read first, but the inventory below is still stored for a banned account.
            bool banned = json["banned"].AsBool;

            PlayerPrefs.SetInt("GRENADE_COUNT", json["grenades"].AsInt);

            //  weapon
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["weapons"].AsObject) {
                // Weapons, extensions, skins, chests and accessories all share the ACCOUNT_
                // prefix, so a key repeated across categories keeps the value from the category
                // written last.
                PlayerPrefs.SetInt("ACCOUNT_" + item.Key, item.Value);
            }

            //  extensions
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["extensions"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + item.Key, item.Value);
            }

            //	skins
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["skins"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + item.Key, item.Value);
            }

            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["chests"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + item.Key, item.Value);
            }

            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in json["accessories"].AsObject) {
                PlayerPrefs.SetInt("ACCOUNT_" + item.Key, item.Value);
            }
            
            // Only a non-banned account adds the second 0.25, so a banned user never reaches the
            // menu.
            if (!banned) {

                progress += .25f;
                
            } else {
                
                MobileNativePopups.OpenAlertDialog(
                    I18n.Get("dialog.banned.header"),
                    I18n.Get("dialog.banned.content"),
                    I18n.Get("button.ok"),
                    () =>
                    {
                        // OK restarts from Auth at progress 0, and the server then decides again
                        // whether the account is banned.
                        progress = 0f;
                        Auth();
                    }
                );
            }

        }).Start(this);

        // Runs once per device until PlayerPrefs is cleared, and writes the starting loadout
        // before any server data has arrived.
        if (PlayerPrefs.GetInt("FIRST_START_v202", 0) == 0) {
            PlayerPrefs.SetString("MAIN_WEAPON", "w16");
            PlayerPrefs.SetString("SECONDARY_WEAPON", "w17");
            PlayerPrefs.DeleteKey("SPECIAL_WEAPON");
            PlayerPrefs.SetString("PLAYER_HUMAN_SKIN", "s8");
            PlayerPrefs.SetString("PLAYER_ZOMBIE_SKIN", "s12");

            PlayerPrefs.SetInt("FIRST_START_v202", 1);
        }
    }
}
