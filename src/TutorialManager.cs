using UnityEngine;

/// <summary>
/// The menu tutorial: one panel per level (panels[level - 1], null where a level has none), each shown
/// once. The first level's panel also starts the in-game tutorial.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public GameObject[] panels;

    public void Show(int level)
    {
        if (level < 1 || level > panels.Length || panels[level - 1] == null || PlayerPrefs.GetInt("TUTORIAL_SHOWN_" + level, 0) == 1)
        {
            return;
        }
        PlayerPrefs.SetInt("TUTORIAL_SHOWN_" + level, 1);
        if (level == 1)
        {
            PlayerPrefs.SetInt("TUTORIAL_ACTIVE", 1);
        }
        gameObject.SetActive(true);
        panels[level - 1].SetActive(true);
    }

    public void Close()
    {
        foreach (GameObject panel in panels)
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }
        }
        gameObject.SetActive(false);
    }
}
