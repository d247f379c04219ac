/*
 * Shows the player's trophy count, season header and season chest count, then loads the trophy
 * leaderboard and lists it sorted by trophies, highlighting the row whose name matches the player.
 * Names are gathered in a dictionary, so each row needs a unique key before sorting.
 */
using SimpleJSON;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Trophies : MonoBehaviour
{
    [Header("Private Profile")]
    public Text trophies;
    public Text seasonHeader;
    public Text chestCount;

    [Header("Leaderboard")]
    public GameObject loading;
    public GameObject parent;
    public GameObject item;

    private void Start()
    {
        int _trophies = PlayerPrefs.GetInt("PLAYER_TROPHIES");
        trophies.text = _trophies.ToString("N0");
        seasonHeader.text = SimpleLocalization.I18n.Get("dialog.trophies.private.season.header", PlayerPrefs.GetInt("CURRENT_SEASON"));

        // One chest per started 1000 above 3000, e.g. 4500 gives 1500 / 1000 + 1 = 2; 3000 or less
        // gives 0.
        if(_trophies > 3000)
        {
            chestCount.text = "x" + ((_trophies - 3000) / 1000 + 1);
        }
        else
        {
            chestCount.text = "x0";
        }

        Dictionary<string, int> values = new Dictionary<string, int>();

        ServerRequest.GetTrophiesLeaderboard().Success(delegate (string resp)
        {
            JSONNode _json = JSON.Parse(resp);
            foreach (KeyValuePair<string, JSONNode> entry in _json.AsObject)
            {
                // A repeated username gets a random 0–99 suffix so it fits in the dictionary,
                // drawn again while the suffixed name is also taken.
                if (!values.ContainsKey(entry.Value["username"]))
                {
                    values.Add(entry.Value["username"], entry.Value["value"].AsInt);
                }
                else
                {
                    string name;
                    do
                    {
                        name = entry.Value["username"] + Random.Range(0, 100).ToString();
                    } while (values.ContainsKey(name));
                    values.Add(name, entry.Value["value"].AsInt);
                }
            }

            // Negating the value and sorting ascending lists the highest trophy counts first.
            var items = from pair in values orderby -pair.Value ascending select pair;

            int place = 0;
            foreach (KeyValuePair<string, int> entry in items)
            {
                place++;

                GameObject _item = Instantiate(item, parent.transform);

                // A suffixed duplicate of the player's name no longer matches, so only the
                // unsuffixed entry is highlighted.
                if (entry.Key.Equals(MenuUtil.UserName()))
                {
                    _item.GetComponent<Image>().color = new Color32(244, 67, 54, 255);
                }

                // Names over 18 characters are cut to 16 plus "...", e.g. a 20-character name
                // keeps its first 16.
                _item.transform.GetChild(1).GetComponent<Text>().text = place + ". " + (entry.Key.Length > 18 ? entry.Key.Substring(0, 16) + "..." : entry.Key);
                _item.transform.GetChild(2).GetComponent<Text>().text = entry.Value.ToString("N0");
            }
            loading.SetActive(false);
        }).Start(this);
    }
}
