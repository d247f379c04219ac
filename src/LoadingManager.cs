/*
 * Shows the loading screen for a match with the localized mode name, the map name, a map-specific
 * background and a random tip, and sets mode and map as Everyplay metadata.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingManager : MonoBehaviour
{
    public Text header;
    public Text subheader;
    public Text tip;

    public Image background;
    public Sprite[] images;

    public void Show(GameMode.Mode mode, string map)
    {
        gameObject.SetActive(true);

        header.text = SimpleLocalization.I18n.Get("mode." + mode.ToString().ToLower()).ToUpper();
        subheader.text = map;

        background.sprite = images[MapManager.GetId(map)];
        // Random.Range with ints excludes the upper bound, so the key ends in 01 to 03.
        tip.text = SimpleLocalization.I18n.Get("dialog.loading.tip0" + (Random.Range(0, 3)+1).ToString());

        Everyplay.SetMetadata("mode", SimpleLocalization.I18n.Get("mode." + mode.ToString().ToLower()));
        Everyplay.SetMetadata("map", map);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
