/*
 * Detail window for one chest. Show loads the chest's stats by ID, refreshes the buy and open
 * buttons and reveals the preview children that match the chest's rewards. BuyChest asks for
 * confirmation through BuymentRequest, then records the purchase on the server, in the local
 * currency and in the chest count stored in PlayerPrefs, which UpdateUI and OpenChest read back.
 * Show must run first, because the other methods rely on the chest and ID it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChestDetails : MonoBehaviour
{
    public Swipe swipe;
    public ChestOpening chestOpening;
    public ChestShopManager chestShopManager;

    [Header("Visual UI")]
    public Image chestIcon;
    public GameObject parent;
    public Text header;

    [Header("Action UI")]
    public Sprite[] currencyIcons;
    public GameObject bBuy;
    public GameObject bUse;

    [Header("Dialogs")]
    public GameObject shopAdvise;
    public BuymentRequest buymentRequest;

    /// <summary>
    /// These hold the stats and ID of the chest last passed to Show; the buy, open and refresh
    /// methods all read them.
    /// </summary>
    private ChestStats chest;
    private string chestID;

    public void Show(string chestID)
    {
        swipe.enabled = false;
        header.text = ObjectNames.Get(chestID);
        chestIcon.sprite = Resources.Load<Sprite>("inventory/chests/" + chestID);
        chest = StatsManager.GetStats<ChestStats>(chestID);

        this.chestID = chestID;
        UpdateUI();
        // Every preview child is hidden first, so only the current chest's rewards end up visible.
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            parent.transform.GetChild(i).gameObject.SetActive(false);
        }

        // The outer catch covers a chest without a rewards object, since the default stats carry
        // null rewards. The inner catch skips a reward whose child is missing, so the remaining
        // rewards still show.
        try
        {
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> kvp in chest.rewards)
            {
                try
                {
                    // A string node's ToString keeps its quotes, so the quotes and slashes are
                    // stripped to form the child name; for example, "a/b" becomes ab.
                    parent.transform.Find(kvp.Value["path"].ToString().Replace("\"", string.Empty).Replace("/", string.Empty)).gameObject.SetActive(true);
                } catch (System.Exception e)
                {
                    Debug.Log(e.Message);
                }
            }
        } catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }


        gameObject.SetActive(true);
    }

    public void UpdateUI()
    {
        try
        {
            ButtonIcon(bBuy).sprite = currencyIcons[chest.currency];
            ButtonText(bBuy).text = chest.price.ToString();

            // The open button turns green when at least one chest is stored and translucent black
            // otherwise; its label shows the same count.
            if(ChestCount() > 0)
            {
                ButtonImage(bUse).color = new Color32(105, 190, 55, 255);
            } else
            {
                ButtonImage(bUse).color = new Color32(0, 0, 0, 90);
            }
            ButtonText(bUse).text = SimpleLocalization.I18n.Get("button.open", ChestCount());
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void BuyChest()
    {
        var price = chest.price;
        var currency = chest.currency;

        // Only the local balance is checked here. If it falls short, the shop hint opens instead
        // of the dialog.
        if (MainMenu.GetCurrency(currency) >= price)
        {
            var icon = Resources.Load<Sprite>("inventory/chests/" + chestID);
            buymentRequest.Show(SimpleLocalization.I18n.Get("dialog.buy.header.purchase").ToUpper(), ObjectNames.Get(chestID), price, currency, icon, (buy) =>
            {
                if (buy)
                {
                    var eventName = "Buy Chest";
                    var eventData = new Dictionary<string, object> { { "chest", ObjectNames.Get(chestID) } };
                    AnalyticsManager.Track(eventName, eventData);

                    // The inventory refresh runs only in the server's success callback, while the
                    // local balance and count below change at once.
                    ServerRequest.BuyChest(chestID).Success((string resp) => {
                        UpdateDatabase(chestID);
                    }).Start(this);

                    (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateLocalCurrencies(currency, price);

                    // The stored count rises by one immediately, and UpdateUI then shows it on the
                    // open button.
                    PlayerPrefs.SetInt("ACCOUNT_" + chestID, ChestCount() + 1);
                    UpdateUI();
                }
            });
        } else
        {
            shopAdvise.SetActive(true);
        }
    }   

    public void OpenChest()
    {
        // With no chest stored, the call does nothing; otherwise the opening scene takes over and
        // this window closes.
        if (ChestCount() > 0)
        {
            chestOpening.OpenChest(chestID);
            gameObject.GetComponent<WindowManager>().Close();
        }
    }

    private void UpdateDatabase(string chestID)
    {
        chestShopManager.UpdateUI();

        PlayerPrefs.SetInt("ACCOUNT_" + this.chestID, ChestCount() - 1);

        (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();
        MenuUtil.UpdateUserInventory(this, null);
    }

    private Text ButtonText(GameObject button)
    {
        // Buttons with three or more children keep their label under the third child, beside the
        // currency icon that ButtonIcon reads; simpler buttons keep the label as their second
        // child.
        if (button.transform.childCount >= 3)
        {
            return button.transform.GetChild(2).GetChild(0).GetComponent<Text>();
        }
        else
        {
            return button.transform.GetChild(1).GetComponent<Text>();
        }
    }

    private Image ButtonIcon(GameObject button)
    {
        // This assumes the button has at least three children; only bBuy is passed here.
        return button.transform.GetChild(2).GetChild(1).GetComponent<Image>();
    }

    private Image ButtonImage(GameObject button)
    {
        return button.GetComponent<Image>();
    }

    private int ChestCount()
    {
        // PlayerPrefs returns 0 for an unknown key, so a chest that was never bought counts as
        // zero.
        return PlayerPrefs.GetInt("ACCOUNT_" + chestID);
    }
}
