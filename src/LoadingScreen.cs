/*
 * Loading screen that resets player stats on start and reveals the leave button after seven
 * seconds. When disabled, it stops that timer and notifies the current game mode, if any.
 */
using UnityEngine;
using System.Collections;

public class LoadingScreen : MonoBehaviour
{
    public GameObject leaveButton;

    void Start() {
        StartCoroutine("ShowLeave");

        PlayerStats.Reset();
    }


    void OnDisable() {
        StopCoroutine("ShowLeave");

        GameMode gameMode = Manager.GameMode();
        if (gameMode != null) {
            gameMode.AfterLoadingScreen();
        }
    }

    IEnumerator ShowLeave() {
        yield return new WaitForSeconds(7);
        leaveButton.SetActive(true);
    }

}
