/*
 * Serves as both the spawn screen and the stats view. Init sets the headers for the game mode, and
 * Show or ShowStats opens the panel with or without the spawn button. MsgScoreboardUpdate rebuilds
 * both player lists from the scoreboard. Spawn and despawn messages only refresh the row dimming.
 * Init should run first, because its cached local team decides list sides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpawnScreen : MonoBehaviour
{
    [Header("Spawn")]
    public Button spawn;
    public Text spawnText;

    [Header("Design")]
    public GameObject ffaHeader;
    public GameObject tdmHeader;
    public GameObject verticalSeperator;

    [Header("List")]
    public Text      leftHeader;
    public Text      rightHeader;
    public GameObject leftList;
    public GameObject rightList;
    public GameObject leftItemPrefab;
    public GameObject rightItemPrefab;

    /* state */
    private int localTeam;

    /* present */

    public void Spawn()
    {
        // Spawning is only a request: a single-byte PLAYER_SPAWN packet goes to the server, and
        // the tutorial stage is marked at once.
        Manager.Network().GetServer().SendReliableOrdered(new byte[] { (byte)NetworkManager.PacketId.PLAYER_SPAWN });
        Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.SPAWN);
    }

    public void Init()
    {
        this.localTeam = Manager.Network().GetLocalPlayer().team;

        switch (Manager.GameMode().mode)
        {
            case GameMode.Mode.FREE_FOR_ALL:
                this.ffaHeader.SetActive(true);
                this.tdmHeader.SetActive(false);
                this.verticalSeperator.SetActive(false);
                break;
            case GameMode.Mode.TEAM_DEATH_MATCH:
            case GameMode.Mode.TEAM_STRIKE:
                this.ffaHeader.SetActive(false);
                this.tdmHeader.SetActive(true);
                this.verticalSeperator.SetActive(true);
                // The left header always names the local team, so team 1 sees humans on the left
                // and any other team sees zombies on the left.
                this.leftHeader.text  = SimpleLocalization.I18n.Get("label.team." + (this.localTeam == 1 ? "humans" : "zombies")).ToUpper();
                this.rightHeader.text = SimpleLocalization.I18n.Get("label.team." + (this.localTeam == 1 ? "zombies" : "humans")).ToUpper();
                break;
        }
    }

    public void Show()
    {
        Manager.UI().sceneCamera.SetActive(true);
        // OverlayScreen.ToggleScoreboard checks this active button to tell this view from
        // ShowStats.
        this.spawn.gameObject.SetActive(true);
        this.gameObject.SetActive(true);
        this.MsgScoreboardUpdate();
    }

    public void ShowStats()
    {
        this.spawn.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        this.MsgScoreboardUpdate();
    }

    public void Hide()
    {
        Manager.UI().sceneCamera.SetActive(false);
        this.gameObject.SetActive(false);
    }

    public void MsgScoreboardUpdate()
    {
        // The lists are cleared first so each call rebuilds them. With no game mode they stay
        // empty.
        Util.DestroyChildren(this.leftList);
        Util.DestroyChildren(this.rightList);

        if (Manager.GameMode() != null)
        {
            GameMode.Mode mode = Manager.GameMode().mode;
            GameSettings settings = Manager.GameMode().settings;
            var scoreboard = Manager.Game().GetScoreboard();

            for (int i = 0; i < scoreboard.Count; i++)
            {
                NetPlayer player = scoreboard[i];
                bool left = true;

                switch (mode)
                {
                    // Free-for-all splits by position against the lobby size, not the current
                    // count, so maxPlayers 7 puts the first ceil(3.5) = 4 entries on the left.
                    case GameMode.Mode.FREE_FOR_ALL: left = i < Mathf.CeilToInt(settings.maxPlayers / 2f); break;
                    case GameMode.Mode.TEAM_DEATH_MATCH:
                    case GameMode.Mode.TEAM_STRIKE: left = player.team == this.localTeam; break;
                }

                // worldPositionStays is false, so each row keeps the prefab's local layout inside
                // its list.
                GameObject item = Instantiate<GameObject>(left ? this.leftItemPrefab : this.rightItemPrefab, left ? this.leftList.transform : this.rightList.transform, false);
                item.GetComponent<ScoreboardItem>().Set(player);
            }
        }
    }

    /* recieved */

    public void MsgPlayerSpawn()
    {
        this.UpdateStates();
    }

    public void MsgPlayerDespawn()
    {
        this.UpdateStates();
    }

    private void UpdateStates()
    {
        this.UpdateStates(this.leftList.transform);
        this.UpdateStates(this.rightList.transform);
    }

    /// <summary>
    /// Every child of the list is expected to carry a ScoreboardItem.
    /// </summary>
    private void UpdateStates(Transform root)
    {
        for (int i = 0; i < root.childCount; i++)
            root.GetChild(i).GetComponent<ScoreboardItem>().UpdateState();
    }
}
