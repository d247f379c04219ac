/*
 * Reports the local player's score and the best score among all other players as the two team
 * scores. Both are recomputed on each scoreboard update.
 */
using System.Collections.Generic;
using System.Linq;

public class FreeForAll : GameMode
{
    private int ownScore = 0;
    private int bestScore = 0;

    public FreeForAll(GameSettings settings) : base(GameMode.Mode.FREE_FOR_ALL, settings)
    {
    }

    public override void GetTeamScores(out int ownTeam, out int enemyTeam)
    {
        ownTeam = ownScore;
        enemyTeam = bestScore;
    }

    public override void OnScoreboardUpdate(List<NetPlayer> scoreboard)
    {
        NetPlayer own = Manager.Network().GetLocalPlayer();
        // With no local player, nothing is excluded. An empty list gives null, which gives a best
        // score of 0.
        NetPlayer best = scoreboard.Where(p => own == null || p.id != own.id).OrderByDescending(p => p.points.score).FirstOrDefault();

        ownScore  = own != null ? own.points.score : 0;
        bestScore = best != null ? best.points.score : 0;
    }
}
