/*
 * Builds the post-round screen. Show fills in the header, the result subtitle, the player's stats,
 * the top three names, currency, bonus and trophy figures from the final scoreboard and stored
 * PlayerPrefs values, and writes a ROUND_END result. It also preloads an interstitial ad whose
 * native callback only sets static flags. Update polls those flags to mute audio while the ad
 * plays, to show a requested ad once it has loaded, and to grant the doubled score when the reward
 * arrives.
 */
using System.Collections.Generic;
using AerServ;
using UnityEngine;
using UnityEngine.UI;

public class RoundEndScreen : MonoBehaviour
{
    /// <summary>
    /// Event codes passed to the ad callback. Any other code is ignored.
    /// </summary>
    private const int EVENT_FULL_SCREEN_AD_DID_CLOSE = 4;
    private const int EVENT_AD_LOADED = 5;
    private const int EVENT_AD_DID_REWARD = 8;

    [Header("Extern")]
    public GameObject     roundEndCamera;
    public AudioSource    inGameMusic;

    [Header("Header")]
    public Text           header;
    public Text           subtitle;

    [Header("Players")]
    public Text[]         bestPlayers;

    [Header("Bonus")]
    public GameObject     bonusWindow;
    public Text           bonusCurrency;

    [Header("Stats")]
    public GameObject     adLoadingScreen;
    public GameObject     rewardButton;

    public Text           kills;
    public Text           deaths;
    public Text           actions;
    public Text           exp;

    public Text           trohpies;
    public Text           currency0;
    public Text           currency1;
    public Text           rewardCurrency0;

    private int           ownScore;
    private bool          adShouldShow;

    /// <summary>
    /// These flags are static because the ad SDK invokes the static callback without an instance.
    /// Update reads them and clears them.
    /// </summary>
    private static bool   loaded         = false;
    private static bool   rewarded       = false;
    private static bool   isPlaying;
    private static OnAerServEvent zr;
    
    public void LoadAd()
    {
        string placementId = "YOUR_PLACEMENT_ID";
        OnAerServEvent callback = new OnAerServEvent(aerServEventCallBack);
    
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("userId", MenuUtil.UID());
    
        SDK.PreloadInterstitial(placementId, callback , parameters);
    }

    [MonoPInvokeCallback(typeof(OnAerServEvent))]
    private static void aerServEventCallBack(int eventType, string args)
    {
        switch(eventType)
        {
            
            case EVENT_AD_LOADED:
                    loaded = true;
                break;
            
            case EVENT_AD_DID_REWARD:
                rewarded = true;
                break;

            case EVENT_FULL_SCREEN_AD_DID_CLOSE:
                isPlaying = false;
                break;
         }
    }

    void Update()
    {
        if(isPlaying)
        {
            AudioListener.volume = 0f;
        } else {
            // While no ad plays, the volume comes from the stored integer setting, which defaults
            // to 1 when none is stored.
            AudioListener.volume = PlayerPrefs.GetInt("SETTINGS_VOLUME", 1);
        }

        // A request made by ShowVideoAd is honored once the load event arrives. Clearing loaded
        // keeps the same preload from being shown twice.
        if(loaded && adShouldShow)
        {
            adLoadingScreen.SetActive(false);
            loaded = false;
            isPlaying = true;

            SDK.ShowInterstitial();
        }

        // A reward is consumed once: the button goes away, the display shows double the score, and
        // the doubler request starts with this component.
        if(rewarded)
        {
            rewarded = false;
            this.rewardButton.SetActive(false);
            this.currency0.text = $"{ownScore * 2}x";
            this.currency1.text = "1x";
            ServerRequest.RoundDoubler().Start(this);
            AnalyticsManager.Track("Round Doubler");
        }
    }

