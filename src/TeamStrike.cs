/*
 * Round-based team mode whose scores come only from round results. HandleRoundStart restarts the
 * round timer; from round 1 on, it also calls DecayAll, spawns through the spawn screen and
 * refreshes the round label. HandleRoundEnd stores the scores, flashes the result and detaches and
 * grays the local camera. That camera is destroyed on the next local spawn or at game end.
 */
using System.IO;
using SimpleLocalization;
using UnityEngine;
using UnityEngine.UI;

public class TeamStrike : TeamDeathMatch
{
    private byte currentRound;
    private GameObject lastCamera;

    public TeamStrike(GameSettings settings) : base(settings)
    {
        // The base constructor sets TEAM_DEATH_MATCH, so the mode is overwritten here.
        this.mode = Mode.TEAM_STRIKE;
    }
    
    public override void Init()
    {
        base.Init();
        UpdateUI();
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        // This reads after the two team scores that the base consumes, so the stream order is
        // team1, team2, round.
        currentRound = reader.ReadByte();
    }

    public override void OnPlayerScoreChange(NetPlayer player, short delta)
    {
        // Do nothing
    }

    public override void AfterLoadingScreen()
    {
        // During round 0 the normal spawn screen is shown; later rounds open the spectator screen
        // instead.
        if (currentRound == 0)
        {
            base.AfterLoadingScreen();
        }
        else
        {
            Manager.UI().spawnScreen.Init();
            Manager.UI().spectatorScreen.Show();
            UpdateUI();
        }
    }

    public override void OnGameEnd()
    {
        Manager.UI().overlayScreen.HideRoundEndTag();
        Manager.UI().spectatorScreen.Hide();
        Manager.UI().sceneCamera.SetActive(false);
        DestroyLastCamera();
    }

    public override void HandleUIOnLocalPlayerSpawn(UIManager ui)
    {
        base.HandleUIOnLocalPlayerSpawn(ui);
        Manager.UI().spectatorScreen.Hide();
        DestroyLastCamera();

        Manager.UI().overlayScreen.StartCountdown(3);
        Manager.Network().GetLocalPlayer().GetPlayer().GetComponent<PlayerController>().BlockMethods(3);
    }

    public override void HandleUIOnLocalPlayerDeathEnd(UIManager ui)
    {
        ui.killScreen.Hide();
        ui.spectatorScreen.Show();
    }

    public void HandleRoundStart(byte nextRound)
    {
        currentRound = nextRound;
        Manager.Game().StartRound(0); // Set timer for the round
        Manager.UI().roundAboutEndScreen.SetActive(false);

        if (currentRound > 0)
        {
            PlayerDecay.DecayAll();
            Manager.UI().spawnScreen.Spawn();
            UpdateUI();
        }
    }

    public void HandleRoundEnd(byte winner, short score1, short score2)
    {
        team1 = score1;
        team2 = score2;

        if (currentRound > 0)
        {
            // A winner of 0 makes the first argument true. A winner equal to the local team makes
            // the second argument true.
            Manager.UI().overlayScreen.ShowRoundEndTag(winner == 0, winner == Manager.Network().GetLocalPlayer().team);
            Manager.UI().overlayScreen.Invoke("HideRoundEndTag", 2.0f);
        }

        // Skipped while spectating. The camera is kept in lastCamera so that a later spawn or the
        // game end can destroy it.
        if (!Manager.UI().spectatorScreen.gameObject.activeInHierarchy)
        {
            Player player = Manager.Network().GetLocalPlayer().GetPlayer(); // Store camera reference
            if (player != null)
            {
                lastCamera = player.mainCamera.gameObject;

                player.mainCamera.transform.parent = null;
                player.mainCamera.GetComponent<GrayscaleEffect>().DoManually(2.0f);
                player.GetComponent<PlayerController>().blockMethods = true;
            }
        }
    }

    private void UpdateUI()
    {
        Text roundText = Manager.UI().overlayScreen.round;
        roundText.gameObject.SetActive(currentRound > 0);
        roundText.text = I18n.Get("menu.round_index", currentRound, settings.maxScore).ToUpper();
        Manager.UI().spawnScreen.spawn.interactable = false;
        Manager.UI().spawnScreen.spawnText.text = I18n.Get(currentRound == 0 ? "menu.spawn.waiting" : "menu.spawn.spawn");
    }

    private void DestroyLastCamera()
    {
        // Unity's null check is also true for a camera that was already destroyed.
        if (lastCamera != null)
            UnityEngine.Object.Destroy(lastCamera);
        lastCamera = null;
    }
}
