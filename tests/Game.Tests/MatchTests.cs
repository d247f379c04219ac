/*
 * Plays matchmaking and matches end to end against an in-process backend and game server. Lobbies
 * are created with NewLobby, bots stand in for other players, and the test joins either through
 * quick match from the menu or directly with Join. Tests then poll the scene and UI paths with
 * Frames.RunUntil and check what the server saw of the local player through Me and the bots'
 * records. They leave through a dialog back to the menu, after which the lobby must be gone.
 */
using System.Linq;
using Backend;
using UnityEngine;
using Xunit;

public class MatchTests : MatchTest
{
    [Fact]
    public void ARandomGameModeCanBeEachMode()
    {
        // Two hundred draws from GameMode.Random must together produce all three distinct modes.
        Assert.Equal(3, Enumerable.Range(0, 200).Select(i => GameMode.Random()).Distinct().Count());
    }

    [Fact]
    public void QuickMatchJoinsTheBusiestJoinableTeamStrikeLobbyWithTheSavedLoadout()
    {
        StartToMenu();
        PlayerPrefs.SetString("MAIN_WEAPON", "w3");
        PlayerPrefs.SetString("EXTENSION_w3", "e1,el2");
        PlayerPrefs.SetString("SECONDARY_WEAPON", "w5");
        PlayerPrefs.SetString("SPECIAL_WEAPON", "w9");
        PlayerPrefs.SetString("PLAYER_HUMAN_SKIN", "s5");
        PlayerPrefs.SetString("ACCESSORY", "a1");
        // Quick match must skip the ending lobby, the full one at 3 of 3 and the free-for-all one.
        // Of the rest it must pick Canals, whose 2 players beat the 1 in Sewerage.
        NewLobby(GameMode.Mode.TEAM_STRIKE, "Sewerage").Players = 1;
        Lobby busiest = NewLobby(GameMode.Mode.TEAM_STRIKE, "Canals");
        busiest.Players = 2;
        Lobby ending = NewLobby(GameMode.Mode.TEAM_STRIKE, "Apartment");
        ending.Players = 4;
        ending.Ending = true;
        NewLobby(GameMode.Mode.TEAM_STRIKE, "Factory", maxPlayers: 3).Players = 3;
        NewLobby(GameMode.Mode.FREE_FOR_ALL, "Apartment").Players = 5;

        Host.Commands.Press("Canvas/Main/Play/QuickJoin");

        Frames.RunUntil(() => Active("Canvas/Dialogs/LoadingScreen"));
        Assert.Equal("Canals", Text("Canvas/Dialogs/LoadingScreen/subheader"));
        Frames.RunUntil(() => ActiveScene == "Canals");
        Assert.True(Active("Manager/Canvas/LoadingScreen"));
        Frames.RunUntil(() => Me(busiest) != null);
        // The server must hold exactly these loadout bytes for the player, built from the prefs
        // set above.
        Assert.Equal(new byte[] { 3, 5, 9, 255, 1, 2, 255, 5, 12, 1 }, Me(busiest).Loadout);
        WaitForSync();
        Assert.True(Active("Manager/Canvas/SpawnScreen"));

        Host.Commands.Press("Manager/Canvas/SpawnScreen/Quit");
        // Quitting returns to the menu, and the server then no longer knows the lobby.
        Frames.RunUntil(() => ActiveScene == "Menu" && Server.Find(busiest.Id) == null);
    }

