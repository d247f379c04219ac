/*
 * Builds a grid of video tiles from a server list of YouTube video ids, each filled from a
 * separate statistics request with its thumbnail, title, channel, and view and like counts. Each
 * tile is named after its video id so OpenVideo can open that video, and each loaded id is marked
 * in PlayerPrefs. Tiles appear in the order their requests answer.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class YouTubeSpace : MonoBehaviour
{
    public GameObject videoPrefab;
    public GameObject gridParent;
    public GameObject loading;
    public GameObject newCommunity;
    public GameObject newYouTube;

    void Start()
    {
        // Hides the community badge only when the YouTube badge was showing, then clears the
        // YouTube badge.
        if (newYouTube.activeSelf)
        {
            newCommunity.SetActive(false);
        }
        newYouTube.SetActive(false);

        ServerRequest.GetYouTubeSpace().Success(delegate (string resp)
        {
            JSONNode _json = JSON.Parse(resp);
            foreach (KeyValuePair<string, JSONNode> entry in _json.AsObject)
            {
                ServerRequest.GetYouTubeStatistics(entry.Value).Success(delegate (string resp2)
                {
                    JSONNode _entry = JSON.Parse(resp2);
                    GameObject video = Instantiate(videoPrefab, gridParent.transform);

                    // Only the first item of each statistics answer is used; quotes kept in the
                    // JSON text are stripped.
                    StartCoroutine(DownloadSprite(_entry["items"].AsArray[0]["snippet"]["thumbnails"]["high"]["url"].ToString().Replace("\"", string.Empty), video.transform.GetChild(1).GetChild(0).GetComponent<Image>()));
                    video.transform.GetChild(2).GetComponent<Text>().text = _entry["items"].AsArray[0]["snippet"]["title"].ToString().Replace("\"", string.Empty);
                    video.transform.GetChild(3).GetComponent<Text>().text = SimpleLocalization.I18n.Get("menu.youtube.video.statistic",
                        _entry["items"].AsArray[0]["snippet"]["channelTitle"],
                        _entry["items"].AsArray[0]["statistics"]["viewCount"],
                        _entry["items"].AsArray[0]["statistics"]["likeCount"]).Replace("\"", string.Empty);
                    video.name = entry.Value;
                    video.SetActive(true);

                    PlayerPrefs.SetInt("YOUTUBE_SPACE_" + (string)entry.Value, 1);

                    // The spinner is hidden once the first tile is built.
                    loading.SetActive(false);
                }).Start(this);
            }
        }).Start(this);
    }

    IEnumerator DownloadSprite(string url, Image image)
    {
        using (WWW www = new WWW(url))
        {
            yield return www;
            // The sprite covers the whole downloaded texture, with its pivot at the bottom-left
            // corner.
            image.sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0, 0));
        };
    }

    public void OpenVideo(GameObject obj)
    {
        AnalyticsManager.Track("Open YouTube Video");
        // The tile's name holds the video id set when the tile was built.
        Application.OpenURL("https://www.youtube.com/watch?v=" + obj.name);
    }

    public void OpenOwnYouTube()
    {
        AnalyticsManager.Track("Open YouTube");
        Application.OpenURL("https://www.youtube.com/channel/UCexamplechannel00000000");
    }
}
