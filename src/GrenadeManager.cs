/*
 * Shows the player's grenade slots and sells one grenade at a time. The count is kept in
 * PlayerPrefs GRENADE_COUNT, and every purchase ends with a server inventory refresh through
 * MenuUtil.UpdateUserInventory.
 */
using System.Collections.Generic;
using SimpleLocalization;
using UnityEngine;
using UnityEngine.UI;

public class GrenadeManager : MonoBehaviour
{
	[Header("UI")]
	public GameObject[] grenades;
	public Sprite iconGrenade;

	[Header("Dialogs")]
	public GameObject loading;
	public GameObject shopAdvise;
	public BuymentRequest buymentRequest;

	void Start()
	{
		UpdateUI();
		GrenadesChanged();
	}

	private void GrenadesChanged()
	{
		MenuUtil.UpdateUserInventory(this, delegate(bool success) {
			UpdateUI();
		});
	}

	private void UpdateUI()
	{
		int grenadeCount = PlayerPrefs.GetInt("GRENADE_COUNT");

		// Fills the first grenadeCount slots. When fewer than three are held, the next empty slot
		// shows its third child, e.g. a count of 1 marks slot index 1.
		for (int i = 0; i < grenadeCount; i++)
		{
			grenades[i].transform.GetComponent<Image>().color = new Color32(84, 110, 122, 255);
			grenades[i].transform.GetChild(1).transform.GetComponent<Image>().sprite = iconGrenade;
			grenades[i].transform.GetChild(2).gameObject.SetActive(false);
		}

		if (grenadeCount < 3)
		{
			grenades[grenadeCount].transform.GetChild(2).gameObject.SetActive(true);
		}
	}

	public void BuyGrenade(int cost)
	{
		// Grenades are always priced in currency 1.
		if (MainMenu.currency1 >= cost)
		{
			buymentRequest.Show(I18n.Get("dialog.buy.header.purchase"), "GRENADE", cost, 1, iconGrenade, delegate(bool obj) {

				if (obj)
				{
					ServerRequest.BuyGrenade().Success(delegate () {
						AnalyticsManager.Track("Buy Grenade", new Dictionary<string, object> { { "count", PlayerPrefs.GetInt("GRENADE_COUNT") } });
						(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();
						GrenadesChanged();
					}).Start(this);
					
					(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateLocalCurrencies(1, cost);

					// The count rises locally at once; on server success the inventory refresh
					// redraws the slots again.
					PlayerPrefs.SetInt("GRENADE_COUNT", PlayerPrefs.GetInt("GRENADE_COUNT") + 1);
					UpdateUI();
				}
			});
		}
		else
		{
			shopAdvise.SetActive(true);
		}
	}
}
