/*
 * Fills a weapon detail dialog with the weapon's stats in two columns and a damage-per-second
 * line, and disables swiping while it is shown.
 */
using AerServ;
using System;
using UnityEngine;
using UnityEngine.UI;

public class WeaponDetails : MonoBehaviour
{
    public Text header;
    public Text messageLeft;
    public Text messageRight;
    public Text dps;

    public Swipe swipe;

    public void Show(string name)
    {
        swipe.enabled = false;
        header.text = ObjectNames.Get(name);
        WeaponStats _weapon = StatsManager.GetStats<WeaponStats>(name);

        // Accuracy shows 40 when the stat is 0, otherwise 100 minus it; fire rate is shots per
        // second, e.g. a fireSpeed of 0.1 gives 10.
        messageLeft.text = SimpleLocalization.I18n.Get("label.damage").ToUpper() + ": " + _weapon.damage.ToString() + "\n" +
            SimpleLocalization.I18n.Get("label.accuracy").ToUpper() + ": " + (_weapon.accuracy == 0 ? 40 : 100f - _weapon.accuracy) + "\n" +
            SimpleLocalization.I18n.Get("label.fire_rate").ToUpper() + ": " + Math.Round((1f / _weapon.fireSpeed), 2) + "\n" +
            SimpleLocalization.I18n.Get("label.range").ToUpper() + ": " + _weapon.maxRange.ToString();

        messageRight.text = SimpleLocalization.I18n.Get("label.mag_size").ToUpper() + ": " + _weapon.ammoPerMagazine.ToString() + "\n" +
            SimpleLocalization.I18n.Get("label.mag_count").ToUpper() + ": " + _weapon.maxMagazines.ToString() + "\n" +
            SimpleLocalization.I18n.Get("label.reloade_time").ToUpper() + ": " + _weapon.reloadTime.ToString();

        // DPS is damage divided by fireSpeed, e.g. damage 30 at 0.1 gives 300.00.
        dps.text = SimpleLocalization.I18n.Get("label.damage_per_second").ToUpper() + ": " + (1f / _weapon.fireSpeed * _weapon.damage).ToString("0.00");
        gameObject.SetActive(true);
    }
}
