/*
 * Fills one scoreboard row with a player's name, level, kills, deaths and score.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreboardItem : MonoBehaviour
{
    public Text playerName, level, kills, deaths, score;

    private NetPlayer player;

    public void Set(NetPlayer player)
    {
        this.player = player;
        this.playerName.text = player.name;
        this.level.text = "lv. " + player.level.ToString();
        this.kills.text = player.points.kills.ToString();
        this.deaths.text = player.points.deaths.ToString();
        this.score.text = player.points.score.ToString();

        UpdateState();
    }

    public void UpdateState()
    {
        // A row drops to half alpha when the player's game object compares equal to null. The
        // level text keeps its alpha.
        float alpha = this.player.gameObject == null ? .5f : 1f;

        PerformantUI.PerformantSetAlpha(this.playerName, alpha);
        PerformantUI.PerformantSetAlpha(this.kills, alpha);
        PerformantUI.PerformantSetAlpha(this.deaths, alpha);
        PerformantUI.PerformantSetAlpha(this.score, alpha);
    }
}
