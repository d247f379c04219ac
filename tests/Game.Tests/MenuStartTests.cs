/*
 * Drives the game from the splash screen to the main menu and checks what the menu start does. It
 * covers sign-in, loading translations, settings and content, replacing another account's saved
 * data, version and maintenance gates, bans, the header and level-up dialog, translated text
 * parameters, open-server counts and the daily mission chest. Each test sets state on the shared
 * `Account` and `Backend` first, then calls `StartToMenu` or `StartGame` and steps frames until a
 * condition holds. Tests that change shared backend data put it back in a `finally` block so later
 * tests start from the same state.
 */
using System.Linq;
using SimpleLocalization;
using TheNextFlow.UnityPlugins;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuStartTests : GameTest
{
    [Fact]
    public void SplashSignsInLoadsSettingsContentAndInventoryThenTheMenu()
    {
        // Another account signed in last on this device: its data goes, the settings are loaded for this one.
        PlayerPrefs.SetString("LAST_USER", "another-user");
        // This item belongs to the earlier account, so it must be gone after the start (checked
        // further down).
        PlayerPrefs.SetInt("ACCOUNT_w5", 1);
        StartToMenu();

        Assert.Equal(userName, Account.Name);
        Assert.Equal(userName, Text("Canvas/Header/userName"));
        // If the key came back unchanged, no translation would have been loaded.
        Assert.NotEqual("button.ok", I18n.Get("button.ok"));
        // Each check compares a backend value with where the start copied it: controlling values
        // into prefs, content into the stats lookup, and account items, grenades and main weapon
        // into prefs.
        Assert.Equal((int)Backend.Controlling["exp_ratio"], PlayerPrefs.GetInt("EXP_RATIO"));
        Assert.Equal((int)Backend.Content["weapons"]["w0"]["price"], "w0".GetStats<WeaponStats>().price);
        Assert.Equal(Account.Items["w16"], PlayerPrefs.GetInt("ACCOUNT_w16"));
        Assert.Equal(Account.Grenades, PlayerPrefs.GetInt("GRENADE_COUNT"));
        Assert.Equal("w16", PlayerPrefs.GetString("MAIN_WEAPON"));
        Assert.False(PlayerPrefs.HasKey("ACCOUNT_w5"));
        // The last user now holds this account, so the next start keeps its data.
        Assert.Equal(user, PlayerPrefs.GetString("LAST_USER"));
    }

    [Fact]
    public void RequestsWithoutFactoryCallbacksSendEachParameterAsOnePathSegment()
    {
        Account.Currencies[0] = 5000;
        StartToMenu();
        bool refused = false;
        // The parameter contains a '#'. Because it is sent as one path segment, the backend must
        // refuse the request, even though 5000 of currency 0 is enough to pay.
        WebRequest.RequestFactory.Create(Backend.ApiUrl).Version(3).New("buy/unlock/{0}", "w0#1").Header("X-User-Id", user)
            .Error(() => refused = true).Start(Host.Commands.Find("Canvas").GetComponent<MainMenu>());
        Frames.RunUntil(() => refused);
        // The refusal must leave w0 unowned.
        Assert.Equal(0, Account.Count("w0"));
    }

    [Fact]
    public void AnOutdatedClientMustUpdateWhileANewerReleaseMayBeSkipped()
    {
        // `versions` is live backend data shared with other tests; the `finally` block restores
        // both values to 19.
        var versions = Backend.Controlling["versions"];
        try
        {
            versions["min_version"] = 20;
            StartGame();
            Frames.RunUntil(() => MobileNativePopups.Pending.Count == 1);
            Assert.Equal(I18n.Get("dialog.update.header"), MobileNativePopups.Pending[0].title);
            // A single button leaves no way to skip the update. Twenty more frames must still
            // leave the game on the Login scene.
            Assert.Single(MobileNativePopups.Pending[0].buttons);
            Engine.RunFrames(20);
            Assert.Equal("Login", ActiveScene);

            // Between the two starts, the engine, the popup queue and the scene registry are reset
            // so the second start begins fresh.
            Engine.Reset();
            MobileNativePopups.Pending.Clear();
            Host.Scenes.Register();
            // The client now meets the minimum but is behind the latest release, so the popup
            // should offer a way to continue.
            versions["min_version"] = 19;
            versions["latest_version"] = 20;
            StartGame();
            Frames.RunUntil(() => MobileNativePopups.Pending.Count == 1);
            // Button 1 skips the newer release and lets the start go on to the menu.
            MobileNativePopups.Press(1);
            Frames.RunUntil(() => ActiveScene == "Menu");
        }
        finally
        {
            versions["min_version"] = 19;
            versions["latest_version"] = 19;
        }
    }

    [Fact]
    public void MaintenanceHoldsTheSplashUntilAuthSucceedsOnRetry()
    {
        try
        {
            // Maintenance stops authentication, so the splash shows the maintenance popup instead
            // of moving on.
            Backend.Maintenance = true;
            StartGame();
            Frames.RunUntil(() => MobileNativePopups.Pending.Count == 1);
            Assert.Equal(I18n.Get("dialog.maintenance.header"), MobileNativePopups.Pending[0].title);

            // Maintenance is cleared before retry is pressed, so the retried authentication
            // succeeds.
            Backend.Maintenance = false;
            MobileNativePopups.Press(0);

            Frames.RunUntil(() => ActiveScene == "Menu");
        }
        finally
        {
            Backend.Maintenance = false;
        }
    }

    [Fact]
    public void ABannedAccountNeverReachesTheMenu()
    {
        Account.Banned = true;
        StartGame();
        // The app comes back to the front while the splash loads: the login starts over, once.
        Engine.Step(1f / 30f);
        // Simulates resuming from pause one frame into the splash, which restarts the login.
        Host.Commands.Call("Canvas", "OnApplicationPause", "false");

        Frames.RunUntil(() => MobileNativePopups.Pending.Count == 1);
        // The half-second wait gives a second, duplicate login time to show another popup; there
        // must still be only one.
        Host.Commands.Wait(0.5f);
        Assert.Single(MobileNativePopups.Pending);
        Assert.Equal("Login", ActiveScene);
        Assert.Equal(I18n.Get("dialog.banned.header"), MobileNativePopups.Pending[0].title);
        // Dismissing the ban popup starts the login again, which hits the ban again: a new popup
        // appears and the scene stays Login.
        MobileNativePopups.Press(0);
        Frames.RunUntil(() => MobileNativePopups.Pending.Count == 1);
        Assert.Equal("Login", ActiveScene);
    }

    [Fact]
    public void HeaderShowsTheAccountAndALevelUpIsCollectedOnce()
    {
        // With 130 exp the header should show level 3 and a bar of 5 out of 100, leaving 95 to go.
        Account.Exp = 130;
        Account.Trophies = 1234;
        Account.Currencies[0] = 4321;
        Account.Currencies[1] = 77;
        StartToMenu();

        Frames.RunUntil(() => Text("Canvas/Header/Currency1/tvCurrency1") == "77");
        Assert.Equal("3", Text("Canvas/Header/Level/userLevel"));
        UnityEngine.UI.Slider bar = Host.Commands.Find("Canvas/Header/Level/userEXP").GetComponent<UnityEngine.UI.Slider>();
        Assert.Equal(100f, bar.maxValue);
        Assert.Equal(5f, bar.value);
        // The trophy count is formatted with `N0`, so the expected text follows the current
        // culture's group separator.
        Assert.Equal(1234.ToString("N0"), Text("Canvas/Header/Trophies/userTrophies"));
        Assert.Equal("4321", Text("Canvas/Header/Currency0/tvCurrency0"));
        Assert.True(Host.Commands.Find("Canvas/Dialogs/LevelUp").activeSelf);

        // Closing the dialog collects the reward. The collected level 3 is then saved both in
        // prefs and as `Account.RewardedLevel`.
        Host.Commands.Press("Canvas/Dialogs/LevelUp/Close");

        Frames.RunUntil(() => PlayerPrefs.GetInt("PLAYER_LEVEL") == 3);
        Assert.Equal(3, Account.RewardedLevel);
        Frames.RunUntil(() => !Host.Commands.Find("Canvas/Dialogs/LevelUp").activeSelf);
        // Refreshing the header and running 30 frames must not reopen the dialog for a level
        // already rewarded.
        Host.Commands.Call("Canvas", "UpdateMenuHeader");
        Engine.RunFrames(30);
        Assert.False(Host.Commands.Find("Canvas/Dialogs/LevelUp").activeSelf);

        // The info on the exp still needed, shown again after more exp.
        Host.Commands.Press("Canvas/Header/Level/ShowInfo");
        Assert.Equal(I18n.Get("menu.header.level.info", 95), Text("Canvas/Header/Level/Info/Text"));
        Host.Commands.Press("Canvas/Header/Level/Info/HideInfo");
        // Ten more exp raises the bar from 5 to 15, so the info text's remaining exp drops from 95
        // to 85.
        Account.Exp += 10;
        Host.Commands.Call("Canvas", "UpdateMenuHeader");
        Frames.RunUntil(() => bar.value == 15f);
        Host.Commands.Press("Canvas/Header/Level/ShowInfo");
        Assert.Equal(I18n.Get("menu.header.level.info", 85), Text("Canvas/Header/Level/Info/Text"));
    }

    [Fact]
    public void TranslatedTextsTakeNumberAndTrueOrFalseParameters()
    {
        StartToMenu();
        Text text = Host.Commands.Find("Canvas/Main/Play/teamstrikeLock/Text").GetComponent<Text>();
        // The `@key(arg)` form carries the parameter: first a number, then `true`.
        text.text = "@menu.loadout.needed_level(3) @menu.loadout.needed_level(true)";
        Host.Commands.Find("Canvas").GetComponent<Localizer>().AddText(new Localizer.TextReference { text = text });

        // Loading the translation reapplies every text registered with the `Localizer`, including
        // the one just added.
        I18n.LoadTranslation("Locale/en_US");
        Assert.Equal(I18n.Get("menu.loadout.needed_level", 3) + " " + I18n.Get("menu.loadout.needed_level", true), text.text);
    }

    [Fact]
    public void OpenServerIndicatorsCountPlayersAndTeamStrikeOnlyInItsOwn()
    {
        // The lobbies are created on the shared backend and removed in `finally`, so other tests
        // never see them.
        var open = Backend.Lobbies.Create("open", "127.0.0.1:1", 0, (byte)GameMode.Mode.FREE_FOR_ALL, 8, 300, -1, true);
        var strike = Backend.Lobbies.Create("strike", "127.0.0.1:1", 0, (byte)GameMode.Mode.TEAM_STRIKE, 8, 300, -1, true);
        try
        {
            open.Players = 2;
            strike.Players = 3;
            StartToMenu();

            // The team-strike indicator counts only the strike lobby's 3 players. The general
            // indicator shows 2, so the strike lobby is left out of it.
            Frames.RunUntil(() => Text("Canvas/Main/Play/openTeamStrikeServer/Count") == "3");
            Frames.RunUntil(() => Text("Canvas/Main/Play/openServers/Count") == "2");
            Assert.True(Host.Commands.Find("Canvas/Main/Play/openServers").activeSelf);
            Assert.True(Host.Commands.Find("Canvas/Main/Play/openTeamStrikeServer").activeSelf);
        }
        finally
        {
            Backend.Lobbies.Remove(open.Id);
            Backend.Lobbies.Remove(strike.Id);
        }
    }

    [Fact]
    public void ACompletedDailyMissionOpensChestC0ThenCountsDown()
    {
        // 25 completes the daily mission, so the label reads 25/25 and the collect button shows.
        Account.MissionValue = 25;
        StartToMenu();
        Frames.RunUntil(() => Text("Canvas/Main/DailyMission/dailyMissionLabel") == "25/25");
        Assert.True(Host.Commands.Find("Canvas/Main/DailyMission/CollectDailyMission").activeSelf);
        // A snapshot of silver, gold and the total item count, to detect whatever reward the chest
        // grants.
        int silver = Account.Currencies[0], gold = Account.Currencies[1], items = Account.Items.Values.Sum();

        Host.Commands.Press("Canvas/Main/DailyMission/CollectDailyMission");

        Frames.RunUntil(() => Host.Commands.Find("Canvas/Main/DailyMission/dailyMissionClose").activeSelf);
        // Collecting uses up chest c0 and must change at least one reward: a currency, the item
        // total, or grenades moving away from 2.
        Frames.RunUntil(() => Account.Count("c0") == 0 && (Account.Currencies[0] != silver || Account.Currencies[1] != gold || Account.Items.Values.Sum() != items || Account.Grenades != 2));
        string countdown = Text("Canvas/Main/DailyMission/dailyMissionClose/Timer/Text");
        // After 1.5 seconds the countdown text must have ticked to a new value.
        Engine.RunSeconds(1.5f);
        Assert.NotEqual(countdown, Text("Canvas/Main/DailyMission/dailyMissionClose/Timer/Text"));
        Assert.False(Host.Commands.Find("Canvas/Main/DailyMission/CollectDailyMission").activeSelf);
        // The chest reward screen is given up to 10 seconds to appear.
        Frames.RunUntil(() => Host.Commands.Find("Canvas/Chest Opening/Chest Reward").activeInHierarchy, 10f);
    }
}
