/*
 * Routes local player and round events to the in-game screens, and passes them on to the tutorial
 * and the current game mode through Manager. A death shows the kill screen and, when there is no
 * kill cam, schedules the end of the death phase after 2 s. The death-end step is skipped while
 * the round-end screen is active, and MsgReset reuses that path while also hiding the round-ending
 * warning.
 */
using UnityEngine;

public class UIManager : MonoBehaviour
{
    [Header("Screens")]
    public KillScreen killScreen;
    public SpawnScreen spawnScreen;
    public RoundEndScreen roundEndScreen;
    public OverlayScreen overlayScreen;
    public SpectatorScreen spectatorScreen;
    public GameObject sceneCamera;

    [Header("Overlays")]
    public GameObject loadingIndicator;
    public GameObject roundAboutEndScreen;

    private void Update()
    {
        
    }

    public void OnLocalPlayerDeath(NetPlayer killer, byte weapon, byte level, bool killCam)
    {
        killScreen.Show(killer, weapon, level);
        if (!killCam)
        {
            // Invoke calls OnLocalPlayerDeathEnd by name 2 s later; with a kill cam, no delayed
            // call is scheduled here.
            Invoke("OnLocalPlayerDeathEnd", 2.0f);
        }
        Manager.Tutorial().OnLocalPlayerDeath();
    }

    public void OnLocalPlayerSpawn()
    {
        Manager.GameMode().HandleUIOnLocalPlayerSpawn(this);
        Manager.Tutorial().OnLocalPlayerSpawn();
    }

    public void OnLocalPlayerDeathEnd()
    {
        // Once the round-end screen is up, the game mode and tutorial receive no death-end notice.
        if (!roundEndScreen.gameObject.activeInHierarchy)
        {
            Manager.GameMode().HandleUIOnLocalPlayerDeathEnd(this);
            Manager.Tutorial().OnLocalPlayerDeathEnd();
        }
    }

    public void RoundEndsSoon()
    {
        if (!roundAboutEndScreen.activeInHierarchy)
        {
            roundAboutEndScreen.SetActive(true);
        }
    }

    public void OnRoundEnd()
    {
        killScreen.Hide();
        spawnScreen.Hide();
        sceneCamera.SetActive(false);
        roundAboutEndScreen.SetActive(false);
        // The scoreboard is taken from Manager.Game() at the moment the round ends.
        roundEndScreen.Show(Manager.Game().GetScoreboard());
    }

    public void MsgReset()
    {
        OnLocalPlayerDeathEnd();
        roundAboutEndScreen.SetActive(false);
    }
}
