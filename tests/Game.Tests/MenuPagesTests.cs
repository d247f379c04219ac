/*
 * Walks the menu's side pages end to end: buying and opening chests, the gold store and its
 * purchase check, friend invites, the video page, the trophy leaderboard, settings and community
 * links, the tutorial and screen recording. A log listener collects every Unity log line, so tests
 * can count API requests by route and read back the addresses the game opened. Helpers map reward
 * paths to what the backend account holds and to what the client has stored. With them a test can
 * tell which chest reward was granted and wait until the client has caught up. Each press steps
 * one frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleLocalization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu's pages beside the shops: chests, gold store, friends, videos, trophies, settings, tutorial, recording.</summary>
public class MenuPagesTests : GameTest
{
    private readonly List<string> logs = new List<string>();
    private readonly Application.LogCallback onLog;

    public MenuPagesTests()
    {
        // The handler is kept in a field so Dispose can remove the same delegate. Every write and
        // read of the list locks it.
        onLog = (message, stack, type) =>
        {
            lock (logs)
            {
                logs.Add(message);
            }
        };
        Application.logMessageReceived += onLog;
    }

    /// <summary>The addresses opened so far.</summary>
    private List<string> Urls
    {
        get
        {
            lock (logs)
            {
                // Keeps only lines that start with "OpenURL: " and strips that prefix, so
                // "OpenURL: x" gives "x".
                return logs.Where(m => m.StartsWith("OpenURL: ")).Select(m => m.Substring("OpenURL: ".Length)).ToList();
            }
        }
    }

    /// <summary>How many requests of the API route the game has sent.</summary>
    private int Requests(string route)
    {
        lock (logs)
        {
            // A request counts when its log line starts with "Server Request: " and ends with the
            // route under /v3/. For example, get/user/inventory matches a line ending in
            // /v3/get/user/inventory.
            return logs.Count(m => m.StartsWith("Server Request: ") && m.EndsWith("/v3/" + route));
        }
    }

    public override void Dispose()
    {
        // Without this, the handler would go on adding to this test's list after the test ends.
        Application.logMessageReceived -= onLog;
        base.Dispose();
    }

    private static GameObject Find(string path)
    {
        return Host.Commands.Find(path);
    }

    private static void Press(string path)
    {
        Host.Commands.Press(path);
        // Each press is followed by one 1/30 s frame so the UI reacts before the next assertion.
        Engine.Step(1f / 30f);
    }

    /// <summary>The chest's rewards from the backend's content: (path, value).</summary>
    private List<(string path, int value)> Rewards(string chest)
    {
        // Reads the chest's rewards object from the backend content and turns each entry into its
        // path and value.
        return Backend.Content["chests"][chest]["rewards"].AsObject()
            .Select(r => ((string)r.Value["path"], (int)r.Value["value"])).ToList();
    }

    /// <summary>What the account holds of a reward path.</summary>
    private int Held(string path)
    {
        // The id is the last path segment. "inventory/currency/1" reads currency 1,
        // "inventory/grenades" reads the grenade count, and any other path reads the item count of
        // its last segment, e.g. w3 for "inventory/weapons/w3".
        string id = path.Substring(path.LastIndexOf('/') + 1);
        return path.StartsWith("inventory/currency/") ? Account.Currencies[int.Parse(id)]
            : path == "inventory/grenades" ? Account.Grenades : Account.Count(id);
    }

    /// <summary>What the client believes it holds of a reward path.</summary>
    private static int ClientHeld(string path)
    {
        string id = path.Substring(path.LastIndexOf('/') + 1);
        // Uses the same mapping as Held, but reads the client's side: its currency getter, the
        // GRENADE_COUNT pref or its stored object count.
        return path.StartsWith("inventory/currency/") ? MainMenu.GetCurrency(int.Parse(id))
            : path == "inventory/grenades" ? PlayerPrefs.GetInt("GRENADE_COUNT") : MenuUtil.GetObjectCount(id);
    }

    private static void RefreshHeader(Backend.Account account)
    {
        // Bumping the trophies gives the header a change to wait for. Once the header shows the
        // new number, the update requested here has come back.
        account.Trophies++;
        Host.Commands.Call("Canvas", "UpdateMenuHeader");
        Frames.RunUntil(() => Text("Canvas/Header/Trophies/userTrophies") == account.Trophies.ToString("N0"));
    }

    [Fact]
    public void ChestsAreSteppedThroughBoughtAndOpenedWithTheRewardTheBackendPicked()
    {
        Account.Currencies[0] = 5000;
        StartToMenu();
        Press("Canvas/Main/Shops/chestMenu");
        Assert.Equal(ObjectNames.Get("c0"), Text("Chest Shop/tvName"));
        // ChangeObject with "1" steps the chest shop from c0 to c1.
        Host.Commands.Call("Chest Shop", "ChangeObject", "1");
        Assert.Equal(ObjectNames.Get("c1"), Text("Chest Shop/tvName"));

        Press("Chest Shop/bDetails");
        IEnumerable<string> previews = Find("ChestDetails/Rewards").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name);
        // Each active preview is named after a reward path with its slashes removed, e.g.
        // "inventory/weapons/w3" becomes "inventoryweaponsw3".
        Assert.Equal(Rewards("c1").Select(r => r.path.Replace("/", "")).OrderBy(p => p), previews.OrderBy(p => p));
        Assert.Equal("1500", Text("ChestDetails/bBuy/Price/Value"));
        // Two purchases at 1500 each take 5000 down to 2000 and leave two c1 chests.
        for (int count = 1; count <= 2; count++)
        {
            int refreshed = Requests("get/user/inventory");
            Press("ChestDetails/bBuy");
            Press("BuymentRequest/Buy");
            // A purchase ends with an inventory refresh, once its local count was taken back.
            Frames.RunUntil(() => Requests("get/user/inventory") > refreshed && PlayerPrefs.GetInt("ACCOUNT_c1") == count);
        }
        Assert.Equal(2, Account.Count("c1"));
        Assert.Equal(2000, Account.Currencies[0]);

        // Holdings taken before opening let the test find the reward the backend picked: it is the
        // single entry that grew by exactly its value.
        Dictionary<string, int> before = Rewards("c1").ToDictionary(r => r.path, r => Held(r.path));
        Press("ChestDetails/bUse");
        Frames.RunUntil(() => Find("Chest Reward").activeInHierarchy && Find("Chest Reward/bOpenAnother").activeSelf, 10f);
        (string path, int value) picked = Rewards("c1").Single(r => Held(r.path) - before[r.path] == r.value);
        Frames.RunUntil(() => Text("Chest Reward/value") == "x" + picked.value);

        Press("Chest Reward/bOpenAnother");
        // Opening another chest uses up the last c1. With none left, only bGreat is offered.
        Frames.RunUntil(() => Account.Count("c1") == 0 && Find("Chest Reward").activeInHierarchy && Find("Chest Reward/bGreat").activeSelf, 10f);
        Assert.False(Find("Chest Reward/bOpenAnother").activeSelf);
        Press("Chest Reward/bGreat");
        // Leaving waits until the client's own count of the picked reward matches the backend's.
        Frames.RunUntil(() => Find("Canvas/Main").activeSelf && ClientHeld(picked.path) == Held(picked.path));
        // The open button then shows a count of 0.
        Assert.Equal(I18n.Get("button.open", 0), Text("Chest Shop/bOpen/Text"));
    }

    [Fact]
    public void TooLittleCurrencyForAChestOpensTheShopAdviceAndNoChestOpensWithoutOne()
    {
        Account.Currencies[0] = 100;
        StartToMenu();
        Press("Canvas/Main/Shops/chestMenu");
        Press("Chest Shop/bOpen");
        // Without an owned chest, the open button starts no opening.
        Assert.False(Find("Chest Opening").activeSelf);

        Press("Chest Shop/bDetails");
        Press("ChestDetails/bBuy");
        Assert.True(Find("ShopAdvise").activeSelf);
        Assert.False(Find("BuymentRequest").activeSelf);
        // With 100 against the price of c0, the buy shows the advice and no buy request for c0 is
        // sent.
        Assert.Equal(0, Requests("buy/chest/c0"));
    }

    [Fact]
    public void TheSeasonRewardOpensItsC4Chest()
    {
        Account.Items["c4"] = 1;
        StartToMenu();
        // An owned c4 makes the season reward dialog appear at start, and its button opens that
        // chest directly.
        Frames.RunUntil(() => Find("SeasonReward").activeSelf);
        Assert.Equal("x1", Text("SeasonReward/count"));

        Press("SeasonReward/OpenChests");

        Frames.RunUntil(() => Find("Chest Reward").activeInHierarchy && Find("Chest Reward/bGreat").activeSelf, 10f);
        Assert.Equal(0, Account.Count("c4"));
        // With the only chest used up, no further opening is offered.
        Assert.False(Find("Chest Reward/bOpenAnother").activeSelf);
    }

    private static void OpenStore()
    {
        Press("Canvas/Main/Shops/iap");
    }

    [Fact]
    public void TheGoldStoreListsStorePricesAndAnUnpaidPurchaseOrRestoreGrantsNothing()
    {
        StartToMenu();
        OpenStore();
        // These labels show prices taken from the store's product data.
        Assert.Equal("$1.99", Text("IAP/bStarterPackage/Price"));
        Assert.Equal("$0.99", Text("IAP/bSmallGold/Price"));
        Assert.Equal("$99.99", Text("IAP/bEpicGold/Price"));

        Press("IAP/bSmallGold");
        Press("IAP/bStarterPackage");
        Press("IAP/RestorePurchases");
        RefreshHeader(Account);

        // Presses that the store never completes, together with a restore, send no purchase check
        // and grant nothing: currency 1 stays 25 and no a4 is owned.
        Assert.Equal(0, Requests("account/iap"));
        Assert.Equal(25, Account.Currencies[1]);
        Assert.Equal(0, Account.Count("a4"));
        Assert.False(Find("IapConfirmation").activeSelf);
    }

    [Fact]
    public void APurchaseLetThroughGrantsGoldOnlyOnceTheBackendVerifiesIt()
    {
        StartToMenu();
        OpenStore();
        // A purchase completed by the store sends one receipt check, but the backend refuses it
        // here, so nothing is granted.
        UnityPurchasing.CompletePurchaseForTest("starter_package");
        RefreshHeader(Account); // answered after the receipt, which the backend refuses
        Assert.Equal(1, Requests("account/iap"));
        Assert.Equal(25, Account.Currencies[1]);
        Assert.False(Find("IapConfirmation").activeSelf);
        try
        {
            // The backend accepts receipts only inside this block, and finally brings the refusal
            // back even if the wait fails.
            Backend.AllowIapForTest(true);
            UnityPurchasing.CompletePurchaseForTest("starter_package");
            Frames.RunUntil(() => Find("IapConfirmation").activeSelf);
        }
        finally
        {
            Backend.AllowIapForTest(false);
        }
        Assert.Equal("+ " + 100.ToString("N0"), Text("IapConfirmation/Text"));
        // The starter package grants 100 of currency 1, turning 25 into 125. The starter button is
        // then marked as bought and disabled.
        Assert.Equal(125, Account.Currencies[1]);
        Frames.RunUntil(() => Text("Canvas/Header/Currency1/tvCurrency1") == "125" && Find("IAP/bStarterPackage/broughtStarter").activeSelf);
        Assert.False(Find("IAP/bStarterPackage").GetComponent<Button>().enabled);
    }

    [Fact]
    public void FriendInviteShowsRewardsAndFriendsCollectsARewardAndSharesALink()
    {
        // A random id keeps this friend's account apart from the accounts of other tests.
        Backend.Account friend = Backend.GetAccount("friend-" + Guid.NewGuid().ToString("N"));
        friend.Name = "Buddy";
        friend.Referrer = user;
        friend.Exp = 400; // level 5: the rewards at 50 exp (collected before) and 350 exp are reached
        friend.ReferralCollected.Add(50);
        StartToMenu();

        Press("Canvas/Main/Shops/bFriendInvite");
        Transform list = Find("Friend Invite/List").transform;
        Frames.RunUntil(() => list.childCount == 1);
        // The reward tiers are labelled with levels 2, 5 and 10.
        Assert.Equal(new[] { "Lv.2", "Lv.5", "Lv.10" }, Enumerable.Range(0, 3).Select(i => Text("Friend Invite/Rewards/Reward" + i)));
        Assert.Equal("Buddy", list.GetChild(0).Find("Name").GetComponent<Text>().text);
        Assert.Equal("5", list.GetChild(0).Find("Level/Value").GetComponent<Text>().text);
        // The third child of the friend's row is the collect button. It shows because the 350-exp
        // reward has been reached and not yet collected.
        GameObject collect = list.GetChild(0).GetChild(2).gameObject;
        Assert.True(collect.activeSelf);
        // Only one pending reward is shown, as 1x.
        Assert.Equal(new[] { "1x" }, collect.transform.Find("Rewards").Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponentInChildren<Text>().text));

        Press(Host.Commands.PathOf(collect));
        // Collecting hides the button and grants a c1 chest, and the backend records the 350
        // reward as collected.
        Frames.RunUntil(() => !collect.activeSelf && PlayerPrefs.GetInt("ACCOUNT_c1") == 1);
        Assert.Equal(1, Account.Count("c1"));
        Assert.Contains(350, friend.ReferralCollected);

        Press("Friend Invite/InviteFriends");
        // Inviting shares a link that carries the user's id and the referral feature.
        Assert.Contains(Branch.SharedLinks, link => link.Contains("userId=" + user) && link.Contains("feature=referralFriend"));
    }

    [Fact]
    public void FriendInviteRecommendsInvitingWhenNobodyWasInvited()
    {
        StartToMenu();
        Press("Canvas/Main/Shops/bFriendInvite");
        // With nobody invited, the recommendation shows, loading ends and the list stays empty.
        Frames.RunUntil(() => Find("Friend Invite/recommention").activeSelf);
        Assert.False(Find("Friend Invite/localLoading").activeSelf);
        Assert.Equal(0, Find("Friend Invite/List").transform.childCount);
    }

    [Fact]
    public void TheVideoSpaceShowsEachVideoWithItsThumbnailAndOpensIt()
    {
        StartToMenu();
        // The new-videos badge shows at start, and opening the page clears it.
        Frames.RunUntil(() => Find("Community/newYouTube").activeSelf);

        Press("Canvas/Main/Shops/bYouTubeSpace");
        Transform grid = Find("YouTube Space/Grid").transform;
        // Waits for all three videos and for every thumbnail to be loaded as a sprite.
        Frames.RunUntil(() => grid.childCount == 3 && grid.Cast<Transform>().All(v => v.Find("Thumbnail/Image").GetComponent<Image>().sprite != null));
        Transform video = grid.Find("clip0000002");
        Assert.Equal("Team Strike Tips", video.Find("Title").GetComponent<Text>().text);
        // The statistics line is formatted from the channel name and two counts.
        Assert.Equal(I18n.Get("menu.youtube.video.statistic", "Example Game", 5320, 402), video.Find("Statistics").GetComponent<Text>().text);
        Assert.Equal(16, video.Find("Thumbnail/Image").GetComponent<Image>().sprite.texture.width);
        Assert.False(Find("Community/newYouTube").activeSelf);

        Press(Host.Commands.PathOf(video.gameObject));
        // Pressing a video opens its watch address, the only address opened in this test.
        Assert.Equal(new[] { "https://www.youtube.com/watch?v=clip0000002" }, Urls);
    }

    [Fact]
    public void TrophiesShowTheSeasonAndTheLeaderboardSortedWithTheOwnRowMarked()
    {
        Backend.Account rival = Backend.GetAccount("rival-" + Guid.NewGuid().ToString("N"));
        rival.Name = "Rival";
        // Rival at 6000 outranks the user at 5200, so Rival is first and the user second.
        rival.Trophies = 6000;
        Account.Trophies = 5200;
        StartToMenu();

        Press("Canvas/Main/Shops/bTrophies");
        Frames.RunUntil(() => !Find("Trophies/loading").activeSelf);
        Assert.Equal(5200.ToString("N0"), Text("Canvas/Trophies/trophies"));
        Assert.Equal(I18n.Get("dialog.trophies.private.season.header", 1), Text("Canvas/Trophies/seasonHeader"));
        Assert.Equal("x3", Text("Canvas/Trophies/chestCount"));
        List<Transform> rows = Find("Trophies/Leaderboard").transform.Cast<Transform>().ToList();
        // Scores are parsed with thousands separators allowed, so "6,000" reads as 6000, and they
        // must be in descending order.
        List<int> values = rows.Select(r => int.Parse(r.GetChild(2).GetComponent<Text>().text, System.Globalization.NumberStyles.AllowThousands)).ToList();
        Assert.Equal(values.OrderByDescending(v => v), values);
        Assert.Equal("1. Rival", rows[0].GetChild(1).GetComponent<Text>().text);
        // Only the user's row is tinted, so exactly one row is not white, and it is the second.
        Assert.Equal(new[] { "2. " + userName }, rows.Where(r => r.GetComponent<Image>().color != Color.white).Select(r => r.GetChild(1).GetComponent<Text>().text));
    }

    [Fact]
    public void SettingsToggleTheVolumeLinksClearTheirBadgesAndOpenAndStatsShow()
    {
        // The last start saw Facebook post 1; the server now counts 2.
        PlayerPrefs.SetInt("SOCIAL_MEDIA_FACEBOOK", 1);
        // The stored count equals the last seen count, so the badge depends only on the server's
        // number.
        PlayerPrefs.SetInt("LOCAL_SOCIAL_MEDIA_FACEBOOK", 1);
        PlayerPrefs.SetInt("TOTAL_KILLS", 7);
        PlayerPrefs.SetInt("TOTAL_DEATHS", 3);
        // The server count is raised only while the menu starts, and finally sets it back for
        // other tests.
        Backend.Controlling["social_media"]["facebook"] = 2;
        try
        {
            StartToMenu();
        }
        finally
        {
            Backend.Controlling["social_media"]["facebook"] = 1;
        }

        Image volume = Find("Canvas/Header/ChangeVolume").GetComponent<Image>();
        // The volume button switches its sprite and sets the listener volume to 0 or to 1.
        Assert.Equal("volume on", volume.sprite.name);
        Press("Canvas/Header/ChangeVolume");
        Assert.Equal("volume off", volume.sprite.name);
        Assert.Equal(0f, AudioListener.volume);
        Press("Canvas/Header/ChangeVolume");
        Assert.Equal(1f, AudioListener.volume);

        // The server's 2 is above the stored 1, so both the community badge and the Facebook badge
        // show.
        Assert.True(Find("Community/newCommunity").activeSelf);
        Assert.True(Find("Community/OpenFacebook/new").activeSelf);
        Assert.False(Find("Community/OpenTwitter/new").activeSelf);
        foreach (string link in new[] { "Community/OpenFacebook", "Community/OpenSurvey", "Settings/OpenTermsOfUse", "Settings/OpenPrivacyPolicy" })
        {
            Press(link);
        }
        Assert.False(Find("Community/OpenFacebook/new").activeSelf);
        // Opening the link stores the server's count, which turns the badge off.
        Assert.Equal(2, PlayerPrefs.GetInt("LOCAL_SOCIAL_MEDIA_FACEBOOK"));
        // The four presses open their addresses in order. The survey address comes from the
        // backend's controlling data.
        Assert.Equal(new[] { "https://facebook.com/ExampleGameApp/", (string)Backend.Controlling["survey_link"],
            "http://www.game.example/termsofuse", "http://www.game.example/privacypolicy" }, Urls);

        // K/D is kills over deaths, 7 / 3 = 2.33, printed with the float's default format.
        Assert.Equal(I18n.Get("label.kills") + ": 7\n" + I18n.Get("label.death") + ": 3\n" + I18n.Get("label.kd") + ": " + 2.33f,
            Text("Canvas/Main/UserStats/Text"));
    }

    [Fact]
    public void TheMenuTutorialShowsForLevelOneAndOnALevelUpOnceEach()
    {
        StartToMenu();
        GameObject tutorial = Find("Canvas/Dialogs/Tutorial");
        Assert.True(Find("Tutorial/Level1").activeInHierarchy);
        // A level-one account sees the first tutorial at start, and TUTORIAL_ACTIVE is set.
        Assert.Equal(1, PlayerPrefs.GetInt("TUTORIAL_ACTIVE"));
        Press("Tutorial/Level1/Close");
        RefreshHeader(Account);
        Assert.False(tutorial.activeSelf);

        // 130 exp is level 3, so the refresh raises the level-up dialog. Once that is closed, the
        // level 3 tutorial follows, and closing it keeps it closed.
        Account.Exp = 130; // level 3
        RefreshHeader(Account);
        Press("Dialogs/LevelUp/Close");
        Frames.RunUntil(() => Find("Tutorial/Level3").activeInHierarchy);
        Press("Tutorial/Level3/Close");
        RefreshHeader(Account);
        Assert.False(tutorial.activeSelf);
    }

    [Fact]
    public void RecordingStartsStopsOffersSharingAndPlaysTheLastRecording()
    {
        StartToMenu();
        // The counters are read first and the later asserts compare against them, so counts left
        // by other tests do not matter.
        int shared = Everyplay.SharingModalCount, played = Everyplay.PlaybackCount;
        Assert.True(Find("Everyplay/ActionRecord").activeSelf);
        Assert.False(Find("Everyplay/ShowLastRecordind").activeSelf);

        // The same button starts and stops recording and switches its label. Stopping opens the
        // sharing dialog once.
        Press("Everyplay/ActionRecord");
        Assert.True(Everyplay.IsRecording());
        Assert.Equal(I18n.Get("dialog.everyplay.stop"), Text("Everyplay/ActionRecord/recordText"));
        Press("Everyplay/ActionRecord");
        Assert.False(Everyplay.IsRecording());
        Assert.Equal(shared + 1, Everyplay.SharingModalCount);
        Assert.Equal(I18n.Get("dialog.everyplay.record"), Text("Everyplay/ActionRecord/recordText"));

        // The last-recording button starts exactly one playback.
        Press("Everyplay/ShowLastRecordind");
        Assert.Equal(played + 1, Everyplay.PlaybackCount);
    }
}
