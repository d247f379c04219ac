using System;
using System.Linq;
using Backend;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WeaponTests : MatchTest
{
    private Player me;
    private string hud;

    [Fact]
    public void AGrenadeFromTheButtonExplodesAfterItsFuseHurtingLessFartherAndNoOneBehindAWall()
    {
        Account.Grenades = 2;
        StartToMenu();
        PlayerPrefs.SetString("EXTENSION_w16", "el0");
        // The player faces the Factory's long crate (z 4.75 to 7.25) from 1.75 m: the grenade drops at its foot.
        Lobby lobby = JoinAndSpawn(new Vector3(6f, 0f, 3f));
        Bot near = BotAt(lobby, new Vector3(6f, 0f, 0.5f));
        Bot behind = BotAt(lobby, new Vector3(6f, 0f, 8.5f));
        // The laser sight's dot lies on the crate.
        var dot = new ParticleSystem.Particle[1];
        Assert.Equal(1, Host.Commands.Find(me.name + "/Pivot/Weapons/w16/Laser Dot").GetComponent<ParticleSystem>().GetParticles(dot));
        Assert.Equal(4.75f, dot[0].position.z, 2);
        Assert.Equal("2", Text(hud + "ManualShoot/Grenade/Count"));

        Host.Commands.Press(hud + "ManualShoot/Grenade");
        float thrown = Time.time;
        Engine.Step(1f / 30f);
        Assert.Equal(("1", false), (Text(hud + "ManualShoot/Grenade/Count"), Interactable(hud + "ManualShoot/Grenade")));
        // The bot is told of the throw (origin and force).
        Frames.RunUntil(() => near.Received(NetworkManager.PacketId.RPC).Any(p => p[1] == me.GetId() && p[2] == Ids.RPC_LOGIC_THROW_GRENADE && p.Length == 27));
        Frames.RunUntil(() => GameObject.Find("Explosion(Clone)"));
        Assert.InRange(Time.time - thrown, 3f, 3.05f);
        Assert.True(Interactable(hud + "ManualShoot/Grenade"));
        // The thrower (1.7 m away) loses more than the near bot (4.2 m), both less than the full 80; the crate shields the other.
        Frames.RunUntil(() => Health(lobby, near.User) < 100f && Health(lobby, user) < 100f);
        float mine = 100f - Health(lobby, user), nears = 100f - Health(lobby, near.User);
        Assert.True(80f > mine && mine > nears && nears > 0f, mine + " " + nears);
        Assert.Equal(100f, Health(lobby, behind.User));
    }

    [Fact]
    public void TheGrenadeLauncherFiresAGrenadeThatExplodesOnImpactSparingItsShooter()
    {
        StartToMenu();
        PlayerPrefs.SetString("SPECIAL_WEAPON", "w15");
        Lobby lobby = JoinAndSpawn(new Vector3(0f, 0f, -8f));
        Bot bot = BotAt(lobby, Vector3.zero);

        Fire("w15");
        Frames.RunUntil(() => Health(lobby, bot.User) < 100f);
        Engine.Step(1f / 30f);
        Assert.Equal("3", Text(hud + "Ammo/CurrentAmmo"));
        // It hit the bot: nearly the full 90 for the bot, nothing for the shooter 8 m away (within its 100 m).
        Assert.InRange(Health(lobby, bot.User), 10f, 20f);
        Assert.Equal(100f, Health(lobby, user));
    }

    [Fact]
    public void ACrossbowArrowHitsOnceAndTheNextArrowIsLoaded()
    {
        StartToMenu();
        PlayerPrefs.SetString("SPECIAL_WEAPON", "w13");
        Lobby lobby = JoinAndSpawn(new Vector3(0f, 0f, -8f));
        Bot bot = BotAt(lobby, Vector3.zero);

        Fire("w13");
        Engine.Step(1f / 30f);
        Assert.False(Active(me.name + "/Pivot/Weapons/w13/Arrow"));
        Frames.RunUntil(() => Health(lobby, bot.User) < 100f && !GameObject.Find("Arrow(Clone)"));
        Frames.RunUntil(() => Active(me.name + "/Pivot/Weapons/w13/Arrow"));
        Assert.Equal(("1", "/8"), (Text(hud + "Ammo/CurrentAmmo"), Text(hud + "Ammo/TotalAmmo")));
        Frames.RunUntil(() => bot.Received(NetworkManager.PacketId.RPC).Any(p => p[1] == bot.Id && p[2] == Ids.RPC_PLAYER_HEALTH_UPDATE));
        Assert.Equal(new[] { 30f }, bot.Received(NetworkManager.PacketId.RPC)
            .Where(p => p[1] == bot.Id && p[2] == Ids.RPC_PLAYER_HEALTH_UPDATE).Select(p => BitConverter.ToSingle(p, 3)));
    }

    [Fact]
    public void TheFlamethrowerBurnsATargetOncePerFireInterval()
    {
        StartToMenu();
        PlayerPrefs.SetString("SPECIAL_WEAPON", "w14");
        Lobby lobby = JoinAndSpawn(new Vector3(0f, 0f, -8f));
        Bot bot = BotAt(lobby, Vector3.zero);

        // In hand, its flames reach the bot 8 m ahead: 8 damage each 0.05 s at most, 13 burns to kill.
        Host.Commands.Press(hud + "WeaponSlots/Slot2");
        Frames.RunUntil(() => Health(lobby, bot.User) < 100f);
        float first = Time.time;
        Frames.RunUntil(() => bot.Received(NetworkManager.PacketId.DESTROY).Any(p => p[1] == bot.Id));
        Assert.InRange(Time.time - first, 12 * 0.05f, 2f);
        Assert.Equal(1, Me(lobby).Kills);
    }

    [Fact]
    public void PickupsRefillAmmoAndGrenadesHealAndComeBackAfterTheirIdleTime()
    {
        Account.Grenades = 1;
        StartToMenu();
        Lobby lobby = JoinAndSpawn(new Vector3(0f, 0f, -10f));
        Bot bot = BotAt(lobby, new Vector3(1.5f, 0f, 4.5f));
        // Two rounds of the rifle, the grenade thrown ahead (it lands 10 m on and comes to rest by the bot), then the pistol in hand.
        Host.Commands.Press(hud + "ManualShoot/Shoot");
        Engine.RunSeconds(0.5f);
        Host.Commands.Press(hud + "ManualShoot/Grenade");
        Engine.RunSeconds(3.1f);
        Assert.Equal(("28", "0", false), (Text(hud + "Ammo/CurrentAmmo"), Text(hud + "ManualShoot/Grenade/Count"), Interactable(hud + "ManualShoot/Grenade")));
        Frames.RunUntil(() => Health(lobby, bot.User) < 100f);
        Host.Commands.Press(hud + "WeaponSlots/Slot1");
        Frames.RunUntil(() => Active(me.name + "/Pivot/Weapons/w17"));
        for (int i = 0; i < 3; i++)
        {
            bot.Send(NetUtil.QuickWrite(w =>
            {
                w.Write((byte)NetworkManager.PacketId.PLAYER_SHOOT);
                w.Write(me.GetId());
                w.Write(false);
                w.Write(5f);
                w.Write(new byte[36]);
            }));
        }
        Frames.RunUntil(() => Health(lobby, user) == 40f);

        Walk(new Vector3(0f, 0f, -14f));
        float taken = Time.time;
        Walk(new Vector3(0f, 0f, 14f));
        Walk(new Vector3(-14f, 0f, 0f));
        Assert.Equal(("1", true), (Text(hud + "ManualShoot/Grenade/Count"), Interactable(hud + "ManualShoot/Grenade")));
        Assert.False(Active("Map/Pickups/Ammo/Hover") || Active("Map/Pickups/Grenades/Hover") || Active("Map/Pickups/Health/Hover"));
        Frames.RunUntil(() => Health(lobby, user) == 90f && Interactable(hud + "WeaponSlots/Slot0"));
        Host.Commands.Press(hud + "WeaponSlots/Slot0");
        Frames.RunUntil(() => Active(me.name + "/Pivot/Weapons/w16"));
        Assert.Equal(("30", "/90"), (Text(hud + "Ammo/CurrentAmmo"), Text(hud + "Ammo/TotalAmmo")));

        Engine.RunSeconds(taken + 19.9f - Time.time);
        Assert.False(Active("Map/Pickups/Ammo/Hover"));
        Engine.RunSeconds(0.2f);
        Assert.True(Active("Map/Pickups/Ammo/Hover"));
    }

    private static bool Interactable(string path)
    {
        return Host.Commands.Find(path).GetComponent<Button>().interactable;
    }

    /// <summary>The player steps onto the place (a frame there).</summary>
    private void Walk(Vector3 to)
    {
        me.transform.position = to;
        Engine.Step(1f / 30f);
    }

    /// <summary>Changes to the special weapon (slot 2) and, once it is in hand, taps the shoot button.</summary>
    private void Fire(string weapon)
    {
        Host.Commands.Press(hud + "WeaponSlots/Slot2");
        Frames.RunUntil(() => Active(me.name + "/Pivot/Weapons/" + weapon));
        Host.Commands.Press(hud + "ManualShoot/Shoot");
    }

    /// <summary>
    /// Joins a Free For All lobby on the Factory with the shoot button layout, spawns (the spawn screen's button)
    /// and stands at the place, facing north (+z) as spawned.
    /// </summary>
    private Lobby JoinAndSpawn(Vector3 at)
    {
        PlayerPrefs.SetInt("SETTINGS_MANUAL_SHOOT", 1);
        Lobby lobby = NewLobby(GameMode.Mode.FREE_FOR_ALL);
        Join(lobby);
        WaitForSync();
        Host.Commands.Press("Manager/Canvas/SpawnScreen/Spawn");
        NetPlayer player = Manager.Network().GetLocalPlayer();
        Frames.RunUntil(() => player.gameObject && player.gameObject.name.StartsWith("Player#"));
        player.gameObject.transform.position = at;
        me = player.GetPlayer();
        hud = me.name + "/HUD/";
        return lobby;
    }

    /// <summary>A bot that spawns at the place (its last position on the server), once the player sees it.</summary>
    private Bot BotAt(Lobby lobby, Vector3 at)
    {
        Bot bot = AddBot(lobby);
        GamePlayer player = Server.Find(lobby.Id).Players.Find(p => p.UserId == bot.User);
        (player.X, player.Y, player.Z) = (at.x, at.y, at.z);
        bot.Send((byte)NetworkManager.PacketId.PLAYER_SPAWN);
        Frames.RunUntil(() => Manager.Network().GetPlayer(bot.Id)?.gameObject);
        return bot;
    }

    private static float Health(Lobby lobby, string userId)
    {
        return Server.Find(lobby.Id).Players.Find(p => p.UserId == userId).Health;
    }
}
