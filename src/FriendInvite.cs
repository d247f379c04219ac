/*
 * Lists invited friends with their level and any referral rewards they have unlocked but not yet
 * collected, and shares an invite link. Start first turns the configured rewards into parallel
 * lists of required experience, sprite and amount. It then requests the friend list and, for each
 * friend, their experience, building one row per answer as it arrives. A reward panel is named
 * after the friend's key, so CollectReward can send that key to the server when the panel is
 * tapped.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendInvite : MonoBehaviour
{
    public GameObject list;
    public GameObject friend;

    public GameObject localLoading;
    public GameObject loading;
    public GameObject recommention;

    public GameObject[] rewards;
    public Text description;

    /// <summary>
    /// Parallel lists: index k holds the experience needed, the sprite and the amount label of the
    /// k-th reward.
    /// </summary>
    private List<int> exps = new List<int>();
    private List<Sprite> sprites = new List<Sprite>();
    private List<string> values = new List<string>();

    void OnEnable()
    {
        description.text = SimpleLocalization.I18n.Get("dialog.invite_friends.description", PlayerPrefs.GetInt("INVITED_BONUS"));
    }

    void Start()
    {
        // Reward slots are filled in enumeration order, so rewards needs at least as many entries
        // as ReferralRewards returns.
        int i = 0;
        foreach (KeyValuePair<int, string> entry in MenuUtil.ReferralRewards())
        {
            JSONNode _reward = JSON.Parse(entry.Value);

            rewards[i].GetComponent<Text>().text = "Lv." + MenuUtil.GetLevel(entry.Key);

            // Replace strips the quotes that the node's JSON text keeps around the string.
            rewards[i].transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(_reward["path"].ToString().Replace("\"", string.Empty));
            rewards[i].transform.GetChild(0).GetChild(0).GetComponent<Text>().text = _reward["value"] + "x";

            exps.Add(entry.Key);
            sprites.Add(Resources.Load<Sprite>(_reward["path"].ToString().Replace("\"", string.Empty)));
            values.Add(_reward["value"] + "x");
            i++;
        }

        ServerRequest.GetFriendInvite().Success(delegate (string resp)
        {
            // A literal "null" body means there are no invited friends, so the recommention panel
            // is shown instead of rows.
            if(resp.Equals("null"))
            {
                recommention.SetActive(true);
                localLoading.SetActive(false);
                return;
            }

            JSONNode _json = JSON.Parse(resp);
            foreach (KeyValuePair<string, JSONNode> entry in _json.AsObject)
            {
                ServerRequest.GetUserExp(entry.Key).Success(delegate (string resp2)
                {
                    int _exp = int.Parse(resp2);

                    GameObject _friend = Instantiate(friend, list.transform);

                    _friend.transform.GetChild(0).GetComponent<Text>().text = entry.Value["username"].ToString().Replace("\"", string.Empty);
                    _friend.transform.GetChild(1).GetComponent<Slider>().value = MenuUtil.GetLevel(_exp);
                    _friend.transform.GetChild(1).GetChild(2).GetComponent<Text>().text = MenuUtil.GetLevel(_exp).ToString();

                    for (int k = 0; k < exps.Count; k++)
                    {
                        // A reward shows when the friend's experience has reached its threshold
                        // and the friend's entry has no key for that threshold, e.g. 1200 exp
                        // passes a 1000 threshold unless key "1000" exists.
                        if (_exp >= exps[k] && entry.Value[exps[k].ToString()] == null)
                        {
                            _friend.transform.GetChild(2).gameObject.SetActive(true);
                            _friend.transform.GetChild(2).gameObject.name = entry.Key;

                            // Each shown reward clones the template icon into the same container;
                            // the template itself is hidden afterwards.
                            GameObject _reward = Instantiate(_friend.transform.GetChild(2).GetChild(2).GetChild(0).gameObject, _friend.transform.GetChild(2).GetChild(2));
                            _reward.GetComponent<Image>().sprite = sprites[k];
                            _reward.transform.GetChild(0).GetComponent<Text>().text = values[k];
                        }
                    }

                    _friend.transform.GetChild(2).GetChild(2).GetChild(0).gameObject.SetActive(false);
                    _friend.SetActive(true);

                    // Child 3 appears once the friend's level reaches 15.
                    if(MenuUtil.GetLevel(_exp) >= 15)
                    {
                        _friend.transform.GetChild(3).gameObject.SetActive(true);
                    }

                    // Every friend response sets this, so the spinner goes away with the first
                    // one.
                    localLoading.SetActive(false);
                }).Start(this);
            }
        }).Start(this);
    }

    public void CollectReward(GameObject rewardPanel)
    {
        AnalyticsManager.Track("Collect Friend Invite Reward");

        loading.SetActive(true);
        // The panel's name is the friend key set when the reward was shown; after success the
        // header and inventory are refreshed and the panel is hidden.
        ServerRequest.CollectReferralReward(rewardPanel.name).Success(delegate (string resp)
        {
            (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();
            MenuUtil.UpdateUserInventory(this, null);

            rewardPanel.SetActive(false);
            loading.SetActive(false);
        }).Start(this);
    }

    public void InviteFriends()
    {
        AnalyticsManager.Track("Invite Friend");

        BranchUniversalObject universalObject = new BranchUniversalObject();
        universalObject.title = SimpleLocalization.I18n.Get("share.subject");
        universalObject.contentDescription = SimpleLocalization.I18n.Get("share.body");
        // The link carries the sender's id and name as metadata; the share callback only logs the
        // result.
        universalObject.metadata.Add("userId", MenuUtil.UID());
        universalObject.metadata.Add("userName", MenuUtil.UserName());

        BranchLinkProperties linkProperties = new BranchLinkProperties();
        linkProperties.feature = "referralFriend";

        Branch.shareLink(universalObject, linkProperties, SimpleLocalization.I18n.Get("share.intro"), delegate (Dictionary<string, object> parameters, string error)
        {
            if (error != null)
            {
                Debug.LogError("Branch.shareLink failed: " + error);
            }
            else
            {
                Debug.Log("Branch.shareLink shared params: " + parameters);
            }
        });
    }
}