    [Fact]
    public void QuickMatchCreatesATeamStrikeLobbyWhenNoneIsJoinableAndShowsAnApiError()
    {
        StartToMenu();
        // The only lobby is ending, so quick match has to create a Team Strike lobby, on one of
        // the two maps polled for below.
        NewLobby(GameMode.Mode.TEAM_STRIKE).Ending = true;

        Host.Commands.Press("Canvas/Main/Play/QuickJoin");

        Frames.RunUntil(() => ActiveScene == "Factory" || ActiveScene == "Apartment");
        Lobby created = Backend.Lobbies.All().Last();
        // The created lobby's map must match the loaded scene, and it must use these defaults: 6
        // players, max time 90, max score 7, no kill cam.
        Assert.Equal((MapManager.GetName(created.Map), created.Mode, created.MaxPlayers, created.MaxTime, created.MaxScore, created.KillCam),
            (ActiveScene, (byte)GameMode.Mode.TEAM_STRIKE, 6, (short)90, (short)7, false));
        WaitForSync();
        Assert.NotNull(Me(created));
        Host.Commands.Press("Manager/Canvas/SpawnScreen/Quit");
        Frames.RunUntil(() => ActiveScene == "Menu" && Backend.Lobbies.Find(created.Id) == null);

        // Every lobby taken: mm/create refuses (503), the menu shows the error with the code of SERVER_ERROR.
        while (NewLobby(GameMode.Mode.TEAM_STRIKE) is Lobby lobby)
        {
            lobby.Ending = true;
        }
        // NewLobby yields null once no further lobby can be added, which ends the loop with every
        // lobby marked as ending. Quick match then has nothing to join and must try to create a
        // lobby.
        Host.Commands.Press("Canvas/Main/Play/QuickJoin");
        Frames.RunUntil(() => Active("Canvas/Dialogs/Error/errorDialog"));
        Assert.Equal("Something went wrong.\nError code: 6", Text("Canvas/Dialogs/Error/errorDialog/message"));
        // The error leaves the player in the menu with the loading screen closed.
        Assert.False(Active("Canvas/Dialogs/LoadingScreen"));
        Assert.Equal("Menu", ActiveScene);
    }

