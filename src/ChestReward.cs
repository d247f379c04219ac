/*
 * Reward panel filled in by ChestOpening. Show marks the reward as a new unlock or an upgrade
 * based on its resource path, toggles the jackpot decoration, loads the icon and starts two
 * coroutines: one reveals the follow-up buttons and one counts the amount up. Close hands control
 * back to ChestOpening.CloseOpening.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChestReward : MonoBehaviour
{
    
    public ChestOpening chestOpening;
    public GameObject bOpenAnother;

    public GameObject bGreat;
    public Image icon;
    public Text value;

    public Image unlockStatus;
    public GameObject jackpotBackground;
    public GameObject jackpotText;

    public Sprite unlock;
    public Sprite upgrade;

    private bool forceOpening;

    public void Show(int amount, string path, string chestID, bool forceOpening)
    {
        this.forceOpening = forceOpening;

        // The badge starts hidden; only skin and weapon paths show it.
        unlockStatus.enabled = false;

        if (path.Contains("skins"))
        {
            unlockStatus.enabled = true;
            unlockStatus.sprite = unlock;
        }
        else if (path.Contains("weapons"))
        {
            unlockStatus.enabled = true;
            // A weapon already owned, meaning a count above zero for the ID left after removing
            // the prefix, gets the upgrade badge; otherwise it gets the unlock badge.
            if (MenuUtil.GetObjectCount(path.Replace("inventory/weapons/", string.Empty)) > 0)
            {
                unlockStatus.sprite = upgrade;
            }
            else
            {
                unlockStatus.sprite = unlock;
            }
        }

        if(path.Contains("w12") || path.Contains("s6") || path.Contains("s19"))
        {
            jackpotBackground.SetActive(true);
            jackpotText.SetActive(true);
        } else
        {
            jackpotBackground.SetActive(false);
            jackpotText.SetActive(false);
        }

        gameObject.SetActive(true);

        icon.sprite = Resources.Load<Sprite>(path);
        StartCoroutine(waitForClose(chestID));
        // Counts up from 0 to the amount on this component's value Text.
        StartCoroutine(currencyAnimation(this.value, 0, amount));
    }    

    private IEnumerator waitForClose(string chestID)
    {
        bGreat.SetActive(false);
        bOpenAnother.SetActive(false);
        // Both buttons stay hidden for a quarter second before their visibility is decided.
        yield return new WaitForSeconds(0.25f);

        bOpenAnother.SetActive(PlayerPrefs.GetInt("ACCOUNT_" + chestID) > 0);
        bOpenAnother.transform.GetChild(1).GetComponent<Text>().text = SimpleLocalization.I18n.Get("button.open.another", PlayerPrefs.GetInt("ACCOUNT_" + chestID)).ToUpper();

        // With forceOpening the Great button is held back, but when no chest is left to open the
        // check below shows it anyway, so at least one button is always visible.
        bGreat.SetActive(!forceOpening);

        if (!bOpenAnother.activeSelf)
        {
            bGreat.SetActive(true);
        }

    }

    IEnumerator currencyAnimation(Text text, int oldValue, int newValue, int i = 0)
    {
        // This uses integer math. For a count from 0 to 50, step 1 gives 50*1/20 = 2 and step 10
        // gives 25. The 21 steps, 0 through 20, run 0.02 s apart, each as a new coroutine.
        var diff = (newValue - oldValue) * i / 20;
        text.text = "x" + (oldValue + diff);

        yield return new WaitForSeconds(0.02f);
        if (i < 20)
        {
            StartCoroutine(currencyAnimation(text, oldValue, newValue, i + 1));
        }
        else
        {
            // The last step writes the exact target, which the integer division also reaches at i
            // = 20.
            text.text = "x" + newValue;
        }

    }

    public void Close()
    {
        chestOpening.CloseOpening();
    }
}
