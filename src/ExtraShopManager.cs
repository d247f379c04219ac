/*
 * Runs a carousel shop for three categories: accessories, human skins and zombie skins. Each
 * category is a child of objectParent chosen by objectType. Per-category arrays indexed by
 * objectType hold the selected index, the last index and the parent's target position, so each
 * carousel keeps its place across category switches. ChangeObject moves the selection and sets
 * slide and scale targets that Update animates every frame, and UpdateUI redraws the name, rarity
 * and buy or equip buttons. Purchases go through BuymentRequest, mark ownership in PlayerPrefs
 * ACCOUNT_<item> at once, and reconcile with the server inventory through UpdateDatabase.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleLocalization;

public class ExtraShopManager : MonoBehaviour
{
	public GameObject objectParent;
	public Sprite[] currencyIcons;
	public Button iap;
	public GameObject colorFlash;

	[Header("UI Objects")]
	public Text tvName;
	public Text tvRarity;
	public GameObject bBuy, bEquip, bGoToIAP, infoBox;
	public Text infoText;

	[Header("Dialogs")]
	public GameObject shopAdvise;
	public BuymentRequest buymentRequest;

	/// <summary>
	/// Target position that each category's item parent slides toward in Update.
	/// </summary>
	private Vector3[] parentPosition = new Vector3[3];
	private int[] index = new int[3];
	private int[] maxIndex = new int[3];
	private GameObject focusObject;
	private GameObject pastObject;
	/// <summary>
	/// Per-category tuning indexed by objectType: the z distance the parent moves per step, the
	/// vertical lift of the focused item, and its scale gain. Accessories get no lift.
	/// </summary>
	private float[] positionRate = new float[3] { 3f, 4f, 4f };
	private float[] positionLift = new float[3] { 0f, -1.5f, -1.5f };
	private float[] scaleRate = new float[3] { 0.1f, 0.5f, 0.5f };
	/// <summary>
	/// PlayerPrefs keys holding the equipped item name for each category, in objectType order.
	/// </summary>
	private string[] keys = new string[3] { "ACCESSORY", "PLAYER_HUMAN_SKIN", "PLAYER_ZOMBIE_SKIN" };
	private int objectType = 0;
	private Vector3 focusVec, pastVec;
	private float focusScale, pastScale;
	/// <summary>
	/// Earliest Time.time at which another carousel or category change is accepted, giving a 0.2 s
	/// cooldown.
	/// </summary>
	public float nextChange;
	/// <summary>
	/// Marks categories whose carousel has not yet been jumped to the equipped item.
	/// </summary>
	private bool[] firstOpen = new bool[3] { true, true, true };
	/// <summary>
	/// processed is false while a post-purchase inventory refresh is pending, which holds back the
	/// UpdateUI call in Equip.
	/// </summary>
	private bool firstStart = true, processed = true;

	void Start()
	{
		if (firstStart)
		{
			ChangeObjectType(0);
		}
		firstStart = false;
        UpdateUI();
	}

	void OnEnable()
	{
		UpdateUI();
	}

	void Update()
	{
		// Moves at 25 units per second toward the category's target. This slide and the lift and
		// scale animations below are scaled by Time.deltaTime, so they run at the same speed at
		// any frame rate.
		ItemParent().transform.position = Vector3.MoveTowards(ItemParent().transform.position, parentPosition[objectType], 25f * Time.deltaTime);

		if (focusObject != null && pastObject != null)
		{
			focusObject.transform.localPosition = Vector3.MoveTowards(focusObject.transform.localPosition, focusVec, 15 * Time.deltaTime);
			pastObject.transform.localPosition = Vector3.MoveTowards(pastObject.transform.localPosition, pastVec, 15 * Time.deltaTime);

			focusObject.transform.localScale = Vector3.MoveTowards(focusObject.transform.localScale, new Vector3(focusScale, focusScale, focusScale), 15 * Time.deltaTime);
			pastObject.transform.localScale = Vector3.MoveTowards(pastObject.transform.localScale, new Vector3(pastScale, pastScale, pastScale), 15 * Time.deltaTime);
		}
	}

	public void ChangeObject(int dir)
	{
		// The cooldown is consumed before the bounds check, so a tap past either end still blocks
		// changes for 0.2 s.
		if (Time.time < nextChange) return;
		nextChange = Time.time + 0.2f;

		// dir may be larger than 1; ChangeObjectType uses this to jump straight to the equipped
		// item.
		if (index[objectType] + dir < 0 || index[objectType] + dir > maxIndex[objectType])
		{
			return;
		}

		pastObject = ItemChild();
		// Targets are offsets from the current transforms. The old item drops by the lift and
		// shrinks, and the new one rises and grows, e.g. by 1.5 and 0.5 for skins.
		pastVec = new Vector3(0, -positionLift[objectType], 0) + pastObject.transform.localPosition;
		pastScale = pastObject.transform.localScale.x - scaleRate[objectType];

		index[objectType] += dir;

		focusObject = ItemChild();
		focusVec = new Vector3(0, positionLift[objectType], 0) + focusObject.transform.localPosition;
		focusScale = focusObject.transform.localScale.x + scaleRate[objectType];

		// Sliding the parent opposite to the step brings the new item into place, e.g. one step
		// forward on skins shifts the target z by -4.
		parentPosition[objectType] -= new Vector3(0f, 0f, dir * positionRate[objectType]);
		// Rebind resets the old item's animated pose before its Animator is turned off, leaving
		// only the focused item animating.
		pastObject.GetComponent<Animator>().Rebind();
		pastObject.GetComponent<Animator>().enabled = false;
		focusObject.GetComponent<Animator>().enabled = true;

        UpdateUI();
	}

	public void ChangeObjectType(int type)
	{
		if (Time.time < nextChange) return;
		nextChange = Time.time + 0.2f;

		ItemParent().SetActive(false);
		objectType = type;
		ItemParent().SetActive(true);

		// Records the newly shown parent's current position as its target, so it does not slide
		// when activated.
		parentPosition[objectType] = ItemParent().transform.position;
		maxIndex[objectType] = ItemParent().transform.childCount - 1;

        UpdateUI();

		if (firstOpen[objectType])
		{
			bool contains = false;
			firstOpen[objectType] = false;
			int indexOfObject = 0;

			// Counts children up to the one named by the equipped key. If none matches, contains
			// stays false and no jump happens.
			for (int i = 0; i <= maxIndex[objectType]; i++)
			{
				if (ItemParent().transform.GetChild(i).name.Equals(PlayerPrefs.GetString(keys[objectType])))
				{
					contains = true;
					break;
				}
				indexOfObject++;
			}

            // Clears the cooldown set above so the following ChangeObject is not rejected.
            nextChange = 0f;

            if (indexOfObject != 0 && contains)
			{
                ChangeObject(indexOfObject);
            }

			// Snaps the parent to the target set by the jump, so the first view appears already in
			// place instead of sliding.
			ItemParent().transform.position = parentPosition[objectType];
		}
	}

	public void UpdateUI()
    {
		// Any exception while redrawing is logged instead of propagating to the caller.
		try
		{
			tvName.text = ObjectNames.Get(ItemName());

			if (ItemCount() > 0)
			{
				bBuy.SetActive(false);
				bEquip.SetActive(true);

                if (PlayerPrefs.GetString(keys[objectType]).Equals(ItemName()))
                {
                    // Green marks the shown item as the equipped one; translucent black means
                    // owned but not equipped.
                    ButtonImage(bEquip).color = new Color32(105, 190, 55, 255);
                }
                else
                {
                    ButtonImage(bEquip).color = new Color32(0, 0, 0, 90);
				}
			}
			else
			{
				bBuy.SetActive(true);
				bEquip.SetActive(false);
			}

			bGoToIAP.SetActive(false);

			if (objectType == 0)    //=== ACCESSORIES ===
			{
				var stats = StatsManager.GetStats<AccessoryStats>(ItemName());

				// Rarity 4 items that are not owned also show the in-app purchase button.
				if (stats.rarity == 4 && ItemCount() == 0)
				{
					bGoToIAP.SetActive(true);
				}

				ButtonText(bBuy).text = stats.price.ToString();
				ButtonIcon(bBuy).sprite = currencyIcons[stats.currency];

				infoBox.SetActive(true);
				infoBox.GetComponent<Animation>().Play();
				// The localized info text receives the stat value as a percentage, e.g. 0.25
				// becomes 25.
				infoText.text = I18n.Get("infobox." + ItemName(), stats.value * 100f);
				tvRarity.text = I18n.Get("menu.loadout.skin.rarity" + stats.rarity);
				tvRarity.color = MenuUtil.GetRarityColor(stats.rarity);

                if (stats.rarity > 0)
                {
                    colorFlash.SetActive(true);
                    colorFlash.GetComponent<SpriteRenderer>().color = MenuUtil.GetRarityColorTransparent(stats.rarity);
                }
				else
				{
					colorFlash.SetActive(false);
				}
			}
			else
			{
				infoBox.SetActive(false);
			}

			if (objectType >= 1)    //=== SKINS ===
			{
				var stats = StatsManager.GetStats<SkinStats>(ItemName());

				// Skin stats carry the rarity in their value field, so the same threshold of 4 and
				// the same rarity colours apply.
				if (stats.value == 4 && ItemCount() == 0)
				{
					bGoToIAP.SetActive(true);
				}

				ButtonText(bBuy).text = stats.price.ToString();
				ButtonIcon(bBuy).sprite = currencyIcons[stats.currency];

				tvRarity.text = I18n.Get("menu.loadout.skin.rarity" + stats.value);
				tvRarity.color = MenuUtil.GetRarityColor(stats.value);

                if (stats.value > 0)
                {
                    colorFlash.SetActive(true);
                    colorFlash.GetComponent<SpriteRenderer>().color = MenuUtil.GetRarityColorTransparent(stats.value);
                }
				else
				{
					colorFlash.SetActive(false);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Stores the shown item as equipped. For skins it also hides the previous skin model under the
	/// named scene object, using s8 or s12 when no skin is stored, and shows the new one.
	/// </summary>
	public void Equip()
	{
        switch (objectType)
        {
            case 0:
                PlayerPrefs.SetString("ACCESSORY", ItemName());
                break;

            case 1:
                GameObject.Find("Skin Human").transform.Find(PlayerPrefs.GetString("PLAYER_HUMAN_SKIN", "s8")).gameObject.SetActive(false);
                PlayerPrefs.SetString("PLAYER_HUMAN_SKIN", ItemName());
                GameObject.Find("Skin Human").transform.Find(ItemName()).gameObject.SetActive(true);
                break;

            case 2:
                GameObject.Find("Skin Zombie").transform.Find(PlayerPrefs.GetString("PLAYER_ZOMBIE_SKIN", "s12")).gameObject.SetActive(false);
                PlayerPrefs.SetString("PLAYER_ZOMBIE_SKIN", ItemName());
                GameObject.Find("Skin Zombie").transform.Find(ItemName()).gameObject.SetActive(true);
                break;
        }

		// Skipped while an inventory refresh is pending; the refresh callback redraws instead.
		if (processed)
		{
			UpdateUI();
		}
	}

	public void BuyExtra()
	{
		switch (objectType)
		{
			case 0:
				BuyAccessory();
				break;

			case 1:
				BuySkin();
				break;

			case 2:
				BuySkin();
				break;
		}
	}

	private void BuyAccessory()
	{        
		var accessory = StatsManager.GetStats<AccessoryStats>(ItemName());

		if (MainMenu.GetCurrency(accessory.currency) >= accessory.price)
		{
			Sprite icon = Resources.Load<Sprite>("inventory/accessories/" + ItemName());

			buymentRequest.Show(SimpleLocalization.I18n.Get("dialog.buy.header.purchase"), ObjectNames.Get(ItemName()), 
				accessory.price, accessory.currency, icon, delegate(bool buy) {
                
				if (buy)
				{
					AnalyticsManager.Track("Buy Accessory", new Dictionary<string, object> { { "accessory", ItemName() } });
					// The player may scroll on before the server answers.
					string bought = ItemName();
					ServerRequest.BuyAccessory(bought).Success(delegate () { UpdateDatabase(bought); }).Start(this);
					(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateLocalCurrencies(accessory.currency, accessory.price);
					// Ownership and currency are updated locally right after confirmation, so the
					// buttons switch before the server replies.
					PlayerPrefs.SetInt("ACCOUNT_" + ItemName(), 1);
					UpdateUI();
					Equip();
				}
			});
		}
		else
		{
            shopAdvise.SetActive(true);
		}
	}

	private void BuySkin()
	{   
		var skin = StatsManager.GetStats<SkinStats>(ItemName());

		if (MainMenu.GetCurrency(skin.currency) >= skin.price)
		{
			Sprite icon = Resources.Load<Sprite>("inventory/skins/" + ItemName());
            Debug.Log("inventory/skins/" + ItemName());
            buymentRequest.Show(SimpleLocalization.I18n.Get("dialog.buy.header.purchase"), ObjectNames.Get(ItemName()), 
				skin.price, skin.currency, icon, delegate(bool buy) {
                
				if (buy)
				{
					AnalyticsManager.Track("Buy Skin", new Dictionary<string, object> { {"skin", ItemName()} });
					string bought = ItemName();
					// The server call gets the skin name with dots replaced by hyphens, while the
					// local keys keep the original name.
					ServerRequest.BuySkin(bought.Replace(".", "-")).Success(delegate () { UpdateDatabase(bought); }).Start(this);
					(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateLocalCurrencies(skin.currency, skin.price);
					PlayerPrefs.SetInt("ACCOUNT_" + ItemName(), 1);
					UpdateUI();
					Equip();
				}
			});
		}
		else
		{
            shopAdvise.SetActive(true);
		}
	}

	public void GoToIAP()
	{
		// Fires the IAP button's click handlers as if the button were pressed.
		iap.onClick.Invoke();
	}

	/// <summary>
	/// Runs on server success: clears the local ownership int and refreshes the header. It
	/// re-enables UpdateUI when the inventory refresh calls back, whatever that callback's success
	/// flag is.
	/// </summary>
	private void UpdateDatabase(string name = null)
	{
		processed = false;

		if (name != null)
		{
			PlayerPrefs.SetInt("ACCOUNT_" + name, 0);
		}

		(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();
		MenuUtil.UpdateUserInventory(this, delegate(bool success) {
            processed = true;
            UpdateUI();
		});
	}

	#region HELPERS

	private int ItemCount()
	{
		// Missing keys read as 0, meaning not owned.
		return PlayerPrefs.GetInt("ACCOUNT_" + ItemName());
	}

	private string ItemName()
	{
		return ItemChild().name;
	}

	private string ItemName(int i)
	{
		return ItemParent().transform.GetChild(i).name;
	}

	private GameObject ItemParent()
	{
		return objectParent.transform.GetChild(objectType).gameObject;
	}

	/// <summary>
	/// Depends on objectType and that category's index, so it reflects whatever item is currently
	/// selected.
	/// </summary>
	private GameObject ItemChild()
	{
		return objectParent.transform.GetChild(objectType).GetChild(index[objectType]).gameObject;
	}

	/// <summary>
	/// Expects each button's third child to hold the price text at index 0 and the currency icon at
	/// index 1.
	/// </summary>
	private Text ButtonText(GameObject parent)
	{
		return parent.transform.GetChild(2).GetChild(0).GetComponent<Text>();
	}

	private Image ButtonIcon(GameObject parent)
	{
		return parent.transform.GetChild(2).GetChild(1).GetComponent<Image>();
	}

	private Image ButtonImage(GameObject parent)
	{
		return parent.GetComponent<Image>();
	}

	#endregion
}
