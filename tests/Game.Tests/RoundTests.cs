using System.Linq;
using Backend;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class RoundTests : MatchTest
{
    private const string Screen = "Manager/Canvas/RoundEndScreen/";

    [Fact]
    public void RoundEndShowsTheTimeLeftTheResultAndTheRewardsWhichTheAdDoubles()
    {
        StartToMenu();
        // As in a fresh process, no round-end ad is loaded yet (the flag is static: a stale one would show
        // the ad another screen preloaded since, which rewards that screen).
        typeof(RoundEndScreen).GetField("loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL, maxTime: 34, maxScore: 10);
        Bot robo = AddBot(lobby, "Robo");
        AddBot(lobby, "Ruby");
        Join(lobby);
        WaitForSync();
        Engine.Step(1f / 30f);
        Assert.Matches("^00:3[1-4]$", Text(Overlay + "ScoreHeader/Time"));
        Assert.False(Active("Manager/Canvas/RoundAboutEnd"));
        Frames.RunUntil(() => Active("Manager/Canvas/RoundAboutEnd"));
        Assert.Equal("00:30", Text(Overlay + "ScoreHeader/Time"));

        // Two minutes played: the bonus and trophies are per minute (BONUS_VALUE1 15, TRHOPY_CHANGES1 5).
        Api.lastJoinTime = Time.time - 120f;
        Server.Find(lobby.Id).Players.ForEach(p => p.Joined -= 120);
        int gold = Account.Currencies[0];
        KillBot(robo);
        Frames.RunUntil(() => Active(Screen));
        Assert.Equal(("SCORE LIMIT REACHED", (userName + " wins").ToUpper(), "1. " + userName), (Text(Screen + "Header"), Text(Screen + "Subtitle"), Text("Manager/Podium/Place1")));
        Assert.StartsWith("3. R", Text("Manager/Podium/Place3"));
        // Kills, deaths, assists, exp (5 a kill), trophies and bonus for place 1 of 3, the score as gold and its double.
        Assert.Equal(new[] { "1", "0", "0", "5", "+20", "12x", "30x", "24x" }, new[] { "Stats/Kills/Value", "Stats/Deaths/Value", "Stats/Assists/Value",
            "Stats/Exp/Value", "Stats/Trophies/Value", "Stats/Rewards/Currency0", "Bonus/Currency", "RewardButton/Currency0" }.Select(p => Text(Screen + p)));
        // The account has what the screen shows: the score and bonus as gold, the trophies, and the kill for the daily mission.
        Assert.Equal((gold + 12 + 30, 20, 1), (Account.Currencies[0], Account.Trophies, Account.MissionValue));

        Host.Commands.Press(Screen + "RewardButton");
        Frames.RunUntil(() => !Active(Screen + "RewardButton"));
        Assert.Equal(("24x", "1x"), (Text(Screen + "Stats/Rewards/Currency0"), Text(Screen + "Stats/Rewards/Currency1")));
        Frames.RunUntil(() => Account.Currencies[0] == gold + 24 + 30);
        int shown = TJPlacement.Shown.Count;
        Host.Commands.Press(Screen + "Leave");
        Frames.RunUntil(() => ActiveScene == "Menu" && TJPlacement.Shown.Count > shown);
        Assert.Equal("After Win-Round", TJPlacement.Shown.Last());
    }

    [Fact]
    public void TeamStrikeWaitsForBothTeamsThenPlaysRoundsUntilTheRoundLimit()
    {
        StartToMenu();
        // No automatic fire: a bot spawned in view would be shot and round 2 would not be a draw.
        PlayerPrefs.SetInt("SETTINGS_MANUAL_SHOOT", 1);
        Lobby lobby = NewLobby(GameMode.Mode.TEAM_STRIKE, maxTime: 60, maxScore: 3);
        Join(lobby);
        WaitForSync();
        Server.Find(lobby.Id).RoundPause = 0.5;
        Assert.Equal("Waiting for players", Text("Manager/Canvas/SpawnScreen/Spawn/Text"));
        Assert.False(Host.Commands.Find("Manager/Canvas/SpawnScreen/Spawn").GetComponent<UnityEngine.UI.Button>().interactable);
        Bot bot = AddBot(lobby, "Robo");
        // Round 1: everyone spawns, the countdown runs and the controls stay blocked for 3 s.
        Frames.RunUntil(() => Manager.Network().GetLocalPlayer().gameObject);
        float start = Time.time;
        Assert.Equal(("3", "ROUND 1/3"), (Text(Overlay + "Countdown"), Text(Overlay + "ScoreHeader/Round")));
        Player player = Manager.Network().GetLocalPlayer().GetPlayer();
        PlayerController controls = player.GetComponent<PlayerController>();
        Assert.True(controls.blockMethods);
        RoundStarts(1, bot);
        Frames.RunUntil(() => !controls.blockMethods);
        Assert.InRange(Time.time - start, 2.9f, 3.1f);

        // The player kills the bot: the team wins the round, the view greys and stops.
        KillBot(bot);
        Frames.RunUntil(() => Active(Overlay + "WinTag"));
        Assert.Equal(("1", "0"), (Text(Overlay + "ScoreHeader/Left/Score"), Text(Overlay + "ScoreHeader/Right/Score")));
        Assert.True(player.mainCamera.GetComponent<Grayscale>().enabled);
        Assert.Null(player.mainCamera.transform.parent);
        Assert.True(controls.blockMethods);

        // Round 2 runs out of time with both alive: a draw.
        RoundStarts(2, bot);
        // Round 1's tag hides 2 s after it showed; a slow run would otherwise hide it with round 2's draw tag.
        Frames.RunUntil(() => !Active(Overlay + "WinTag"));
        lobby.MaxTime = 1;
        Frames.RunUntil(() => Active(Overlay + "DrawTag"));
        Assert.False(Active(Overlay + "WinTag"));
        lobby.MaxTime = 60;

        // Round 3 won: the last of the three, the match ends with the team's result.
        RoundStarts(3, bot);
        KillBot(bot);
        Frames.RunUntil(() => Active(Screen));
        Assert.Equal(("SCORE LIMIT REACHED", "YOUR TEAM WINS"), (Text(Screen + "Header"), Text(Screen + "Subtitle")));
    }

    [Fact]
    public void TeamStrikeIsWonWhenTheOtherTeamLeaves()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.TEAM_STRIKE);
        Bot bot = AddBot(lobby);
        Server.Find(lobby.Id).RoundPause = 0.5;
        Join(lobby);
        Frames.RunUntil(() => Manager.Network().GetLocalPlayer()?.gameObject);
        bot.Dispose();
        Frames.RunUntil(() => Active(Screen));
        Assert.Equal(("OPPONENT LEFT", "YOUR TEAM WINS"), (Text(Screen + "Header"), Text(Screen + "Subtitle")));
    }

    [Fact]
    public void TeamStrikePlayersWhoJoinOrDieMidRoundSpectateTheirTeam()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.TEAM_STRIKE, maxTime: 60, maxScore: 4, killCam: true);
        Bot alpha = AddBot(lobby, "Alpha");
        Match match = Server.Find(lobby.Id);
        double pause = match.RoundPause;
        match.RoundPause = 0.5;
        // Teams by turns: Alpha and Charlie 1, Xray and Yankee 2, then the player 1.
        Bot[] bots = { alpha, AddBot(lobby, "Xray"), AddBot(lobby, "Charlie"), AddBot(lobby, "Yankee") };
        RoundStarts(1, bots);
        Join(lobby);
        WaitForSync();
        Frames.RunUntil(() => Active(Spectator + "PlayerName"));
        string first = Text(Spectator + "PlayerName");
        Assert.Contains(first, new[] { "Alpha", "Charlie" });
        Host.Commands.Press(Spectator + "Next");
        Assert.Equal(first == "Alpha" ? "Charlie" : "Alpha", Text(Spectator + "PlayerName"));
        Host.Commands.Press(Spectator + "Previous");
        Assert.Equal(first, Text(Spectator + "PlayerName"));
        // Hidden (as the player's own spawn does), the screen gives the watched teammate its remote view back.
        Player watched = Manager.Game().GetScoreboard().Find(p => p.name == first).GetPlayer();
        Manager.UI().spectatorScreen.Hide();
        Assert.False(watched.isSpectated || watched.mainCamera.gameObject.activeSelf);
        Manager.UI().spectatorScreen.Show();

        // Xray shoots team 1: the round is lost.
        BotKills(lobby, bots[1], alpha.Id, bots[2].Id);
        Frames.RunUntil(() => Active(Overlay + "LoseTag"));

        // Round 2: the player's kill-cam death ends the round. In real time, as on the host, the kill cam ends
        // within the pause, so the next round's spawn shows neither the spectator nor the kill screen.
        RoundStarts(2, bots);
        Assert.False(Active("Manager/Canvas/SpectatorScreen"));
        match.RoundPause = pause;
        BotKills(lobby, bots[1], alpha.Id, bots[2].Id, Manager.Network().GetLocalPlayer().id);
        Host.Commands.Wait(6f);
        RoundStarts(3, bots);
        Assert.False(Active("Manager/Canvas/SpectatorScreen") || Active("Manager/Canvas/KillScreen"));
        match.RoundPause = 0.5;

        // Round 3: the player dies and watches the team again, which loses the match.
        BotKills(lobby, bots[1], Manager.Network().GetLocalPlayer().id);
        Frames.RunUntil(() => Active(Spectator + "PlayerName"));
        Assert.Contains(Text(Spectator + "PlayerName"), new[] { "Alpha", "Charlie" });
        BotKills(lobby, bots[1], alpha.Id, bots[2].Id);
        Frames.RunUntil(() => Active(Screen));
        Assert.Equal(("SCORE LIMIT REACHED", "YOUR TEAM LOST"), (Text(Screen + "Header"), Text(Screen + "Subtitle")));
        int shown = TJPlacement.Shown.Count;
        Host.Commands.Press(Screen + "Leave");
        Frames.RunUntil(() => ActiveScene == "Menu" && TJPlacement.Shown.Count > shown);
        Assert.Equal("After Lose-Round", TJPlacement.Shown.Last());
    }

    [Fact]
    public void TheInGameTutorialAdvancesStageByStageAndADeathHidesTheStageUntilTheRespawn()
    {
        StartToMenu();
        Host.Commands.Press("Canvas/Dialogs/Tutorial/Level1/Close");
        PlayerPrefs.SetInt("SETTINGS_MANUAL_SHOOT", 1);
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL, maxScore: 0);
        Bot bot = AddBot(lobby);
        bot.Send((byte)NetworkManager.PacketId.PLAYER_SPAWN);
        Join(lobby);
        WaitForSync();
        Stage("SPAWN", () => Host.Commands.Press("Manager/Canvas/SpawnScreen/Spawn"));
        JoystickController stick = null;
        Stage("POSITION", () =>
        {
            stick = Host.Commands.Find("HUD/Joystick/Knob").GetComponent<JoystickController>();
            stick.OnPointerDown(new PointerEventData(EventSystem.current) { position = new Vector2(300f, 300f) });
        });
        stick.OnPointerUp(new PointerEventData(EventSystem.current));
        System.Action look = () =>
        {
            Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(900f, 300f), phase = TouchPhase.Began });
            Engine.Step(1f / 30f);
            Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(950f, 300f), phase = TouchPhase.Moved });
            Engine.Step(1f / 30f);
            Input.SetTouches();
        };
        Stage("VIEW", look);

        // A death within the 1 s before the next stage keeps that stage away; the respawn shows the stage it left.
        BotKills(lobby, bot, Manager.Network().GetLocalPlayer().id);
        Frames.RunUntil(() => Active(Tutorial + "SPAWN"));
        Assert.False(Active(Tutorial + "SCOPE"));
        Host.Commands.Press("Manager/Canvas/SpawnScreen/Spawn");
        Stage("VIEW", look);

        // A death hides the stage and shows the spawn prompt; the respawn shows the stage again.
        Frames.RunUntil(() => Active(Tutorial + "SCOPE"));
        BotKills(lobby, bot, Manager.Network().GetLocalPlayer().id);
        Frames.RunUntil(() => !Active(Tutorial + "SCOPE") && Active(Tutorial + "SPAWN"));
        Host.Commands.Press("Manager/Canvas/SpawnScreen/Spawn");
        Stage("SCOPE", () => Host.Commands.Press("HUD/ManualShoot/Scope"));
        Stage("WEAPON_CHANGE", () => Host.Commands.Press("HUD/WeaponSlots/Slot1"));
        Stage("SHOOT", () => Host.Commands.Press("HUD/ManualShoot/Shoot"));
        Stage("RELOAD", () => Host.Commands.Press("HUD/ManualShoot/Reload"));
        Stage("GRENADE", () => Host.Commands.Press("HUD/ManualShoot/Grenade"));
        Frames.RunUntil(() => Active(Tutorial + "COMPLETE"));
        Frames.RunUntil(() => !Active("Manager/Canvas/Tutorial"));
        Assert.Equal(-1, PlayerPrefs.GetInt("INGAME_TUTORIAL_STAGE"));

        // Finished, it stays so: the next spawn shows no stage.
        BotKills(lobby, bot, Manager.Network().GetLocalPlayer().id);
        Frames.RunUntil(() => Active("Manager/Canvas/SpawnScreen/Spawn"));
        Host.Commands.Press("Manager/Canvas/SpawnScreen/Spawn");
        Frames.RunUntil(() => Manager.Network().GetLocalPlayer().gameObject);
        Engine.Step(1f / 30f);
        Assert.Equal((-1, false), (PlayerPrefs.GetInt("INGAME_TUTORIAL_STAGE"), Active("Manager/Canvas/Tutorial")));
    }

    [Fact]
    public void PauseAndResumeAndASlowConnectionWarnsUntilDismissed()
    {
        StartToMenu();
        // A while in the menu: the ping is checked from 20 s into the game on.
        Engine.RunSeconds(20f, 0.5f);
        Join(NewLobby(GameMode.Mode.FREE_FOR_ALL));
        WaitForSync();
        Host.Commands.Press(Overlay + "PauseButton");
        Assert.True(Active(Overlay + "PauseMenu"));
        Host.Commands.Press(Overlay + "PauseMenu/Resume");
        Assert.False(Active(Overlay + "PauseMenu"));

        Server.Lag = 250;
        try
        {
            Frames.RunUntil(() => Active(Overlay + "LowConnection"));
            Host.Commands.Press(Overlay + "LowConnection");
            Engine.RunSeconds(19f, 0.5f);
            Assert.False(Active(Overlay + "LowConnection"));
            Frames.RunUntil(() => Active(Overlay + "LowConnection"));
        }
        finally
        {
            Server.Lag = 0;
        }
        Frames.RunUntil(() => !Active(Overlay + "LowConnection"));
    }

    private const string Tutorial = "Manager/Canvas/Tutorial/";

    /// <summary>Runs until the tutorial shows the stage, then does its action and runs until the stage has gone.</summary>
    private static void Stage(string stage, System.Action action)
    {
        Frames.RunUntil(() => Active(Tutorial + stage));
        action();
        Frames.RunUntil(() => !Active(Tutorial + stage));
    }

    private const string Overlay = "Manager/Canvas/OverlayScreen/", Spectator = "Manager/Canvas/SpectatorScreen/";

    /// <summary>Runs until the Team Strike round has started and the bots and the local player (if in the match) have spawned.</summary>
    private static void RoundStarts(int round, params Bot[] bots)
    {
        Frames.RunUntil(() => bots[0].Received(NetworkManager.PacketId.ROUND_START).Count == round);
        foreach (Bot bot in bots)
        {
            bot.Send((byte)NetworkManager.PacketId.PLAYER_SPAWN);
        }
        Frames.RunUntil(() => bots.All(b => bots[0].Received(NetworkManager.PacketId.CREATE).Count(p => p[1] == b.Id) == round));
        if (Manager.Exists())
        {
            NetworkManager network = Manager.Network();
            Frames.RunUntil(() => network.GetLocalPlayer().gameObject && bots.All(b => network.GetPlayer(b.Id).gameObject));
        }
    }

    /// <summary>The bot shoots each target until the server has it dead.</summary>
    private static void BotKills(Lobby lobby, Bot shooter, params byte[] targets)
    {
        foreach (byte target in targets)
        {
            Frames.RunUntil(() =>
            {
                shooter.Shoot(target);
                Match match = Server.Find(lobby.Id);
                return match == null || !match.Players.Find(p => p.Id == target).Alive;
            });
        }
    }
}
