/*
 * Drives the main menu screen. On Start it restores the volume setting, sets up the ad, analytics
 * and referral libraries, then asks the server for the user's values, missions and open game
 * servers. Each request is asynchronous, so each reply handler fills its own part of the UI and
 * hides that part's loading indicator. Both currency balances sit in static fields, and every
 * change to them is animated from the old value to the new one. Quick join either joins the
 * fullest Team Strike server with room or creates a new match. Badges for new social links come
 * from comparing SOCIAL_MEDIA_ and LOCAL_SOCIAL_MEDIA_ prefs, and opening a link copies the first
 * into the second.
 */
using AerServ;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using SimpleJSON;
using SimpleLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MainMenu : MonoBehaviour {

    /// <summary>
    /// Last known balances. They are static, so GetCurrency can read them without an instance.
    /// UpdateMenuHeader sets them from the server reply, and UpdateLocalCurrencies lowers them
    /// locally.
    /// </summary>
    public static int currency0, currency1;
    /// <summary>
    /// The order must match newSocialMedia: entry i names the pref key whose badge is
    /// newSocialMedia[i]. The Open* methods use indexes 0 to 3 in this same order.
    /// </summary>
    private string[] socialMedias = { "FACEBOOK", "TWITTER", "INSTAGRAM", "SURVEY" };

    /// <summary>
    /// Indexed by the volume setting, 0 for muted and 1 for on, so it needs exactly these two
    /// entries.
    /// </summary>
    [Header("Volume")] public Sprite[] volumeIcons = new Sprite[2];

    public GameObject humanSkin, zombieSkin;
    public GameObject contentParent, loadoutObject;

    [Header("Social Media")] public GameObject newYouTube;

    public GameObject[] newSocialMedia;
    public GameObject newCommunity;

    [Header("Header")] public Text userName, tvCurrency0, tvCurrency1, userTrophies;
    [Header("User Level")] public Text userLevel;

    public Slider userEXP;

    [Header("Daily Mission")] public Slider dailyMission;
    public Text dailyMissionLabel;

    public GameObject bCollectDailyMission;
    public GameObject dailyMissionOpen, dailyMissionClose;


    [Header("Dialogs")] public GameObject teamstrikeLock;

    public GameObject loading;
    public GameObject loadoutNewMessage;
    public LevelUp levelUp;
    public Text levelUpValue;
    public LoadingManager loadingManager;
    public ChestOpening chestOpening;
    public SeasonReward seasonReward;
    public ErrorHandler errorHandler;

    [Header("Loading")] public GameObject currencyLoading;

    public GameObject levelLoading;
    public GameObject missionLoading;
    public GameObject trophiesLoading;

    [Header("Main UI")] public GameObject openServers;

    public GameObject openTeamStrikeServer;

    [Header("Tutorial UI")] public TutorialManager tutorial;

    public Image volumeIcon;

    private bool setCurr0, setCurr1;

    // The localization key of each info text, as the scene holds it before the first ShowInfo.
    private Dictionary<Text, string> infoKeys = new Dictionary<Text, string>();

    public static int GetCurrency(int i) {
        return i == 0 ? currency0 : currency1;
    }

    void Start() {
        // The volume pref is only ever 0 or 1 (see ChangeVolume), so it serves as both the
        // listener volume and the icon index. The default of 1 means sound on.
        AudioListener.volume = PlayerPrefs.GetInt("SETTINGS_VOLUME", 1);
        volumeIcon.sprite = volumeIcons[PlayerPrefs.GetInt("SETTINGS_VOLUME", 1)];

        AerServ.SDK.InitSdk("YOUR_AERSERV_APP_ID");

        // The Tapjoy user data and the round-end placement are set only after the connection
        // succeeds, through HandleTapjoyConnected.
        Tapjoy.OnConnectSuccess += HandleTapjoyConnected;

        Resources.UnloadUnusedAssets();

        //analytics init
        Analytics.deviceStatsEnabled = true;

        // Initialize Branch
        Branch.initSession(CallbackWithBranchUniversalObject);

        // teamstrike
        teamstrikeLock.SetActive(PlayerPrefs.GetInt("PLAYER_LEVEL", 1) < 3);

        // These three calls start asynchronous requests. Their results arrive later in callbacks,
        // so the header and missions keep their loading indicators until then.
        UpdateServerCount();
        UpdateMenuHeader();
        UpdateMissions();

        // Set Name
        userName.text = MenuUtil.UserName();

        // Set Skins
        humanSkin.transform.Find(PlayerPrefs.GetString("PLAYER_HUMAN_SKIN", "s8")).gameObject.SetActive(true);
        // Both saved skin ids, with defaults s8 for the human and s12 for the zombie, must name a
        // child of their preview object, which is then made visible.
        zombieSkin.transform.Find(PlayerPrefs.GetString("PLAYER_ZOMBIE_SKIN", "s12")).gameObject.SetActive(true);

        // season reward c4
        if (MenuUtil.GetObjectCount("c4") > 0) {
            // Owning at least one c4 item, counted through MenuUtil.GetObjectCount, opens the
            // season reward dialog.
            seasonReward.Show();
        }

        // social medias
        for (var i = 0; i < socialMedias.Length; i++) {
            // A badge shows when the two prefs differ. The matching Open* method copies the
            // SOCIAL_MEDIA_ value into LOCAL_SOCIAL_MEDIA_, so the badge stays off on later starts
            // until the first value changes again. Any single differing entry also shows the
            // shared community badge.
            if (PlayerPrefs.GetInt("SOCIAL_MEDIA_" + socialMedias[i]) !=
                PlayerPrefs.GetInt("LOCAL_SOCIAL_MEDIA_" + socialMedias[i])) {
                newSocialMedia[i].SetActive(true);
                newCommunity.SetActive(true);
            }
        }

        UpdateYouTubeSpace();
    }

    private void UpdateYouTubeSpace() {
        // The reply is a JSON object whose values are ids. Any id without a YOUTUBE_SPACE_ pref
        // (read as 0) lights both the YouTube and the community badges.
        ServerRequest.GetYouTubeSpace().Success(delegate(string resp) {
            var response = JSON.Parse(resp);

            foreach (KeyValuePair<string, JSONNode> keyValuePair in response.AsObject) {
                if (PlayerPrefs.GetInt("YOUTUBE_SPACE_" + (string) keyValuePair.Value) == 0) {
                    newCommunity.SetActive(true);
                    newYouTube.SetActive(true);
                }
            }
        }).Start(this);
    }

    /// <summary>
    /// Walks the level thresholds: leaving level L costs 25 + 25·L exp, so 50 for level 1 and 75
    /// for level 2. For exp 120, 50 is spent to reach level 2, leaving 70. That is below 75, so the
    /// level is 2 and the bar shows 70 of 75. This is the same rule as MenuUtil.GetLevel.
    /// </summary>
    private void UpdateUserLevel(int exp) {
        var remainingExp = exp;
        var level = 1;
        while (remainingExp > 0) {
            if (remainingExp >= 25 + level * 25) {
                remainingExp -= 25 + level * 25;
                level++;
            }
            else {
                break;
            }
        }

        userLevel.text = level.ToString();
        userEXP.maxValue = 25 + level * 25;
        userEXP.value = remainingExp;

        // At level 1 the tutorial opens at step 1 on each header refresh.
        if (level == 1) {
            tutorial.Show(1);
        }

        // send tag
        OneSignal.SendTag("user_level", level.ToString());

        // level ups
        if (level > PlayerPrefs.GetInt("PLAYER_LEVEL", 1)) {
            levelUp.Show(level);

            // track reached level
            if (level == 3) {
                AnalyticsManager.Track("Reached Level 3");
            }

            if (level == 5) {
                AnalyticsManager.Track("Reached Level 5");
            }

            if (level == 10) {
                AnalyticsManager.Track("Reached Level 10");
            }

            // track event
            AnalyticsManager.Track("Level Up", new Dictionary<string, object>() {
                {"level", level}
            });

            // tapjoy created placement for new levels
            levelUpPlacement = TJPlacement.CreatePlacement("Level Up");
            levelUpPlacement.RequestContent();
        }

        // Team Strike stays locked below level 3. This repeats the check in Start, which used the
        // stored level before the server reply arrived.
        teamstrikeLock.SetActive(level < 3);

        // loadout unlock message
        for (var i = 0; i < MenuUtil.WeaponUnlocks().Count; i++) {
            if (level == MenuUtil.WeaponUnlocks()[i]) {
                loadoutNewMessage.SetActive(!PlayerPrefs.HasKey("NEW_UNLOCK_" + level));
            }
        }

        levelLoading.SetActive(false);
    }

    public void UpdateMenuHeader() {
        // level and exp
        ServerRequest.GetUserValues().Success(delegate(string resp) {
            var response = JSON.Parse(resp);

            // Update exp
            var exp = response["exp"].AsInt;
            UpdateUserLevel(exp);

            // Update trophies
            var trophies = response["trophies"].AsInt;
            userTrophies.text = trophies.ToString("N0");
            trophiesLoading.SetActive(false);
            PlayerPrefs.SetInt("PLAYER_TROPHIES", trophies);

            // Update currency 0
            currencyLoading.SetActive(false);
            // The animation receives the old static value before the next line overwrites it, so
            // the text counts from the previous balance to the new one.
            StartCoroutine(currencyAnimation(tvCurrency0, currency0,
                response["currency_0"].AsInt));
            currency0 = response["currency_0"].AsInt;

            // Update currency 1
            StartCoroutine(currencyAnimation(tvCurrency1, currency1,
                response["currency_1"].AsInt));
            currency1 = response["currency_1"].AsInt;
        }).Start(this);
    }

    /// <summary>
    /// Both searches run at once and report to separate callbacks. The first has no mode filter and
    /// counts all players; the second counts Team Strike players only.
    /// </summary>
    public void UpdateServerCount() {
        // Requests servers with servers flagged as offline are listed
        // with one player
        Api.Find(
            this,
            string.Empty,
            null,
            null,
            PlayerCount
        );

        // Search for team strike server
        Api.Find(
            this,
            string.Empty,
            null,
            GameMode.Mode.TEAM_STRIKE,
            PlayerTeamStrikeCount
        );
    }

    /// <summary>
    /// Sums players over all returned servers and writes the total into the third child's Text. The
    /// indicator is turned on when someone is playing but is not turned off here. On an error
    /// nothing changes.
    /// </summary>
    void PlayerCount(List<Api.GameServer> servers, Api.ServerError error) {
        if (error == Api.ServerError.NONE) {
            var totalPlayers = 0;

            foreach (var s in servers) {
                totalPlayers += s.players;
            }

            if (totalPlayers > 0) {
                openServers.SetActive(true);
            }

            openServers.transform.GetChild(2).GetComponent<Text>().text = totalPlayers.ToString();
        }
    }

    /// <summary>
    /// Same as PlayerCount, but for the Team Strike indicator.
    /// </summary>
    void PlayerTeamStrikeCount(List<Api.GameServer> servers, Api.ServerError error) {
        if (error == Api.ServerError.NONE) {
            var totalPlayers = 0;

            foreach (var s in servers) {
                totalPlayers += s.players;
            }

            if (totalPlayers > 0) {
                openTeamStrikeServer.SetActive(true);
            }

            openTeamStrikeServer.transform.GetChild(2).GetComponent<Text>().text = totalPlayers.ToString();
        }
    }

    /// <summary>
    /// The chest opens only after the server accepts the collection. Missions are then reloaded so
    /// the bar and countdown refresh, and a reminder push is scheduled at most once per day.
    /// </summary>
    public void CollectDailyMission() {
        loading.SetActive(true);
        ServerRequest.CollectDailyMission().Success(delegate() {
            // Close loadout and character preview
            foreach (Transform child in contentParent.transform) {
                child.gameObject.SetActive(false);
            }

            loadoutObject.SetActive(false);

            // Open Chest
            chestOpening.OpenChest("c0", false);
            loading.SetActive(false);
            UpdateMissions();

            MenuUtil.SendPushNotification();
        }).Start(this);
    }

    /// <summary>
    /// The mission target is fixed at 25. Below it the open panel shows; at or above it the collect
    /// button shows. A server timestamp in the future overrides both and shows the closed panel
    /// with a countdown.
    /// </summary>
    public void UpdateMissions() {
        ServerRequest.GetUserMissions().Success(delegate(string resp) {
            var response = JSON.Parse(resp);

            // daily Mission
            response = response["daily_mission"];
            // Update daily mission progress
            dailyMission.value = response["value"].AsInt;
            dailyMissionLabel.text = response["value"].AsInt + "/25";
            dailyMissionOpen.SetActive(response["value"].AsInt < 25);
            bCollectDailyMission.SetActive(response["value"].AsInt >= 25);

            // The current Unix time in seconds. The server timestamp is when the next mission
            // opens, so while now is earlier the mission shows as closed and a countdown starts.
            var now = (int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            if (now < response["timestamp"].AsInt) {
                dailyMissionOpen.SetActive(false);
                dailyMissionClose.SetActive(true);
                bCollectDailyMission.SetActive(false);

                // Reduce timer
                StartCoroutine(ReduceTime(response["timestamp"].AsInt - now));
            }
            else {
                dailyMissionClose.SetActive(false);
            }


            missionLoading.SetActive(false);
            loading.SetActive(false);
        }).Start(this);
    }


    /// <summary>
    /// Counts down once per second by starting a new coroutine with time - 1, showing hours,
    /// minutes and seconds; 3725 seconds reads 01:02:05. At zero it reloads missions, which reopens
    /// the mission once the server timestamp has passed.
    /// </summary>
    private IEnumerator ReduceTime(int time) {
        if (time > 0) {
            var t = TimeSpan.FromSeconds(time);
            // Update timer text
            dailyMissionClose.transform.GetChild(0).GetChild(0).GetComponent<Text>().text =
                I18n.Get("menu.header.mission.completed.sub_header", $@"{t.Hours:00}:{t.Minutes:00}:{t.Seconds:00}")
                    .ToUpper();

            yield return new WaitForSeconds(1);

            StartCoroutine(ReduceTime(time - 1));
        }
        else {
            UpdateMissions();
        }
    }

    /// <summary>
    /// change is subtracted, so a spend passes the positive cost. For example, currency 0 at 500
    /// with change 120 animates to 380. Only the local value changes, and any index other than 0 or
    /// 1 is ignored.
    /// </summary>
    public void UpdateLocalCurrencies(int currency, int change) {
        switch (currency) {
            case 0:
                StartCoroutine(currencyAnimation(tvCurrency0, currency0, currency0 - change));
                currency0 -= change;
                break;
            case 1:
                StartCoroutine(currencyAnimation(tvCurrency1, currency1, currency1 - change));
                currency1 -= change;
                break;
        }
    }

    /// <summary>
    /// Runs 21 steps, i from 0 to 20, each after a 0.02-second wait, about 0.4 seconds in all. The
    /// last step writes the exact new value, so integer division can't leave it short.
    /// </summary>
    private IEnumerator currencyAnimation(Text text, int oldValue, int newValue, int i = 0) {
        // Each frame moves a twentieth more of the way: going from 0 to 30 shows 1, 3, 4, 6 and so on.
        var diff = (newValue - oldValue) * i / 20;
        text.text = (oldValue + diff).ToString();

        yield return new WaitForSeconds(.02f);
        if (i < 20) {
            StartCoroutine(currencyAnimation(text, oldValue, newValue, i + 1));
        }
        else {
            text.text = newValue.ToString();
        }
    }

    /// <summary>
    /// Opens an info popup and refills its text each time, so the number follows the current exp
    /// bar. At 70 of 75 the argument is 5.
    /// </summary>
    public void ShowInfo(GameObject obj) {
        obj.SetActive(true);
        var text = obj.GetComponentInChildren<Text>();
        // The Text's first content is the localization key, with the exp still needed as its argument.
        if (!infoKeys.ContainsKey(text))
            infoKeys[text] = text.text;
        text.text = I18n.Get(infoKeys[text], userEXP.maxValue - userEXP.value);
    }

    /// <summary>
    /// Shows the loading overlay, which only the error paths in UpdateMatches hide again.
    /// </summary>
    public void QuickJoin() {
        loading.SetActive(true);

        AnalyticsManager.Track("Join Match", new Dictionary<string, object>() {
            {"type", "Competitive Match"}
        });

        Api.Find(
            this,
            null,
            null,
            GameMode.Mode.TEAM_STRIKE,
            UpdateMatches
        );
    }

    /// <summary>
    /// Picks the server with the most players that is neither ending nor full. On a tie the first
    /// in the list wins, because only a strictly larger count replaces it. Without one, a new Team
    /// Strike match is created with fixed settings: 6 players, score 7, time 90, no kill cam and no
    /// health regeneration.
    /// </summary>
    private void UpdateMatches(List<Api.GameServer> servers, Api.ServerError error) {
        if (error != Api.ServerError.NONE) {
            Debug.LogWarning(error);
            errorHandler.Show((byte) error, error.ToString());
            loading.SetActive(false);
            return;
        }

        Api.GameServer bestServer = null;

        if (servers.Count > 0) {
            // pick the server with the most players
            foreach (var server in servers) {
                // skip servers that are ending or full
                if (server.isEnding || server.players == server.maxPlayers) {
                    continue;
                }

                if (bestServer == null || server.players > bestServer.players) {
                    bestServer = server;
                }
            }
        }

        // join the best server or create a new one
        if (bestServer != null) {
            loadingManager.Show(bestServer.mode, MapManager.GetName(bestServer.map));
            Api.Join(
                this,
                bestServer,
                e => {
                    Debug.LogWarning("join error: " + e);
                    errorHandler.Show((byte) e, e.ToString());
                    loadingManager.Hide();
                    loading.SetActive(false);
                }
            );
        }
        else {
            var gameSettings = new GameSettings();

            gameSettings.killCam = false;
            gameSettings.maxPlayers = 6;
            gameSettings.maxScore = 7;
            gameSettings.maxTime = 90;
            gameSettings.onlyHeadshots = false;
            gameSettings.regenerateHealth = false;

            // Random.Range with integer bounds excludes the upper one, so this yields 0 or 1 and
            // picks each map about half the time.
            var mapName = Random.Range(0, 2) == 0
                ? "Factory"
                : "Apartment";

            loadingManager.Show(GameMode.Mode.TEAM_STRIKE, mapName);
            Api.Create(
                this,
                "Team Strike",
                MapManager.GetId(mapName),
                GameMode.Mode.TEAM_STRIKE,
                gameSettings,
                e => {
                    Debug.LogWarning("create error: " + e);
                    errorHandler.Show((byte) e, e.ToString());
                    loadingManager.Hide();
                    loading.SetActive(false);
                }
            );
        }
    }

    /// <summary>
    /// Flips the stored setting between 1 and 0, then reads it back to set the icon and the
    /// listener volume.
    /// </summary>
    public void ChangeVolume() {
        PlayerPrefs.SetInt("SETTINGS_VOLUME",
            PlayerPrefs.GetInt("SETTINGS_VOLUME", 1) == 1 ? 0 : 1);

        var currentVolume = PlayerPrefs.GetInt("SETTINGS_VOLUME", 1);
        volumeIcon.sprite = volumeIcons[currentVolume];
        AudioListener.volume = currentVolume;
    }

    /// <summary>
    /// Copying the SOCIAL_MEDIA_ value into the local key marks the link as seen, so the mismatch
    /// check in Start won't show its badge again. The Twitter, Instagram and survey methods below
    /// do the same with indexes 1, 2 and 3.
    /// </summary>
    public void OpenFacebook() {
        PlayerPrefs.SetInt("LOCAL_SOCIAL_MEDIA_FACEBOOK",
            PlayerPrefs.GetInt("SOCIAL_MEDIA_FACEBOOK"));
        // The community badge goes with the link's own badge.
        if (newSocialMedia[0].activeSelf) {
            newCommunity.SetActive(false);
        }
        newSocialMedia[0].SetActive(false);

        Application.OpenURL("https://facebook.com/ExampleGameApp/");
    }

    public void OpenTwitter() {
        PlayerPrefs.SetInt("LOCAL_SOCIAL_MEDIA_TWITTER",
            PlayerPrefs.GetInt("SOCIAL_MEDIA_TWITTER"));
        if (newSocialMedia[1].activeSelf) {
            newCommunity.SetActive(false);
        }
        newSocialMedia[1].SetActive(false);

        Application.OpenURL("https://twitter.com/ExampleGameApp/");
    }

    public void OpenInstagram() {
        PlayerPrefs.SetInt("LOCAL_SOCIAL_MEDIA_INSTAGRAM",
            PlayerPrefs.GetInt("SOCIAL_MEDIA_INSTAGRAM"));
        if (newSocialMedia[2].activeSelf) {
            newCommunity.SetActive(false);
        }
        newSocialMedia[2].SetActive(false);

        Application.OpenURL("https://instagram.com/examplegame_app/");
    }

    public void OpenSurvey() {
        PlayerPrefs.SetInt("LOCAL_SOCIAL_MEDIA_SURVEY",
            PlayerPrefs.GetInt("SOCIAL_MEDIA_SURVEY"));
        if (newSocialMedia[3].activeSelf) {
            newCommunity.SetActive(false);
        }
        newSocialMedia[3].SetActive(false);

        // The survey address comes from the SURVEY_LINK pref rather than a fixed string.
        Application.OpenURL(PlayerPrefs.GetString("SURVEY_LINK"));
    }

    public void OpenTermsOfUse() {
        Application.OpenURL("http://www.game.example/termsofuse");
    }

    public void OpenPrivacyPolicy() {
        Application.OpenURL("http://www.game.example/privacypolicy");
    }

    public void TrackShopOpen(string type) {
        AnalyticsManager.Track("Open In-App Store", new Dictionary<string, object>() {
            {"type", type}
        });
    }

    /* Branch Referral */
    void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject,
        BranchLinkProperties linkProperties,
        string error) {
        // Errors are only logged, and referral setup is skipped.
        if (error != null) {
            Debug.Log("Oh no, something went wrong: " + error);
            return;
        }

        // Check data
        if (linkProperties.controlParams.Count > 0) {
            Debug.Log(
                $"Branch initialization completed with the following params: {universalObject.ToJsonString()}{linkProperties.ToJsonString()}");
            // set referral of user to who invited him
            ServerRequest.SetReferrer(universalObject.metadata["userId"]).Success(delegate(string resp) {
                UpdateMenuHeader();
            }).Start(this);
        }
    }

    /* Tapjoy */
    public void HandleTapjoyConnected() {
        // Runs on the Tapjoy connect event registered in Start, so the user id and stored level
        // are set before any placement request.
        Tapjoy.SetUserID(MenuUtil.UID());
        Tapjoy.SetUserLevel(PlayerPrefs.GetInt("PLAYER_LEVEL", 1));
        UpdateTapjoyPlacement();
    }

    public void UpdateTapjoyPlacement() {
        // ROUND_END 0 means nothing is pending, 1 requests the lose-round placement, and anything
        // higher requests the win-round one. It is reset to 0 so each round end is handled once.
        if (PlayerPrefs.GetInt("ROUND_END") >= 1) {
            TJPlacement.OnContentReady += HandleContentReady;
            TJPlacement.CreatePlacement(PlayerPrefs.GetInt("ROUND_END") > 1
                    ? "After Win-Round"
                    : "After Lose-Round").RequestContent();
            PlayerPrefs.SetInt("ROUND_END", 0);
        }
    }

    public void HandleContentReady(TJPlacement placement) {
        // Shows content as soon as a placement reports ready.
        placement.ShowContent();
    }

    /// <summary>
    /// Created on a level-up in UpdateUserLevel and null until then, which ShowLevelUpPlacement
    /// checks.
    /// </summary>
    TJPlacement levelUpPlacement;

    public void ShowLevelUpPlacement() {
        if (levelUpPlacement != null) {
            levelUpPlacement.ShowContent();
        }
    }
}
