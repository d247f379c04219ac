/*
 * Holds the rules that all modes share. It gathers scene spawn points on Init, picks spawn points,
 * decides who can damage whom and switches the spawn and kill screens around spawning and death.
 * Most hooks are empty or defaults, so subclasses override only what differs; Deserialize reads
 * nothing here.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class GameMode
{
    /// <summary>
    /// Team value for players outside any team; such players can be damaged by anyone.
    /// </summary>
    public const byte NO_TEAM = 0;

    public enum Mode : byte
    {
        FREE_FOR_ALL = 0,
        TEAM_DEATH_MATCH,
        TEAM_STRIKE
    }

    public enum RoundEndReason : byte
    {
        NONE = 0,
        SCORE,
        TIME,
        OPPONENT_LEFT
    }

    public GameSettings settings
    {
        get;
        internal set;
    }

    public Mode mode
    {
        get;
        internal set;
    }

    public RoundEndReason endReason = RoundEndReason.NONE;

    protected List<SpawnPoint> spawnPoints;

    public GameMode(GameMode.Mode mode, GameSettings settings)
    {
        this.mode = mode;
        this.settings = settings;

        spawnPoints = new List<SpawnPoint>();
    }

    public virtual void Init()
    {
        // Collects each object tagged SpawnPoint at call time and appends it to the points already
        // gathered.
        GameObject[] spawnObjects = UnityEngine.GameObject.FindGameObjectsWithTag("SpawnPoint");

        foreach (GameObject spawnObject in spawnObjects)
        {
            spawnPoints.Add(spawnObject.GetComponent<SpawnPoint>());    
        }
    }

    public static GameMode.Mode Random()
    {
        GameMode.Mode[] values = (GameMode.Mode[])System.Enum.GetValues(typeof(GameMode.Mode));
        // The integer Range excludes its maximum, so each Mode value is equally likely.
        return values[UnityEngine.Random.Range(0, values.Length)];
    }

    public virtual void Deserialize(BinaryReader reader)
    {
        // Do nothing
    }

    /// <summary>
    /// By default the spawn screen is shown after loading; TeamStrike shows the spectator screen
    /// instead for rounds after round 0.
    /// </summary>
    public virtual void AfterLoadingScreen()
    {
        Manager.UI().spawnScreen.Init();
        Manager.UI().spawnScreen.Show();
    }

    public virtual void OnGameEnd()
    {
        // Do nothing
    }

    public virtual void HandleUIOnLocalPlayerSpawn(UIManager ui)
    {
        ui.spawnScreen.Hide();
    }

    public virtual void HandleUIOnLocalPlayerDeathEnd(UIManager ui)
    {
        ui.killScreen.Hide();
        ui.spawnScreen.Show();
    }

    /// <summary>
    /// Picks at random among allowed points with the fewest enemies nearby, e.g. counts 0, 0, 2
    /// choose between the two zeros. Returns null when no spawn point allows the player.
    /// </summary>
    public virtual SpawnPoint GetSpawnPointForPlayer(NetPlayer player)
    {
        if (spawnPoints.Count > 0)
        {
            List<KeyValuePair<SpawnPoint, int>> points = new List<KeyValuePair<SpawnPoint, int>>();

            foreach (SpawnPoint point in spawnPoints)
            {
                if (point.CanSpawn(player))
                    points.Add(new KeyValuePair<SpawnPoint, int>(point, point.GetEnemyPlayersAround(player)));
            }

            // After sorting, the first entry holds the lowest enemy count, which the filter below
            // matches against.
            points = points.OrderBy(item => item.Value).ToList();

            List<SpawnPoint> pointsFiltered = new List<SpawnPoint>();
            pointsFiltered.AddRange(points.Where(item => item.Value == points.First().Value).Select(pair => pair.Key));
            return pointsFiltered.Count > 0 ? pointsFiltered[UnityEngine.Random.Range(0, pointsFiltered.Count)] : null;
        }

        return null;
    }

    public virtual bool CanInflictDamage(NetPlayer target, NetPlayer damager)
    {
        // Damage is allowed with no damager, for self-damage, between different teams and whenever
        // the target has team 0. Teams 1 and 1 give false; teams 1 and 2 give true.
        return damager == null || target.id == damager.id || (target.team != damager.team || target.team == NO_TEAM);
    }

    public virtual void GetTeamScores(out int ownTeam, out int enemyTeam)
    {
        ownTeam = enemyTeam = 0; // Do nothing
    }

    public virtual void OnScoreboardUpdate(List<NetPlayer> scoreboard)
    {
        // Do nothing
    }

    public virtual void OnPlayerScoreChange(NetPlayer player, short delta)
    {
        // Do nothing
    }
}
