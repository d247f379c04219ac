/*
 * Tracks the running round and its countdown, keeps the sorted scoreboard and creates the active
 * game mode. StartRound records the start time and the remaining limit. FixedUpdate then derives
 * the seconds left on each physics step and triggers the UI's round-ending warning and, once only,
 * the ad load. Scoreboard updates are copied under a lock, sorted and handed to the game mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    [HideInInspector]
    public GameMode gameMode { get; internal set; }

    private const int ROUND_PRE_END_WARNING  = 30;
    private const int ROUND_PRE_END_AD_LOADING = 20;

    private readonly object scoreboardMutex = new object();
    private List<NetPlayer> scoreboard;

    private int timeLeft = -1;
    private int maxTime;
    private bool triedLoadingAd = false;
    private bool isGameRunning;
    private float startTime;

    void Awake()
    {
        scoreboard = new List<NetPlayer>();
    }

    void FixedUpdate()
    {
        if (isGameRunning)
        {
            // A settings maxTime of -1 disables the countdown, and timeLeft stays -1. With a limit
            // of 300 and StartRound(40), maxTime is 260; 10 seconds later timeLeft is 250.
            if (gameMode.settings.maxTime != -1)
                timeLeft = maxTime - (int)(Time.time - startTime);
            else
                timeLeft = -1;

			// This fires on every physics step once 30 seconds or fewer remain, not just once.
			if (timeLeft != -1 && timeLeft <= ROUND_PRE_END_WARNING)
            {
                Manager.UI().RoundEndsSoon();
            }

			// Nothing in this class resets triedLoadingAd, so the ad loads at most once for each
			// GameManager, even across rounds.
			if (timeLeft != -1 && !triedLoadingAd && timeLeft <= ROUND_PRE_END_AD_LOADING)
            {
                triedLoadingAd = true;
				Manager.UI().roundEndScreen.LoadAd();
            }
        }
    }

    public void UpdatePlayerColliders()
    {
        byte localTeam = Manager.Network().GetLocalPlayer().team;

        Manager.Network().EachPlayer((p) =>
        {
            Player player = p.GetPlayer();

            if (player != null)
            {
                // Colliders stay on for the local player, for players with team 0 and for enemies;
                // only teammates' colliders are turned off.
                player.SetCollidersEnabled(player.isLocalPlayer || p.team == 0 || p.team != localTeam);
            }
        });
    }

    public bool IsGameRunning()
    {
        return isGameRunning;
    }

    public int GetTimeLeft()
    {
        return timeLeft;
    }

    public void InitGameMode(GameMode.Mode mode, GameSettings settings)
    {
        // Only the first call creates the mode; later calls leave it unchanged.
        if (gameMode == null)
        {
            switch (mode)
            {
                case GameMode.Mode.FREE_FOR_ALL:
                    gameMode = new FreeForAll(settings);
                    break;

                case GameMode.Mode.TEAM_DEATH_MATCH:
                    gameMode = new TeamDeathMatch(settings);
                    break;

                case GameMode.Mode.TEAM_STRIKE:
                    gameMode = new TeamStrike(settings);
                    break;
            }

            gameMode.Init();
        }
    }

    public void EndGame(GameMode.RoundEndReason reason)
    {
        isGameRunning = false;
        gameMode.endReason = reason;
        gameMode.OnGameEnd();
    }

    public void StartRound(short passedTime)
    {
        isGameRunning = true;
        startTime = Time.time;
        // Subtracting passedTime shortens the limit by the seconds already elapsed. TeamStrike
        // passes 0, which restarts the full timer each round.
        maxTime = gameMode.settings.maxTime - passedTime;
    }

    public void OnPlayerSpawn(NetPlayer player)
    {
        // Spawn, despawn and scoreboard messages reach this object and its children only while the
        // scene camera is active, and no receiver is required.
        if (Manager.UI().sceneCamera.activeInHierarchy)
        {
            BroadcastMessage("MsgPlayerSpawn", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnPlayerDespawn(NetPlayer player)
    {
        if (Manager.UI().sceneCamera.activeInHierarchy)
        {
            BroadcastMessage("MsgPlayerDespawn", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void UpdateScoreboard(IEnumerable<NetPlayer> players) // Just in place, don't call in game UI loop
    {
        lock (scoreboardMutex)
        {
            scoreboard.Clear();
            scoreboard.AddRange(players);
            // Sorting is by descending score, because obj2 is compared to obj1.
            scoreboard.Sort((obj1, obj2) => obj2.points.score.CompareTo(obj1.points.score));

            if (gameMode != null)
                gameMode.OnScoreboardUpdate(scoreboard);
        }

        if (Manager.UI().sceneCamera.activeInHierarchy)
        {
            BroadcastMessage("MsgScoreboardUpdate", SendMessageOptions.DontRequireReceiver);
        }
    }

    public List<NetPlayer> GetScoreboard()
    {
        lock (scoreboardMutex)
        {
            // Returns a copy, so callers can read or change it without holding the lock.
            return new List<NetPlayer>(scoreboard);
        }
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, adding each non-local player whose
    /// isOnScreen is set.
    /// </summary>
    public void GetPlayersOnScreen(ref List<Player> onScreen)
    {
        List<Player> players = new List<Player>();

        Manager.Network().EachPlayer((p) =>
        {
            Player player = p.GetPlayer();

            if (player != null && !player.isLocalPlayer && player.isOnScreen)
            {
                players.Add(player);
            }
        });

        onScreen.AddRange(players);
    }

    public void HandleRoundStart(byte nextRound)
    {
        // The call is ignored unless the mode is Team Strike, which keeps the cast below from
        // failing.
        if (gameMode.mode != GameMode.Mode.TEAM_STRIKE) return;
        ((TeamStrike) gameMode).HandleRoundStart(nextRound);
    }

    public void HandleRoundEnd(byte winner, short score1, short score2)
    {
        if (gameMode.mode != GameMode.Mode.TEAM_STRIKE) return;
        ((TeamStrike) gameMode).HandleRoundEnd(winner, score1, score2);
    }
}
