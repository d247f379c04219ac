/*
 * Builds one WebRequest.Request per backend endpoint from a shared factory, which fixes the base
 * address, the API version and an X-User-Id header added to every request. The methods only build
 * requests. Callers chain Success and Error handlers and then call Start with a MonoBehaviour, as
 * Login and Purchaser do.
 */
using UnityEngine;

public class ServerRequest {

    private const int API_VERSION = 3;

    /// <summary>
    /// The base address comes from the GAME_API_URL environment variable when it is set. The
    /// callback runs for each request, so X-User-Id always carries the current MenuUtil.UID value.
    /// </summary>
    public static readonly WebRequest.RequestFactory factory = WebRequest.RequestFactory.Create(System.Environment.GetEnvironmentVariable("GAME_API_URL") ?? "https://gameserver.example/api").Version(API_VERSION).Callback((request) => {
        request.Header("X-User-Id", MenuUtil.UID());
    });

    //
    //	Account requests
    //

    public static WebRequest.Request Auth() {
        // The body is the user name as plain text, and the user id travels in the header.
        return factory.New("account/auth").Post(MenuUtil.UserName(), "text/plain");
    }

    public static WebRequest.Request VerifyIAP(string data) {
        // Expects the cleaned receipt JSON from Purchaser.ProcessPurchase.
        return factory.New("account/iap").Post(data, "application/json");
    }

    public static WebRequest.Request SetReferrer(string referrerUID) {
        return factory.New("account/reward/referral/" + referrerUID);
    }

    //
    //	Game requests
    //

    public static WebRequest.Request BuyGrenade() {
        return factory.New("buy/grenade");
    }

    public static WebRequest.Request BuyWeapon(string id) {
        // Placeholder paths fill {0} and {1} from the arguments. Other methods build the path by
        // string concatenation instead.
        return factory.New("buy/weapon/{0}", id);
    }

    public static WebRequest.Request BuyUnlock(string id) {
        return factory.New("buy/unlock/{0}", id);
    }

    public static WebRequest.Request BuySkin(string id) {
        return factory.New("buy/skin/{0}", id);
    }

    public static WebRequest.Request BuyUpgrade(string id) {
        return factory.New("buy/upgrade/{0}", id);
    }

    public static WebRequest.Request BuySilverMedals(int gold) {
        return factory.New("buy/medals/silver/{0}", gold);
    }

    public static WebRequest.Request BuyChest(string chestID)
	{
        return factory.New("buy/chest/{0}", chestID);
    }
    public static WebRequest.Request BuyAccessory(string accessoryID)
	{
        return factory.New("buy/accessory/{0}", accessoryID);
    }
    public static WebRequest.Request BuyExtension(string extensionID)
	{
        return factory.New("buy/extension/{0}", extensionID);
    }

    //	double round xp/coins
    public static WebRequest.Request RoundDoubler() {
        return factory.New("game/double");
    }

    public static WebRequest.Request CollectDailyMission() {
        return factory.New("game/mission/collect/daily_mission");
    }

    public static WebRequest.Request OpenChest(string chestID) {
        return factory.New("game/chest/" + chestID + "/open");
    }

    public static WebRequest.Request CollectLevelReward(int level) {
        // The path segment is spelled level_rewad and must match the server route exactly.
        return factory.New("game/collect/level_rewad/" + level);
    }

    public static WebRequest.Request CollectReferralReward(string referral_uid) {
        return factory.New("game/collect/referral/" + referral_uid);
    }

    //
    //	Get requests
    //

    public static WebRequest.Request GetUser() {
        return factory.New("get/user");
    }

    public static WebRequest.Request GetUserValues() {
        return factory.New("get/user/values");
    }

    public static WebRequest.Request GetUserInventory() {
        return factory.New("get/user/inventory");
    }

    public static WebRequest.Request GetUserMissions() {
        return factory.New("get/user/missions");
    }

    public static WebRequest.Request GetContent() {
        return factory.New("get/content");
    }

    public static WebRequest.Request GetControlling() {
        return factory.New("get/controlling");
    }

    public static WebRequest.Request GetTrophiesLeaderboard() {
        return factory.New("get/leaderboards/trophies");
    }

    public static WebRequest.Request GetFriendInvite() {
        return factory.New("get/friendinvite");
    }

    public static WebRequest.Request GetYouTubeSpace() {
        return factory.New("get/youtube/space");
    }

    public static WebRequest.Request GetYouTubeStatistics(string id) {
        return factory.New("get/youtube/statistics/"+id);
    }

    public static WebRequest.Request GetUserExp(string uid) {
        return factory.New("get/user/exp/" + uid);
    }

    //
    //	Multiplayer requests
    //

    public static WebRequest.Request MMLobbies() {
        return factory.New("mm/lobbies");
    }

    public static WebRequest.Request MMCreate(string data) {
        return factory.New("mm/create").Post(data, "application/json");
    }

    public static WebRequest.Request MMJoin(string serverIP, byte lobby) {
        // The lobby is a byte, so only values 0 to 255 can be sent.
        return factory.New("mm/join/{0}/{1}", serverIP, lobby);
    }
}
