/*
 * Announces a new level with its currency rewards and any weapon unlocked at that level. On Close
 * it claims the reward on the server before saving the level and opening the tutorial for it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LevelUp : MonoBehaviour
{
    public TutorialManager tutorial;

    public Text level;
    public Text gold;
    public Text silver;
    public GameObject loading;
    public GameObject newUnlock;
    public Image newWeapon;

    int newlevel;

    public void Show(int _level)
    {
        newlevel = _level;

        level.text = _level.ToString();
        // Each reward is a stored per-level rate times the level, truncated, e.g. 2.5 × 7 gives "+
        // 17x".
        gold.text = "+ " + (int)(PlayerPrefs.GetFloat("LEVEL_REWARDgold") * _level) + "x";
        silver.text = "+ " + (int)(PlayerPrefs.GetFloat("LEVEL_REWARDsilver") * _level) + "x";

        newUnlock.SetActive(false);
        // Weapons are looked up as w0 up to the count minus one; if several match, the last one
        // sets the sprite.
        for (int i = 0; i < StatsManager.Count<WeaponStats>(); i++)
        {
            if(_level == StatsManager.GetStats<WeaponStats>("w" + i).requiredLevel)
            {
                newUnlock.SetActive(true);
                newWeapon.sprite = Resources.Load<Sprite>("inventory/weapons/w" + i);
            }
        }
        gameObject.SetActive(true);
    }

    public void Close()
    {
        loading.SetActive(true);
        ServerRequest.CollectLevelReward(newlevel).Success(delegate (string resp)
        {
            loading.SetActive(false);
            PlayerPrefs.SetInt("PLAYER_LEVEL", newlevel);

            (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();

            gameObject.GetComponent<WindowManager>().Close();
            (FindObjectOfType(typeof(MainMenu)) as MainMenu).ShowLevelUpPlacement();
            tutorial.Show(newlevel);
        }).Error(delegate (string resp)
        {
            // A failed claim still saves the level and closes the window, but skips the level-up
            // placement.
            loading.SetActive(false);
            PlayerPrefs.SetInt("PLAYER_LEVEL", newlevel);

            (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();

            gameObject.GetComponent<WindowManager>().Close();
            tutorial.Show(newlevel);
        }).Start(this);
    }
}
