/*
 * Drives the per-weapon extension screen. Show activates one weapon model, and UpdateExtensions
 * syncs the extension buttons and the model's attached parts with two PlayerPrefs stores: an
 * ACCOUNT_<weapon>_<ext> ownership int and an EXTENSION_<weapon> comma-separated list of equipped
 * extensions. BuyExtensions either buys an unowned extension through BuymentRequest and the
 * server, or toggles an owned one through Equip. Both paths end by rewriting the list and
 * redrawing. Show must run first because every other method reads the weapon field it sets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ExtensionsMenu : MonoBehaviour
{
	public GameObject weaponParent, extensionParent;
	public Text tvNames;

	public Sprite purchased, equiped;
	public Sprite[] currencyIcons;

	[Header("Dialogs")]
	public GameObject shopAdvise;
	public BuymentRequest buymentRequest;
	public ExtensionDetails extensionDetails;

	private GameObject weapon;

	public void Show(string weaponID)
	{
		gameObject.SetActive(true);
		weapon = weaponParent.transform.Find(weaponID).gameObject;
		weapon.SetActive(true);
		tvNames.text = ObjectNames.Get(weapon.name);
		UpdateExtensions();
	}

	/// <summary>
	/// Runs in two passes. The first resets every button to purchased or priced, so the second can
	/// overwrite equipped buttons with the equipped sprite.
	/// </summary>
	void UpdateExtensions()
	{
		foreach (Transform ext in extensionParent.transform)
		{
			ExtensionStats stats = StatsManager.GetStats<ExtensionStats>(ext.name);

			if (ItemCount(weapon.name, ext.name) > 0)
			{
				ext.GetChild(0).GetComponent<Image>().sprite = purchased;
				ext.GetChild(0).gameObject.SetActive(true);
				ext.GetChild(1).gameObject.SetActive(false);
			}
			else
			{
				ext.GetChild(1).GetChild(0).GetComponent<Image>().sprite = currencyIcons[stats.currency];
				// The price shown is the base price times the weapon's extension factor, grouped
				// with no decimals, e.g. 500 * 1.5 shows as 750.
				ext.GetChild(1).GetChild(1).GetComponent<Text>().text = (stats.price * ExtensionFactor()).ToString("N0");
				ext.GetChild(0).gameObject.SetActive(false);
				ext.GetChild(1).gameObject.SetActive(true);
			}
		}

		foreach (Transform ext in weapon.transform)
		{
			// Model children whose names contain "e" are extension parts and start hidden; other
			// children stay visible.
			ext.gameObject.SetActive(!ext.name.Contains("e"));
			
			if (PlayerPrefs.GetString("EXTENSION_" + weapon.name).Split(',').Contains(ext.name))
			{
				// Equipping e1 hides the Mag object under the model's first child, and the else
				// branch shows it again when e1 is not equipped.
				if (ext.name.Equals("e1") && weapon.transform.GetChild(0).Find("Mag") != null)
				{
					weapon.transform.GetChild(0).Find("Mag").gameObject.SetActive(false);
				}

				ext.gameObject.SetActive(true);
				extensionParent.transform.Find(ext.name).GetChild(0).GetComponent<Image>().sprite = equiped;
			}
			else if (ext.name.Equals("e1") && weapon.transform.GetChild(0).Find("Mag") != null)
			{
				weapon.transform.GetChild(0).Find("Mag").gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Toggles obj in the equipped list. A listed extension is removed. Otherwise any entry
	/// containing its name minus the last character is replaced, so "sc2" replaces "sc1". If
	/// nothing matches, or that prefix is a single character as with "e1", the name is appended.
	/// </summary>
	private void Equip(GameObject obj)
	{
		List<string> list = PlayerPrefs.GetString("EXTENSION_" + weapon.name).Split(',').ToList();
		if (list.IndexOf(obj.name) >= 0)
		{
			list.Remove(obj.name);
			SaveList(list);
			UpdateExtensions();
			return;
		}
        
		string extPart = obj.name.Substring(0, obj.name.Length - 1);
		bool changed = false;
		if (extPart.Length > 1)
		{
			for (int i=0; i<list.Count; i++)
			{
				if (list[i].Contains(extPart))
				{
					list[i] = obj.name;
					changed = true;
				}
			}
		}
		if (!changed)
		{
			list.Add(obj.name);
		}
		SaveList(list);
		UpdateExtensions();
	}

	/// <summary>
	/// Rebuilds the stored string from scratch, skipping empty and single-space entries such as the
	/// one Split yields from an empty stored value.
	/// </summary>
	private void SaveList(List<string> list)
	{
		PlayerPrefs.SetString("EXTENSION_" + weapon.name, string.Empty);

		for (int i = 0; i < list.Count; i++)
		{
			if (!list[i].Equals(string.Empty) && !list[i].Equals(" "))
			{
				PlayerPrefs.SetString("EXTENSION_" + weapon.name, PlayerPrefs.GetString("EXTENSION_" + weapon.name) + list[i] + (i == list.Count - 1 ? string.Empty : ","));
			}
		}

        Debug.Log(PlayerPrefs.GetString("EXTENSION_" + weapon.name));
	}

	public void OpenDetails(GameObject obj)
	{
		extensionDetails.Show(weapon.name, obj);
	}

	public void BuyExtensions(GameObject obj)
	{
		var extension = StatsManager.GetStats<ExtensionStats>(obj.name);

		// Owned extensions skip payment and go straight to the equip toggle.
		if (ItemCount(weapon.name, obj.name) == 0)
		{
			if (MainMenu.GetCurrency(extension.currency) >= (extension.price * ExtensionFactor()))
			{
				Sprite icon = Resources.Load<Sprite>("inventory/extensions/" + obj.name);

				// The price passed to the dialog is the factored price truncated to int.
				buymentRequest.Show(SimpleLocalization.I18n.Get("dialog.buy.header.purchase"), ObjectNames.Get(obj.name), 
					(int) (extension.price * ExtensionFactor()), extension.currency, icon, delegate(bool buy) {
					
					if (buy)
					{
						AnalyticsManager.Track("Buy Extension", new Dictionary<string, object> { {"extension", obj.name} });

						ServerRequest.BuyExtension(weapon.name + "_" + obj.name).Success(delegate () {
							UpdateDatabase(obj.name);
						}).Start(this);

						(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateLocalCurrencies(extension.currency, 
							(int) (extension.price * ExtensionFactor()));

						// Ownership is marked locally at once, so the redraw and Equip treat the
						// extension as owned before the server answers.
						PlayerPrefs.SetInt("ACCOUNT_" + weapon.name + "_" + obj.name, 1);
						UpdateExtensions();
						Equip(obj);
					}
				});
			}
			else
			{
				shopAdvise.SetActive(true);
			}
		}
		else
		{
            Equip(obj);
		}
	}

	public void Back()
	{
		weapon.SetActive(false);
	}

	/// <summary>
	/// Runs after server success: resets the local ownership int to 0, then refreshes the menu
	/// header and the user inventory.
	/// </summary>
	private void UpdateDatabase(string name = null)
	{
		if (name != null)
		{
			PlayerPrefs.SetInt("ACCOUNT_" + weapon.name + "_" + name, 0);
		}

		(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();
		MenuUtil.UpdateUserInventory(this, null);
	}

	private int ItemCount(string weapon, string extension)
	{
		// PlayerPrefs.GetInt yields 0 for a missing key, so never-bought extensions count as
		// unowned.
		return PlayerPrefs.GetInt("ACCOUNT_" + weapon + "_" + extension);
	}

	public float ExtensionFactor()
	{
		return StatsManager.GetStats<WeaponStats>(weapon.name).extensionFactor;
	}
}