    [Fact]
    public void JoiningSyncsPlayersAndModeThenShowsTheSpawnScreenWithTheScoreboard()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.TEAM_DEATH_MATCH, "Sewerage", maxPlayers: 8, maxTime: 240, maxScore: 40, killCam: true);
        Bot bot = AddBot(lobby, "Robo");

        Join(lobby);

        Assert.True(Active("Manager/Canvas/LoadingScreen"));
        WaitForSync();
        Assert.True(Active("Manager/Canvas/SpawnScreen/Spawn"));
        Frames.RunUntil(() => bot.Joined.Count == 2);
        // Joined lists names in the order the bot saw them: the bot first, then the local user.
        Assert.Equal(new[] { "Robo", userName }, bot.Joined);
        // The bot came first (team 1), so the player is a zombie (team 2): own team on the left.
        Assert.Equal("ZOMBIES", Text("Manager/Canvas/SpawnScreen/TdmHeader/LeftHeader"));
        Assert.Equal(userName, Text("Manager/Canvas/SpawnScreen/LeftList/ScoreboardItemLeft(Clone)/Name"));
        Assert.Equal("Robo", Text("Manager/Canvas/SpawnScreen/RightList/ScoreboardItemRight(Clone)/Name"));
        var mode = Assert.IsType<TeamDeathMatch>(Manager.GameMode());
        // The mode object's settings carry the lobby's parameters from NewLobby.
        Assert.Equal((8, 40, 240, true), (mode.settings.maxPlayers, mode.settings.maxScore, mode.settings.maxTime, mode.settings.killCam));
    }

    [Fact]
    public void JoiningRefusalsShowTheirDialogs()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL);
        Lobby full = NewLobby(GameMode.Mode.FREE_FOR_ALL, maxPlayers: 1);
        AddBot(full);

        // A wrong id (200) and then a wrong secret (+1) are both refused with code 4. A full lobby
        // shows its own overlay without a message, and an unknown main weapon w99 is refused with
        // code 5.
        Join(lobby.Map, lobby.Server, 200, lobby.Secret);
        Refused("Manager/Canvas/ErrorDialog", "Something went wrong.\nError code: 4");
        Join(lobby.Map, lobby.Server, lobby.Id, lobby.Secret + 1);
        Refused("Manager/Canvas/ErrorDialog", "Something went wrong.\nError code: 4");
        Join(full);
        Refused("Manager/Canvas/OverlayScreen/FullServer", null);
        PlayerPrefs.SetString("MAIN_WEAPON", "w99");
        Join(lobby);
        Refused("Manager/Canvas/ErrorDialog", "Something went wrong.\nError code: 5");
        // After the refusals, the server has no lobby with this id.
        Assert.Null(Server.Find(lobby.Id));
    }

    /// <summary>The dialog shows (with the message), and its Leave returns to the menu.</summary>
    private static void Refused(string dialog, string message)
    {
        Frames.RunUntil(() => Active(dialog));
        // A null message skips the text check, which suits overlays that show no message.
        if (message != null)
        {
            Assert.Equal(message, Text(dialog + "/Message"));
        }
        Host.Commands.Press(dialog + "/Leave");
        Frames.RunUntil(() => ActiveScene == "Menu");
    }

    [Fact]
    public void JoiningAServerThatDoesNotAnswerTimesOutWithTheErrorDialog()
    {
        StartToMenu();
        // Binding to port 0 lets the OS pick a free UDP port. Disposing the client frees it, so
        // nothing answers on it.
        var probe = new System.Net.Sockets.UdpClient(0);
        int deadPort = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
        probe.Dispose();

        Join(0, "127.0.0.1:" + deadPort, 1, 1);
        // Lowers the network timeout to 300 so the join fails within the three seconds polled
        // below.
        rmnp.Config.CfgTimeoutThreshold = 300;

        Frames.RunUntil(() => Active("Manager/Canvas/ErrorDialog"), 3);
        Assert.Equal("Something went wrong.\nError code: 7", Text("Manager/Canvas/ErrorDialog/Message"));
    }

    [Fact]
    public void QuittingAfterScoringAsksFirstThenReturnsToTheMenu()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL, maxScore: 0);
        Bot bot = AddBot(lobby);
        Join(lobby);
        WaitForSync();
        KillBot(bot);
        // Waits until the kill has given the local player points, since the test relies on the
        // quit warning for a player who has scored.
        Frames.RunUntil(() => Manager.Network().GetLocalPlayer().points.score > 0);

        Host.Commands.Press("Manager/Canvas/OverlayScreen/PauseButton");
        Host.Commands.Press("Manager/Canvas/OverlayScreen/PauseMenu/Leave");
        Assert.True(Active("Manager/Canvas/OverlayScreen/QuitWarning"));
        Host.Commands.Press("Manager/Canvas/OverlayScreen/QuitWarning/Cancel");
        Assert.False(Active("Manager/Canvas/OverlayScreen/QuitWarning"));
        Host.Commands.Press("Manager/Canvas/OverlayScreen/PauseMenu/Leave");
        // One frame after the second Leave the match scene is still loaded, so only the warning's
        // Quit ends the match.
        Engine.Step(1f / 30f);
        Assert.Equal(MapManager.GetName(lobby.Map), ActiveScene);
        Host.Commands.Press("Manager/Canvas/OverlayScreen/QuitWarning/Quit");

        Frames.RunUntil(() => ActiveScene == "Menu");
        // The bot must receive exactly one PLAYER_LEAVE once the player has quit.
        Frames.RunUntil(() => bot.Received(NetworkManager.PacketId.PLAYER_LEAVE).Count == 1);
    }

    [Fact]
    public void RoundEndByTimeOrScoreShowsTheRoundEndScreen()
    {
        StartToMenu();
        // A max time of 1 ends the round by time almost at once.
        Join(NewLobby(GameMode.Mode.FREE_FOR_ALL, maxTime: 1));
        Frames.RunUntil(() => Active("Manager/Canvas/RoundEndScreen"));
        Assert.Equal("TIME IS UP", Text("Manager/Canvas/RoundEndScreen/Header"));
        Host.Commands.Press("Manager/Canvas/RoundEndScreen/Leave");
        Frames.RunUntil(() => ActiveScene == "Menu");

        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL, maxScore: 10);
        Bot bot = AddBot(lobby, "Robo");
        Join(lobby);
        WaitForSync();
        KillBot(bot);

        // A single kill reaches this score limit, as the kills stat of 1 shows.
        Frames.RunUntil(() => Active("Manager/Canvas/RoundEndScreen"));
        Assert.Equal("SCORE LIMIT REACHED", Text("Manager/Canvas/RoundEndScreen/Header"));
        Assert.Equal((userName + " wins").ToUpper(), Text("Manager/Canvas/RoundEndScreen/Subtitle"));
        Assert.Equal("1", Text("Manager/Canvas/RoundEndScreen/Stats/Kills/Value"));
        Frames.RunUntil(() => bot.Disconnect != null);
        // The server closes the bot's connection with reason bytes 2 and GameServer.EndScore.
        Assert.Equal(new byte[] { 2, GameServer.EndScore }, bot.Disconnect);
    }
}
