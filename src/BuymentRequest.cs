/*
 * A modal purchase dialog. The priced Show fills in the item text, cost, currency icon and item
 * icon, stores a callback and locks the three swipe panels. Buy and Back pass true or false to
 * that callback and unlock the swipes. The second Show reuses the same panel as a plain count
 * display without the purchase button.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuymentRequest : MonoBehaviour
{
    public Text message;
    public Text header;
    public Text button;

    public Sprite[] icons;
    public Image currency;
    public Image icon;

    public GameObject buttonObject;

    public Swipe swipeLoadout;
    public Swipe swipeChests;
    public Swipe swipeExtra;

    private System.Action<bool> response;

    public void Show(string type, string item, int cost, int currency, Sprite icon, System.Action<bool> response)
    {
        gameObject.SetActive(true);
        this.response = response;
        message.text = item;
        button.text = cost.ToString();
        header.text = type;
        // The currency argument indexes icons, so it must fall within that array's length.
        this.currency.sprite = icons[currency];
        this.icon.sprite = icon;
        buttonObject.SetActive(true);

        // Swipes are disabled so the pages behind cannot move while the dialog is open; Buy and
        // Back turn them back on.
        swipeLoadout.enabled = false;
        swipeChests.enabled = false;
        swipeExtra.enabled = false;
    }

    public void Show(string header, int count, Sprite icon)
    {
        gameObject.SetActive(true);
        message.text = "x" + count;
        buttonObject.SetActive(false);
        this.header.text = header;
        this.icon.sprite = icon;
    }

    public void Buy()
    {
        // The callback runs before the panel is hidden, so it can still read the dialog's state.
        if (response != null)
        {
            response.Invoke(true);
        }
        gameObject.SetActive(false);


        swipeLoadout.enabled = true;
        swipeChests.enabled = true;
        swipeExtra.enabled = true;
    }

    public void Back()
    {
        if (response != null)
        {
            response.Invoke(false);
        }


        swipeLoadout.enabled = true;
        swipeChests.enabled = true;
        swipeExtra.enabled = true;
    }
}
