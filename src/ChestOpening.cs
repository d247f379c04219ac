/*
 * Runs the chest-opening scene. OpenChest spends one locally stored chest and swaps the menu and
 * main camera for the chest camera. BeginOpening, also reached through ChestCamera, shows the
 * chest model and asks the server for the reward. A successful reply starts the chest animation
 * and hands the reward to ChestReward after a delay. CloseOpening hides the model and refreshes
 * the menu, and ShowMainMenu undoes the camera and menu swap; chestID and forceOpening are set by
 * OpenChest and read by every later step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChestOpening : MonoBehaviour
{
    public GameObject mainCamera;
    public GameObject mainMenu;
    public GameObject chestCamera;
    public GameObject menuHeader;
    public GameObject parent;
    public GameObject groundSplash;
    public ChestReward chestReward;

    private string chestID;
    private bool forceOpening;

    public void OpenChest(string chestID, bool forceOpening = false)
    {
        // The stored count drops by one as soon as the opening starts, before any server reply.
        PlayerPrefs.SetInt("ACCOUNT_" + chestID, PlayerPrefs.GetInt("ACCOUNT_" + chestID) - 1);
        this.chestID = chestID;
        mainCamera.SetActive(false);
        mainMenu.SetActive(false);
        chestCamera.SetActive(true);
        menuHeader.SetActive(false);
        gameObject.SetActive(true);
        this.forceOpening = forceOpening;
    }

    public void BeginOpening()
    {
        getChest().SetActive(true);
        groundSplash.SetActive(true);

        ServerRequest.OpenChest(chestID).Success((resp) =>
        {
            var node = SimpleJSON.JSON.Parse(resp);
            var success = node["success"].AsBool;
            if (success)
            {
                // The reward node is parsed again from its text, and its quoted path is stripped
                // of quotes so it can serve as a resource path.
                var parsedNode = SimpleJSON.JSON.Parse(node["reward"].ToString());
                var value = parsedNode["value"].AsInt;
                var path = parsedNode["path"].ToString().Replace("\"", string.Empty);
                getChest().GetComponent<Animator>().SetBool("isReady", true);

                Debug.Log(path);
                // The reward panel appears 1.4 s after the animator's isReady flag is set.
                StartCoroutine(showReward(value, path));
            }
            else
            {
                Debug.Log("invalide chest opening!");
                CloseOpening();
            }
        }).Start(this);
    }

    public void OpenAnotherChest()
    {
        // Each further opening spends another stored chest of the same ID.
        PlayerPrefs.SetInt("ACCOUNT_" + chestID, PlayerPrefs.GetInt("ACCOUNT_" + chestID) - 1);
        getChest().SetActive(false);
        groundSplash.SetActive(false);
        // After a 0.75 s pause, the same chest goes through BeginOpening again.
        StartCoroutine(restartOpening());
    }

    private IEnumerator restartOpening()
    {
        yield return new WaitForSeconds(0.75f);
        BeginOpening();
    }

    public void CloseOpening()
    {
        getChest().SetActive(false);
        groundSplash.SetActive(false);
        (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();
        MenuUtil.UpdateUserInventory(this, null);
        chestCamera.GetComponent<Animator>().SetBool("isInactive", true);
    }

    public void ShowMainMenu()
    {
        mainCamera.SetActive(true);
        mainMenu.SetActive(true);
        chestCamera.SetActive(false);
        menuHeader.SetActive(true);
        gameObject.SetActive(false);
    }

    private IEnumerator showReward(int value, string path)
    {
        yield return new WaitForSeconds(1.4f);
        chestReward.Show(value, path, chestID, forceOpening);
    }

    public GameObject getChest()
    {
        // The chest model is the parent's child at the index that MenuUtil.GetIndex returns for
        // chestID.
        return parent.transform.GetChild(MenuUtil.GetIndex(chestID)).gameObject;
    }

}
