/*
 * Fills a detail panel for one weapon extension and shows either a buy button with price and
 * currency or an equip toggle, depending on whether the player owns that extension for the weapon.
 * Ownership and equipped state come from PlayerPrefs keyed by weapon and extension name. Action
 * closes the panel and hands the stored object to the extensions menu in both cases.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ExtensionDetails : MonoBehaviour
{
    public ExtensionsMenu extensionsMenu;

    [Header("UI")]
    public Text header;
    public Text description;
    public Image icon;
    public GameObject buy;
    public GameObject equip;
    public Sprite[] currencyIcons;

    GameObject obj;

    public void Show(string weapon, GameObject obj)
    {
        ExtensionStats _extension = StatsManager.GetStats<ExtensionStats>(obj.name);

        header.text = ObjectNames.Get(obj.name);
        // The placeholder gets the efficacy as a rounded percentage reduction, e.g. an efficacy of
        // 0.75 gives 25.
        description.text = SimpleLocalization.I18n.Get("infobox." + obj.name, Mathf.Round((1f - _extension.efficacy) * 100f));
        icon.sprite =  Resources.Load<Sprite>("inventory/extensions/" + obj.name);

        if (ItemCount(weapon, obj.name) == 0)
        {
            buy.SetActive(true);
            ButtonIcon(buy).sprite = currencyIcons[_extension.currency];
            // The price scales by the weapon's extension factor, e.g. 200 × 1.5 shows 300.
            ButtonText(buy).text = (_extension.price * ExtensionFactor(weapon)).ToString("N0");
            equip.SetActive(false);
        }
        else
        {
            buy.SetActive(false);
            equip.SetActive(true);

            // Equipped extensions are stored as a comma-separated list of names per weapon.
            if (PlayerPrefs.GetString("EXTENSION_"+weapon).Split(',').Contains(obj.name))
            {
                ButtonImage(equip).color = new Color32(105, 190, 55, 255);
                ButtonText(equip).text = SimpleLocalization.I18n.Get("button.unequip");
            }
            else
            {
                ButtonImage(equip).color = new Color32(0, 0, 0, 90);
                ButtonText(equip).text = SimpleLocalization.I18n.Get("button.equip");
            }
        }
        this.obj = obj;
        gameObject.SetActive(true);
    }

    public void Action()
    {
        gameObject.GetComponent<WindowManager>().Close();
        extensionsMenu.BuyExtensions(obj);
    }

    Text ButtonText(GameObject parent)
    {
        // Buttons with three or more children keep the label under the third child; otherwise the
        // label is the second child.
        return parent.transform.childCount >= 3 ? parent.transform.GetChild(2).GetChild(0).GetComponent<Text>() : parent.transform.GetChild(1).GetComponent<Text>();
    }

    Image ButtonIcon(GameObject parent)
    {
        return parent.transform.GetChild(2).GetChild(1).GetComponent<Image>();
    }

    Image ButtonImage(GameObject parent)
    {
        return parent.GetComponent<Image>();
    }

    int ItemCount(string weapon, string extension)
    {
        return PlayerPrefs.GetInt("ACCOUNT_" + weapon + "_" + extension);
    }

    public float ExtensionFactor(string weapon)
    {
        return StatsManager.GetStats<WeaponStats>(weapon).extensionFactor;
    }
}
