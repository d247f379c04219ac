/*
 * Shows how many c4 chests the player holds and, when asked, opens the chest menu through its
 * button and starts opening a c4 chest.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeasonReward : MonoBehaviour
{
    public Text count;

    public Button chestMenu;
    public ChestOpening chestOpening;

    public void Show()
    {
        count.text = "x" + MenuUtil.GetObjectCount("c4").ToString();
        gameObject.SetActive(true);
    }

    public void OpenChests()
    {
        chestMenu.onClick.Invoke();
        chestOpening.OpenChest("c4", true);
    }
}
