using System;
using System.Linq;
using Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class FightTests : MatchTest
{
    [Fact]
    public void SpawnedPlayerStandsAtItsTeamsSpawnPointMovesTurnsJumpsClimbsAndDiesFalling()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.TEAM_DEATH_MATCH);
        Bot bot = AddBot(lobby);
        Join(lobby);
        WaitForSync();
        Transform body = Spawn();
        NetPlayer me = Manager.Network().GetLocalPlayer();

        Assert.False(Active("Manager/Canvas/SpawnScreen"));
        Assert.Equal(2, me.team);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<SpawnPoint>(), p => p.team == 2 && Vector3.Distance(p.GetPosition(), body.position) < 0.2f);
        // A team that no spawn point allows gets none.
        Assert.Null(Manager.GameMode().GetSpawnPointForPlayer(new NetPlayer { team = 3 }));

        // The bot's object follows the states the bot sends.
        Transform other = SpawnBot(bot, new Vector3(-20f, 0f, 5f));
        Place(bot, new Vector3(-18f, 0f, 6f));
        Frames.RunUntil(() => other.position == new Vector3(-18f, 0f, 6f));
        // The bot falls out of the map: its fall death is its own client's to send, not this one's.
        Place(bot, new Vector3(-18f, -60f, 6f));
        Frames.RunUntil(() => other.position.y < -50f);
        Run(0.5f);
        Assert.True(Me(lobby).Alive);

        // The joystick pushed up walks forward; the touch look turns the body.
        Vector3 start = body.position, forward = body.forward;
        Stick(body, forward);
        Frames.RunUntil(() => Vector3.Dot(body.position - start, forward) > 2f);
        Stick(body, Vector3.zero);
        Turn(Mathf.DeltaAngle(body.eulerAngles.y, 0f));
        Frames.RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(body.eulerAngles.y, 0f)) < 1f);

        // Jump: up and down again, and the bot sees the jump (RPC 80).
        Host.Commands.Press(body.name + "/HUD/Jump");
        Frames.RunUntil(() => body.position.y > 1f);
        Frames.RunUntil(() => body.position.y < 0.05f);
        Frames.RunUntil(() => bot.Received(NetworkManager.PacketId.RPC).Any(p => p[1] == me.id && p[2] == Ids.RPC_ANIMATION_JUMP));

        // A jump off the ladder, a second ladder collider over it touched on the way down, then both left.
        body.position = new Vector3(18f, 0f, 14.5f);
        Stick(body, body.forward);
        Frames.RunUntil(() => body.position.y > 1f);
        Host.Commands.Press(body.name + "/HUD/Jump");
        Engine.Step(1f / 30f);
        GameObject second = UnityEngine.Object.Instantiate(GameObject.Find("Map/Ladder"));
        Run(0.2f);
        Stick(body, Vector3.zero);
        body.position = new Vector3(18f, 0f, 10f);
        Run(0.2f);
        UnityEngine.Object.Destroy(second);

        // Facing the ladder, pushing forward climbs it, up onto the tower.
        body.position = new Vector3(18f, 0f, 14.5f);
        Stick(body, body.forward);
        Frames.RunUntil(() => body.position.z > 16.5f);
        Stick(body, Vector3.zero);
        Frames.RunUntil(() => Mathf.Abs(body.position.y - 6f) < 0.01f && body.GetComponent<PlayerMotor>().IsGrounded());

        // Off the edge of the map: the fall ends on the death zone, the server counts a suicide.
        body.position = new Vector3(40f, 0f, 0f);
        Frames.RunUntil(() => Active("Manager/Canvas/KillScreen"));
        Assert.Equal((1, false), (Me(lobby).Deaths, Me(lobby).Alive));
    }

    [Fact]
    public void TheAimLockShootsTheBotDeadForTheKillFeedConfirmationPointsAndScoreboard()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL);
        Bot bot = AddBot(lobby, "Robo");
        Join(lobby);
        WaitForSync();
        Transform body = Spawn();
        Assert.True(Active(body.name + "/HUD/AutoShoot"));
        GamePlayer target = Server.Find(lobby.Id).Players.Find(p => p.Id == bot.Id);

        // The bot steps in front of the crosshair: the aim lock fires (the default automatic shooting) and hits
        // its head four times; the server takes 25 health a hit and tells the bot.
        SpawnBot(bot, body.position + body.forward * 3f);
        Frames.RunUntil(() => Host.Commands.Find(body.name + "/HUD/Hitmarker").GetComponent<UnityEngine.UI.Image>().enabled);
        Frames.RunUntil(() => bot.Received(NetworkManager.PacketId.DESTROY).Any(p => p[1] == bot.Id));
        Assert.Equal(new[] { 75f, 50f, 25f, 0f }, bot.Received(NetworkManager.PacketId.RPC)
            .Where(p => p[1] == bot.Id && p[2] == Ids.RPC_PLAYER_HEALTH_UPDATE).Select(p => BitConverter.ToSingle(p, 3)));

        Frames.RunUntil(() => Active(body.name + "/HUD/KillConfirmation"));
        Assert.Equal("+ 12 HEADSHOT", Text(body.name + "/HUD/KillConfirmation/Header"));
        KillfeedItem feed = Host.Commands.Find("Manager/Canvas/OverlayScreen/Killfeed").GetComponentsInChildren<KillfeedItem>()[0];
        Assert.Equal((Util.MaxLength(userName, 12), "Robo"), (Plain(feed.player1.text), Plain(feed.player2.text)));
        Assert.True(feed.headshot.activeSelf);
        Assert.Equal((12, 1), (Me(lobby).Score, Me(lobby).Kills));
        Frames.RunUntil(() => Manager.Network().GetLocalPlayer().points.score == 12);

        Host.Commands.Press("Manager/Canvas/OverlayScreen/ScoreboardButton");
        Engine.Step(1f / 30f);
        Assert.Equal(new[] { userName, "Robo" }, Host.Commands.Find("Manager/Canvas/SpawnScreen/LeftList").GetComponentsInChildren<ScoreboardItem>().Select(i => i.playerName.text));
        Assert.Equal("12", Text("Manager/Canvas/SpawnScreen/LeftList/ScoreboardItemLeft(Clone)/Score"));
    }

    [Fact]
    public void ShootButtonAmmoReloadScopeAndWeaponChangeSeenByTheBot()
    {
        StartToMenu();
        PlayerPrefs.SetInt("SETTINGS_MANUAL_SHOOT", 1);
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL);
        Bot bot = AddBot(lobby);
        Join(lobby);
        WaitForSync();
        Transform body = Spawn();
        string hud = body.name + "/HUD/";
        Assert.False(Active(hud + "AutoShoot"));

        // A tap holds the trigger for 0.2 s: two rounds of the rifle (a shot every 0.12 s).
        Host.Commands.Press(hud + "ManualShoot/Shoot");
        Run(0.5f);
        Assert.Equal(("28", "/90"), (Text(hud + "Ammo/CurrentAmmo"), Text(hud + "Ammo/TotalAmmo")));
        // PlayerController allows a reload a reload time (2 s) after the last, the first counted from the game's start.
        Frames.RunUntil(() => Time.time > 2f);
        Host.Commands.Press(hud + "ManualShoot/Reload");
        Assert.False(Host.Commands.Find(hud + "ManualShoot/Reload").GetComponent<UnityEngine.UI.Button>().interactable);
        Run(1.9f);
        Assert.Equal("28", Text(hud + "Ammo/CurrentAmmo"));
        Run(0.2f);
        Assert.Equal(("30", "/88"), (Text(hud + "Ammo/CurrentAmmo"), Text(hud + "Ammo/TotalAmmo")));

        // The scope zooms in with the sight instead of the crosshair, and out again.
        Camera camera = body.GetComponent<Player>().mainCamera;
        float fieldOfView = camera.fieldOfView;
        Host.Commands.Press(hud + "ManualShoot/Scope");
        Run(0.5f);
        Assert.Equal((true, false), (Active(hud + "ExtensionScope"), Active(hud + "Crosshair")));
        Assert.Equal(fieldOfView * 0.9f, camera.fieldOfView, 1f);
        Host.Commands.Press(hud + "ManualShoot/Scope");
        Assert.Equal((false, true, fieldOfView), (Active(hud + "ExtensionScope"), Active(hud + "Crosshair"), camera.fieldOfView));

        // The pistol of slot 1: its ammo, no scope; the server and the bot learn of the change (RPC 41).
        Host.Commands.Press(hud + "WeaponSlots/Slot1");
        Frames.RunUntil(() => Text(hud + "Ammo/CurrentAmmo") == "10");
        Assert.Equal("/40", Text(hud + "Ammo/TotalAmmo"));
        Assert.False(Active(hud + "ManualShoot/Scope"));
        byte me = Manager.Network().GetLocalPlayer().id;
        Frames.RunUntil(() => bot.Received(NetworkManager.PacketId.RPC).Any(p => p.SequenceEqual(new byte[] { 13, me, Ids.RPC_CHANGE_WEAPON, 1 })));
        Assert.Equal(1, Me(lobby).Weapon);

        // The bot, with no special weapon, picks its empty slot 2: its body here keeps its rifle.
        Transform other = SpawnBot(bot, body.position + body.right * 5f);
        bot.Send(4, 2);
        Place(bot, body.position + body.right * 6f);
        Frames.RunUntil(() => other.position == body.position + body.right * 6f);
        Assert.Equal((int)Weapon.Type.ASSAULT_RIFLE_01, other.GetComponent<PlayerAnimator>().animator.GetInteger("WeaponType_int"));
    }

    [Fact]
    public void TheAmmoBeltAccessoryShortensTheReload()
    {
        StartToMenu();
        PlayerPrefs.SetInt("SETTINGS_MANUAL_SHOOT", 1);
        PlayerPrefs.SetString("ACCESSORY", "a4");
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL);
        Join(lobby);
        WaitForSync();
        string hud = Spawn().name + "/HUD/";
        Host.Commands.Press(hud + "ManualShoot/Shoot");
        Run(0.5f);
        Frames.RunUntil(() => Time.time > 2f);
        // Its value 0.15 takes 15 % off the rifle's 2 s reload.
        Host.Commands.Press(hud + "ManualShoot/Reload");
        Run(1.75f);
        Assert.Equal("30", Text(hud + "Ammo/CurrentAmmo"));
    }

    [Fact]
    public void HitsFromTheBotShowAndHealThenItsKillShowsTheKillerAndTheKillCamBeforeTheRespawn()
    {
        StartToMenu();
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL, killCam: true);
        Bot bot = AddBot(lobby, "Robo");
        Join(lobby);
        WaitForSync();
        Transform body = Spawn();
        Player player = body.GetComponent<Player>();
        Vector3 behind = body.position - body.forward * 5f;
        Transform killer = SpawnBot(bot, behind);

        // A body hit from the bot (20 damage): the indicator of where it came from, the health bar at 80 %.
        bot.Shoot(player.GetId(), false, 5f, behind);
        Frames.RunUntil(() => body.Find("HUD/HitIndicators").GetComponentInChildren<HitIndicator>() != null);
        float hit = Time.time;
        Frames.RunUntil(() => HealthBar(player) < 1f);
        Assert.Equal(0.8f, HealthBar(player), 3);
        // The settings (healing: after 5 s without damage, 5 every 0.5 s) heal it back to full.
        Frames.RunUntil(() => Me(lobby).Health > 80f, 10f);
        Assert.InRange(Time.time - hit, 4.9f, 7f);
        Frames.RunUntil(() => HealthBar(player) == 1f);

        // Killed by the bot: the kill screen with its name and loadout, and the kill cam on it for 4 s.
        for (int i = 0; i < 5; i++)
        {
            bot.Shoot(player.GetId(), false, 5f, behind);
        }
        Frames.RunUntil(() => Active("Manager/Canvas/KillScreen"));
        float death = Time.time;
        Assert.Equal("Robo", Text("Manager/Canvas/KillScreen/Killer"));
        Assert.Equal(ObjectNames.Get("w16"), Text("Manager/Canvas/KillScreen/Weapon/Name"));
        Assert.Equal(ObjectNames.Get("w17"), Text("Manager/Canvas/KillScreen/Loadout/Secondary/Name"));
        Assert.False(Active("Manager/Canvas/KillScreen/Loadout/Special"));
        Assert.Same(killer.GetComponent<Player>(), UnityEngine.Object.FindObjectOfType<KillCamera>().killer);
        Frames.RunUntil(() => Active("Manager/Canvas/SpawnScreen/Spawn"));
        Assert.InRange(Time.time - death, 3.9f, 4.2f);
        Assert.False(Active("Manager/Canvas/KillScreen"));
        Assert.Equal((1, 1), (Me(lobby).Deaths, Server.Find(lobby.Id).Players.Find(p => p.Id == bot.Id).Kills));

        body = Spawn();
        Assert.False(Active("Manager/Canvas/SpawnScreen"));
        Assert.Equal((true, 100f), (Me(lobby).Alive, Me(lobby).Health));
    }

    /// <summary>The health bar's fill (its material's _Progress).</summary>
    private static float HealthBar(Player player)
    {
        return player.GetComponent<PlayerUI>().healthBar.material.GetFloat("_Progress");
    }

    /// <summary>Runs the game for the given seconds of game time.</summary>
    private static void Run(float seconds)
    {
        float end = Time.time + seconds;
        Frames.RunUntil(() => Time.time >= end);
    }

    /// <summary>A kill-feed name without its colour tag.</summary>
    private static string Plain(string text)
    {
        return System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "");
    }

    /// <summary>The spawn screen's button; runs until the player's object has started.</summary>
    private static Transform Spawn()
    {
        Host.Commands.Press("Manager/Canvas/SpawnScreen/Spawn");
        NetPlayer me = Manager.Network().GetLocalPlayer();
        Frames.RunUntil(() => me.gameObject && me.gameObject.name.StartsWith("Player#"));
        Engine.Step(1f / 30f);
        return me.gameObject.transform;
    }

    /// <summary>The bot spawns and moves to the position as soon as it is created, before the game has run a frame
    /// to make its object; runs until its object is there.</summary>
    private static Transform SpawnBot(Bot bot, Vector3 position)
    {
        int created = bot.Received(NetworkManager.PacketId.CREATE).Count(p => p[1] == bot.Id);
        bot.Send((byte)NetworkManager.PacketId.PLAYER_SPAWN);
        NetPlayer other = Manager.Network().GetPlayer(bot.Id);
        System.Threading.SpinWait.SpinUntil(() => bot.Received(NetworkManager.PacketId.CREATE).Count(p => p[1] == bot.Id) > created, 5000);
        Place(bot, position);
        System.Threading.Thread.Sleep(300);
        Frames.RunUntil(() => other.gameObject && other.gameObject.transform.position == position);
        return other.gameObject.transform;
    }

    /// <summary>The bot's own state (RPC_SMOOTH_SYNC, as SmoothSync sends it): standing at the position, facing -z.</summary>
    private static void Place(Bot bot, Vector3 position)
    {
        bot.Send(NetUtil.QuickWrite(w =>
        {
            w.Write((byte)NetworkManager.PacketId.RPC);
            w.Write(Ids.RPC_SMOOTH_SYNC);
            w.Write(Environment.TickCount & int.MaxValue);
            foreach (float value in new[] { position.x, position.y, position.z, 0f, 1f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f })
            {
                w.Write(value);
            }
        }));
    }

    /// <summary>A finger swiping across the screen (the touch look) to turn the body by the angle.</summary>
    private static void Turn(float degrees)
    {
        // MouseLookController turns by the swipe's pixels times the sensitivity (5) a second.
        Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(640f, 360f) });
        Engine.Step(1f / 30f);
        Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(640f + degrees * 6f, 360f) });
        Engine.Step(1f / 30f);
        Input.SetTouches();
    }

    /// <summary>Holds the joystick's knob towards the world direction (zero: lets it go), as a finger would.</summary>
    private static void Stick(Transform body, Vector3 direction)
    {
        JoystickController stick = body.Find("HUD/Joystick/Knob").GetComponent<JoystickController>();
        Vector2 centre = stick.transform.parent.position;
        var pointer = new PointerEventData(EventSystem.current) { pointerId = 0, position = centre };
        if (direction == Vector3.zero)
        {
            stick.OnPointerUp(pointer);
            return;
        }
        Vector3 local = body.InverseTransformDirection(direction);
        stick.OnPointerDown(pointer);
        pointer.position = centre + new Vector2(local.x, local.z).normalized * 150f;
        stick.OnDrag(pointer);
    }
}
