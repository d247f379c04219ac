/*
 * Keeps two team scores. Deserialize replaces them with two 16-bit values read from the stream.
 * Score deltas go to team 1 for its players; every other team value adds to team 2.
 */
using System.IO;

public class TeamDeathMatch : GameMode
{
    internal int team1 = 0;
    internal int team2 = 0;

    public TeamDeathMatch(GameSettings settings) : base(GameMode.Mode.TEAM_DEATH_MATCH, settings)
    {
    }

    public override void GetTeamScores(out int team1, out int team2)
    {
        team1 = this.team1;
        team2 = this.team2;
    }

    public override void Deserialize(BinaryReader reader)
    {
        team1 = reader.ReadInt16();
        team2 = reader.ReadInt16();
    }

    public override void OnPlayerScoreChange(NetPlayer player, short delta)
    {
        if (player.team == 1)
            team1 += delta;
        else
            team2 += delta;
    }
}