    public void Show(List<NetPlayer> scoreboard)
    {
        // A new preload is requested only when none is ready.
        if(!loaded)
        {
            LoadAd();
        }

        // disable in-game sound
        this.inGameMusic.enabled = false;

        // header
        GameManager game = Manager.Game();
        string reason = "default";

        // Any other end reason keeps the default header key.
        switch (game.gameMode.endReason)
        {
            case GameMode.RoundEndReason.SCORE: reason = "score"; break;
            case GameMode.RoundEndReason.TIME: reason = "time"; break;
            case GameMode.RoundEndReason.OPPONENT_LEFT: reason = "opponent_left"; break;
        }

        this.header.text = SimpleLocalization.I18n.Get("menu.round_end.header." + reason).ToUpper();
        
        // subtitle
        NetPlayer localPlayer = Manager.Network().GetLocalPlayer();
        this.ownScore = localPlayer.points.score;
        string[] originalWeapons = new string[] {"w16", "w17", null};

        // When a test weapon is stored and the player got at least one kill, a slot whose stored
        // weapon matches it is reset: slots 0 and 1 go back to w16 and w17, and slot 2 is emptied.
        // The test key is removed.
        if(PlayerPrefs.HasKey("WEAPON_TEST") && localPlayer.points.kills > 0)
        {
            for (int i = 0; i < 3; ++i)
            {
                if(PlayerPrefs.GetString(MenuUtil.GetOriginalWeaponKey(i)).Equals(PlayerPrefs.GetString("WEAPON_TEST")))
                {
                    PlayerPrefs.DeleteKey("WEAPON_TEST");
                    if(originalWeapons[i] == null)
                    {
                        PlayerPrefs.DeleteKey(MenuUtil.GetOriginalWeaponKey(i));
                    } else {
                        PlayerPrefs.SetString(MenuUtil.GetOriginalWeaponKey(i), originalWeapons[i]);
                    }
                }
            }
        }

        PlayerStats.Send();

        // rank stays 0 unless it is set. Team modes use -2 for a win and -1 for a loss. Otherwise
        // the loop below stores the local player's 1-based place in the top three. rank selects
        // the BONUS_VALUE and TRHOPY_CHANGES keys.
        int rank = 0;

        switch (Manager.Game().gameMode.mode)
        {
            case GameMode.Mode.FREE_FOR_ALL:
                // The winner's name is read from entry 0, so the scoreboard must not be empty
                // here.
                this.subtitle.text = SimpleLocalization.I18n.Get("menu.round_end.player.won", scoreboard[0].name).ToUpper();
                break;
            case GameMode.Mode.TEAM_DEATH_MATCH:
            case GameMode.Mode.TEAM_STRIKE:
                byte localTeam = Manager.Network().GetLocalPlayer().team;

                int score0, score1;
                game.gameMode.GetTeamScores(out score0, out score1);

                // When opponents left, the local team's score becomes int.MaxValue so that team
                // wins. For local team 2, score1 is set and winningTeam becomes 2.
                if (game.gameMode.endReason == GameMode.RoundEndReason.OPPONENT_LEFT)
                {
                    if (localTeam == 1) score0 = int.MaxValue;
                    if (localTeam == 2) score1 = int.MaxValue;
                }

                byte winningTeam = (byte)(score0 > score1 ? 1 : 2);

                // Equal scores are tested first, because winningTeam falls to 2 on a tie.
                if (score0 == score1)
                    this.subtitle.text = SimpleLocalization.I18n.Get("menu.round_end.team.draw").ToUpper();
                else if (winningTeam == localTeam)
                {
                    rank = -2;
                    PlayerPrefs.SetInt("ROUND_END", 2);
                    this.subtitle.text = SimpleLocalization.I18n.Get("menu.round_end.team.won").ToUpper();
                }
                else
                {
                    rank = -1;
                    PlayerPrefs.SetInt("ROUND_END", 1);
                    this.subtitle.text = SimpleLocalization.I18n.Get("menu.round_end.team.lost").ToUpper();
                }
                break;
        }

        // stats
        this.kills.text =   localPlayer.points.kills.ToString();
        this.deaths.text =  localPlayer.points.deaths.ToString();
        this.actions.text = localPlayer.points.assists.ToString();

        this.exp.text =  (localPlayer.points.kills * PlayerPrefs.GetInt("EXP_RATIO")).ToString();

        // Only up to three rows are filled. In a team draw rank is still 0 here, so a top-three
        // place is picked up as in free-for-all.
        for (int i = 0; i < Mathf.Min(scoreboard.Count, 3); i++)
        {
            if (rank == 0 && scoreboard[i].id == localPlayer.id)
                rank = i + 1;

            this.bestPlayers[i].text = (i + 1) + ". " + scoreboard[i].name;
            this.bestPlayers[i].GetComponentInChildren<Image>().enabled = true;
        }

        this.currency0.text = $"{ownScore}x";
        this.rewardCurrency0.text =  $"{ownScore * 2}x";

        // set visible
        this.gameObject.SetActive(true);
        this.roundEndCamera.SetActive(true);
        Manager.UI().overlayScreen.SetActiveOverlays(false);

        // bonus multiplicator
        int minutes = Mathf.RoundToInt((Time.time - Api.lastJoinTime) / 60);

        if (ownScore > 0)
        {
            // The key carries the rank, so a team win reads BONUS_VALUE-2. The window shows only
            // for a positive value.
            int bonusValue = PlayerPrefs.GetInt("BONUS_VALUE" + rank) * minutes;

            this.bonusWindow.SetActive(bonusValue > 0);
            this.bonusCurrency.text = $"{bonusValue}x";
        }

        // trophies
        if (ownScore > 0)
        {
            // The format +0;-# prints positive values with a plus sign, negative values with a
            // minus sign, and zero as +0.
            string trophyText = (PlayerPrefs.GetInt("TRHOPY_CHANGES" + rank) * minutes).ToString("+0;-#");

            // A top-three place scales the TRHOPY_CHANGES1 rate by its distance inside the winning
            // half. winCount rounds half the player count up, so 7 players give 4. A rank inside
            // that half shifts down one, so rank 1 scales by 4. With 3 players winCount is 2, and
            // rank 3 scales by -1. The sign of the result sets ROUND_END to 2 or 1.
            if (rank > 0)
            {
                int winCount = (int)(scoreboard.Count / 2.0f + 0.5f);

                if (rank <= winCount)
                    rank--;

                int extra = winCount - rank;
                trophyText = (PlayerPrefs.GetInt("TRHOPY_CHANGES" + 1) * minutes * extra).ToString("+0;-#");

                if (PlayerPrefs.GetInt("TRHOPY_CHANGES" + 1) * minutes * extra > 0)
                    PlayerPrefs.SetInt("ROUND_END", 2);
                else
                    PlayerPrefs.SetInt("ROUND_END", 1);
            }

            this.trohpies.text = trophyText;
        }
        else this.trohpies.text = "+0";



    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void Leave()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Plays the ad now if a preload is ready. Otherwise it shows the loading screen and leaves the
    /// request for Update to finish.
    /// </summary>
    public void ShowVideoAd()
    {
        if(loaded)
        {
            isPlaying = true;
            loaded = false;
            SDK.ShowInterstitial();
        } else {
            adLoadingScreen.SetActive(true);
            adShouldShow = true;
        }
    }

    /// <summary>
    /// Withdraws the pending request, so a later load event won't open the ad.
    /// </summary>
    public void CancelVideoAd()
    {
        adLoadingScreen.SetActive(false);
        adShouldShow = false;
    }
}
