/*
 * Runs the in-match HUD. Update refreshes a low-connection warning and a battery gauge on timers,
 * and redraws the match clock and team scores every frame while the game runs. Public calls from
 * other code toggle the dialogs, pause menu, round-end tags, kill feed and start countdown.
 * MsgPostNetworkInit caches the local team, which decides which score sits on the left and which
 * header icons show. Until it runs, localTeam is 0, which the score code treats like team 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OverlayScreen : MonoBehaviour
{
    private const string KILLFEED_PLAYER = "<color={1}>{0}</color>";

    /// <summary>
    /// A server ping at or above 210 shows the low-connection warning, and any lower ping hides it
    /// again.
    /// </summary>
    private const int PING_THRESHOLD = 210;
    /// <summary>
    /// Seconds the ping check stays paused after HidePingIndicator. With the starting stamp of 0,
    /// the check first runs once Time.time reaches 20.
    /// </summary>
    private const float PING_INDICATOR_TIMEOUT = 20f;

    private const float BATTERY_REFRESH_TIMEOUT = 30f;
    
    [Header("Dialogs")]
    public GameObject quitWarning;
    public GameObject fullServer;
    public GameObject tooFewPlayers;

    [Header("Kill Feed")]
    public GameObject killfeed;
    public GameObject killfeedItemPref;

    [Header("Misc")]
    public GameObject pauseButton;
    public GameObject pauseMenu;
    public GameObject lowConnection;
    public Text roundStartCountdown;

    [Header("Battery")]
    public GameObject battery;
    public Slider batteryLevel;

    [Header("Header")]
    public GameObject scoreHeader;
    public Text time;
    public Text round;
    public Sprite humanSprite;
    public Sprite zombieSprite;

    [Header("Header - Left")]
    public Text    leftScore;
    public Image   leftColor;
    public GameObject leftIconRoot;
    public Image   leftIcon;

    [Header("Header - Right")]
    public Text    rightScore;
    public Image   rightColor;
    public GameObject rightIconRoot;
    public Image   rightIcon;

    [Header("Round End Tags")]
    public GameObject loseTag;
    public GameObject winTag;
    public GameObject drawTag;

    private float    lastPingIndicatorTime = 0.0f;
    private float    lastBatteryRefresh = 0.0f;

    private GameManager game;
    private int localTeam;

    /* mono */

    void Start()
    {
        this.game = Manager.Game();
        this.lastBatteryRefresh = Time.time;
        // SystemInfo.batteryLevel reports -1 where the level is unknown, so the gauge is hidden
        // there. Otherwise the 0 to 1 level feeds the slider directly.
        this.battery.SetActive(SystemInfo.batteryLevel != -1);
        this.batteryLevel.value = SystemInfo.batteryLevel;
    }

    void MsgPostNetworkInit()
    {
        this.localTeam = Manager.Network().GetLocalPlayer().team;

        // Free-for-all shows the color bars and team modes show icons instead. Team 1 is drawn as
        // humans, so a team-2 player sees the zombie icon on the left. Any other mode enables
        // neither.
        switch (this.game.gameMode.mode)
        {
            case GameMode.Mode.FREE_FOR_ALL:
                this.leftColor.gameObject.SetActive(true);
                this.rightColor.gameObject.SetActive(true);
                break;
            case GameMode.Mode.TEAM_DEATH_MATCH:
            case GameMode.Mode.TEAM_STRIKE:
                this.leftIconRoot.SetActive(true);
                this.rightIconRoot.SetActive(true);
                leftIcon.sprite = this.localTeam == 1 ? humanSprite : zombieSprite;
                rightIcon.sprite = this.localTeam == 1 ? zombieSprite : humanSprite;
                break;
        }

        this.scoreHeader.SetActive(true);
    }

    void Update()
    {
        // Once the pause has passed, the ping is read every frame. With no Manager or no server,
        // the ping counts as 0 and clears the warning.
        if (Time.time - this.lastPingIndicatorTime >= PING_INDICATOR_TIMEOUT)
        {
            int ping = Manager.Exists() && Manager.Network().GetServer() != null ? Manager.Network().GetServer().GetPing() : 0;

            if (ping >= PING_THRESHOLD && !lowConnection.activeInHierarchy)
                lowConnection.SetActive(true);

            if (ping < PING_THRESHOLD && lowConnection.activeInHierarchy)
                lowConnection.SetActive(false);
        }

        // This check restamps its own time, so the battery is read at most once every 30 seconds.
        if (Time.time >= this.lastBatteryRefresh + BATTERY_REFRESH_TIMEOUT)
        {
            this.lastBatteryRefresh = Time.time;
            this.battery.SetActive(SystemInfo.batteryLevel != -1);
            this.batteryLevel.value = SystemInfo.batteryLevel;
        }
        

        if (this.game.IsGameRunning())
            this.UpdateGameUI();
    }

    private void UpdateGameUI()
    {
        int timeLeft = Manager.Game().GetTimeLeft();

        // Seconds left become mm:ss, so 125 shows 02:05. A negative count shows 00:00.
        if (timeLeft >= 0)
        {
            System.TimeSpan timespan = System.TimeSpan.FromSeconds(timeLeft);
            PerformantUI.PerformantSetText(this.time, $"{timespan.Minutes:D2}:{timespan.Seconds:D2}");
        }
        else
            PerformantUI.PerformantSetText(this.time, "00:00");

        int score0, score1;
        Manager.GameMode().GetTeamScores(out score0, out score1);

        // The local team's score always goes on the left. For team 2, score1 is shown left and
        // score0 right.
        PerformantUI.PerformantSetText(this.leftScore, (this.localTeam <= 1 ? score0 : score1).ToString());
        PerformantUI.PerformantSetText(this.rightScore, (this.localTeam <= 1 ? score1 : score0).ToString());
    }

    public void Pause()
    {
        this.pauseMenu.SetActive(true);
    }

    public void Resume()
    {
        this.pauseMenu.SetActive(false);
    }

    /// <summary>
    /// Stamping the time here pauses the ping check in Update for PING_INDICATOR_TIMEOUT seconds,
    /// so the warning can't reappear at once.
    /// </summary>
    public void HidePingIndicator()
    {
        this.lastPingIndicatorTime = Time.time;
        this.lowConnection.SetActive(false);
    }

    public void SetActiveOverlays(bool active)
    {
        this.pauseButton.SetActive(active);
        this.scoreHeader.SetActive(active);
    }

    public void ToggleScoreboard()
    {
        SpawnScreen spawnScreen = Manager.UI().spawnScreen;

        // The spawn button is active only when the spawn screen was opened for spawning, and then
        // this toggle does nothing. Otherwise it flips the stats-only view on or off.
        if (!spawnScreen.spawn.gameObject.activeInHierarchy)
        {
            if (spawnScreen.gameObject.activeInHierarchy)
                spawnScreen.Hide();
            else
                spawnScreen.ShowStats();
        }
    }

    /// <summary>
    /// A score of 0 leaves at once. With any other score, the first call only opens the warning,
    /// and a second call while it is open disconnects, loads the Menu scene and tracks which
    /// control was used.
    /// </summary>
    public void Quit(bool leaveButton)
    {
        NetPlayer localPlayer = Manager.Network().GetLocalPlayer();
        NetPlayer.Points points = localPlayer != null ? localPlayer.points : new NetPlayer.Points();

        if (quitWarning.activeInHierarchy || points.score == 0)
        {
            Manager.Network().Disconnect();
            Manager.UI().sceneCamera.SetActive(true);

            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");

            if(leaveButton)
                AnalyticsManager.Track("Leave Button");
            else
                AnalyticsManager.Track("Quit Game");
        }
        else
            quitWarning.SetActive(true);
    }

    public void ShowRoundEndTag(bool draw, bool won)
    {
        this.loseTag.SetActive(!draw && !won);
        this.winTag.SetActive(!draw && won);
        this.drawTag.SetActive(draw);
    }

    public void HideRoundEndTag()
    {
        this.loseTag.SetActive(false);
        this.winTag.SetActive(false);
        this.drawTag.SetActive(false);
    }

    /* killfeed */

    public void AddFeed(NetPlayer target, NetPlayer killer, byte weapon, bool headshot)
    {
        // Only a suicide or a kill with a known killer gets an entry.
        if (target == null || (killer == null && weapon != Player.SUICIDE_DEATH))
            return;

        KillfeedItem killfeedItem = this.CreateFeed();

        // A suicide entry puts the victim's colored name, cut by Util.MaxLength to 12, plus a
        // localized suffix in the first slot. It leaves the second slot, the icon and the headshot
        // mark empty.
        if (weapon == Player.SUICIDE_DEATH)
        {
            killfeedItem.player1.text = $"<color={Player.GetPlayerColorStatic(target)}>{Util.MaxLength(target.name, 12)}</color>";
            killfeedItem.player1.text += " " + SimpleLocalization.I18n.Get("feed.player.suicide");
            killfeedItem.player2.text = null;
            killfeedItem.icon.SetActive(false);
            killfeedItem.headshot.SetActive(false);
        }
        else if (killer != null)
        {
            killfeedItem.player1.text = $"<color={Player.GetPlayerColorStatic(killer)}>{Util.MaxLength(killer.name, 12)}</color>"; 
            killfeedItem.player2.text = $"<color={Player.GetPlayerColorStatic(target)}>{Util.MaxLength(target.name, 12)}</color>";
            // The weapon byte picks the sprite by resource path, so weapon 7 loads
            // inventory/weapons/w7.
            killfeedItem.weapon.sprite = Resources.Load<Sprite>("inventory/weapons/w" + weapon);
            killfeedItem.headshot.SetActive(headshot);
        }
    }

    public void AddFeed(NetPlayer player, bool joined)
    {
        KillfeedItem killfeedItem = this.CreateFeed();
        killfeedItem.player1.text  = $"<color={Player.GetPlayerColorStatic(player)}>{Util.MaxLength(player.name, 12)}</color>";
        killfeedItem.player1.text += " " + SimpleLocalization.I18n.Get("feed.player." + (joined ? "joined" : "left"));
        killfeedItem.player2.text = null;
        killfeedItem.icon.SetActive(false);
        killfeedItem.headshot.SetActive(false);
    }

    private KillfeedItem CreateFeed()
    {
        // New entries become the first child of the feed, which puts the newest on top. The scale
        // is reset because SetParent keeps world scale by default.
        var feed = Instantiate(killfeedItemPref);
        feed.transform.SetParent(killfeed.transform);
        feed.transform.SetSiblingIndex(0);
        feed.transform.localScale = new Vector3(1, 1, 1);
        return feed.GetComponent<KillfeedItem>();
    }

    public void StartCountdown(int seconds)
    {
        StartCoroutine(this.DoCountdown(seconds));
    }

    /// <summary>
    /// Counts down one step per second, so 3 shows 3, 2, 1 and then the localized go label. The
    /// label's animation replays on each step, and the label hides after seconds + 1 waits.
    /// </summary>
    private IEnumerator DoCountdown(int seconds)
    {
        this.roundStartCountdown.gameObject.SetActive(true);

        for (int i = seconds; i >= 0; i--)
        {
            this.roundStartCountdown.text = i > 0 ? i.ToString() : SimpleLocalization.I18n.Get("label.go");
            this.roundStartCountdown.GetComponent<Animation>().Play();

            yield return new WaitForSeconds(1.0f);
        }

        this.roundStartCountdown.gameObject.SetActive(false);
    }
}
