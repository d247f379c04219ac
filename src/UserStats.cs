/*
 * Writes the player's kills, deaths and kill/death ratio as three localized lines, once, when the
 * object starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserStats : MonoBehaviour
{
    public Text userStats;

    void Start()
    {
        userStats.text = SimpleLocalization.I18n.Get("label.kills") + ": " + PlayerStats.GetKills() + "\n" +
            SimpleLocalization.I18n.Get("label.death") + ": " + PlayerStats.GetDeaths() + "\n" +
            SimpleLocalization.I18n.Get("label.kd") + ": " + PlayerStats.GetKD();
    }
}
