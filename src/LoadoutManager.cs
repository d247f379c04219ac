/*
 * Drives a loadout screen where the children of objectParent are per-type groups of item models,
 * and the player scrolls through one group at a time. ChangeObjectType switches the active group
 * and, on its first visit, jumps to the equipped item; ChangeObject steps the selection, and
 * Update eases the group and the two affected items toward targets those methods set. UpdateUI
 * reads PlayerPrefs and item stats to refresh labels, buttons and item looks. Buy and upgrade
 * confirmations write PlayerPrefs and deduct currency at once, send a server request, and on its
 * success UpdateDatabase refreshes the inventory and sets canUpdate back to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LoadoutManager : MonoBehaviour {

    public GameObject objectParent;

    public Material darkMaterial;
    public Sprite[] currencyIcons;

    public GameObject colorFlash;

    [Header("UI Objects")]
    public Text tvName;
    public Text tvLevel;
    public Text tvRarity;
    public Text tvDamage;
    public Text tvFireRate;
    public Text tvAccuracy;
    public Text neededLevel;

    public Image bEquipImage;
    public GameObject bBuy;
    public GameObject bUpgrade;
    public GameObject bTest;
    public GameObject bGoToIAP;
    public GameObject bExtension;
    public GameObject locked;

    public Button iap;

    public GameObject[] buttonActives;

    [Header("Dialogs")]
    public GameObject loading;
    public GameObject shopAdvise;
    public BuymentRequest buymentRequest;
    public WeaponDetails weaponDetails;
    public WeaponTest weaponTest;
    public ExtensionsMenu extensionsMenu;

    [Header("Effects")]
    public ParticleSystem upgradeExplosion;
    public AudioSource upgradeSound;

    /// <summary>
    /// focusObject is the item raised by the last ChangeObject and pastObject the one it lowered;
    /// both stay null until the first step.
    /// </summary>
    private GameObject focusObject, pastObject;
    private int objectType;

    /// <summary>
    /// Per-type target positions for the group objects, filled in ChangeObjectType and shifted
    /// along z by ChangeObject; Update eases the current group toward its entry.
    /// </summary>
    private Vector3[] parentPosition = new Vector3[6];
    private Vector3 focusVec, pastVec;
    private float focusScale, pastScale;
    private float nextChange;

    /// <summary>
    /// Selected child index and last valid index per type; objectType must stay below six because
    /// these arrays have six entries.
    /// </summary>
    private int[] index = new int[6];
    private int[] maxIndex = new int[6];
    /// <summary>
    /// Each step moves the group by positionRate along z and raises the new item by positionLift
    /// while growing it by scaleRate, and the old item gets the opposite.
    /// </summary>
    private float positionRate = 5f;
    private float positionLift = 1f;
    private float scaleRate = 1f;
    /// <summary>
    /// False from a confirmed purchase or upgrade until the inventory refresh in UpdateDatabase
    /// answers; it blocks further upgrades and the UI refresh in Equip.
    /// </summary>
    private bool canUpdate = true;
    /// <summary>
    /// Per type, true until ChangeObjectType has jumped to the equipped item once.
    /// </summary>
    private bool[] firstOpen = { true, true, true, true, true, true };
    private bool firstStart = true;

    /// <summary>
    /// Each enable sets a NEW_UNLOCK_ flag for the current player level (1 when unset); only the
    /// first enable selects a type, taken from MAIN_WEAPON_TYPE (default 0), and later enables keep
    /// the last one.
    /// </summary>
    void OnEnable() {
        PlayerPrefs.SetInt("NEW_UNLOCK_" + PlayerPrefs.GetInt("PLAYER_LEVEL", 1), 1);

        if (firstStart) {
            ChangeObjectType(PlayerPrefs.GetInt("MAIN_WEAPON_TYPE"));
        }
        firstStart = false;

        UpdateUI();
    }

    /// <summary>
    /// The current group moves toward its target at 25 units per second, and the focused and
    /// previous items ease position and uniform scale at 15 per second; the item easing waits until
    /// ChangeObject has set both.
    /// </summary>
    void Update() {
        ItemParent().transform.position = Vector3.MoveTowards(ItemParent().transform.position, parentPosition[objectType],
            25f * Time.deltaTime);

        if (focusObject != null && pastObject != null) {
            focusObject.transform.localPosition = Vector3.MoveTowards(focusObject.transform.localPosition, focusVec,
                15f * Time.deltaTime);
            pastObject.transform.localPosition = Vector3.MoveTowards(pastObject.transform.localPosition, pastVec,
                15f * Time.deltaTime);

            focusObject.transform.localScale = Vector3.MoveTowards(focusObject.transform.localScale,
                new Vector3(focusScale, focusScale, focusScale), 15f * Time.deltaTime);
            pastObject.transform.localScale = Vector3.MoveTowards(pastObject.transform.localScale,
                new Vector3(pastScale, pastScale, pastScale), 15f * Time.deltaTime);
        }
    }

    // CHANGE OBJECTS //
    public void ChangeObject(int dir) {
        Debug.Log("Change Object with DIR: " + dir);
        // nextChange is shared with ChangeObjectType, so any change within 0.2 s of the last one
        // is dropped.
        if (Time.time < nextChange)
            return;
        nextChange = Time.time + 0.2f;

        // Steps beyond either end are ignored, though the 0.2 s lockout is still taken; with index
        // 0 and dir -1 the sum is -1 and nothing moves. dir may exceed 1, since ChangeObjectType
        // jumps in a single call.
        if (index[objectType] + dir < 0 || index[objectType] + dir > maxIndex[objectType])
            return;

        // Disables focus on past object
        pastObject = ItemChild();
        // Targets are relative to the current pose: an item at rest with scale 1 gets a focus
        // target of 2, and when left its target becomes its current x scale minus 1.
        pastVec = pastObject.transform.localPosition + new Vector3(0, -positionLift, 0);
        pastScale = pastObject.transform.localScale.x - scaleRate;

        index[objectType] += dir;

        // Enables focus on new object
        focusObject = ItemChild();
        focusVec = focusObject.transform.localPosition + new Vector3(0, positionLift, 0);
        focusScale = focusObject.transform.localScale.x + scaleRate;

        // Moves parent
        parentPosition[objectType] -= new Vector3(0, 0, dir * positionRate);

        // Update UI Info
        pastObject.GetComponent<Animator>().Rebind();
        // The old item's animator is reset to its bind pose and stopped, leaving only the focused
        // item animating.
        pastObject.GetComponent<Animator>().enabled = false;
        focusObject.GetComponent<Animator>().enabled = true;

        UpdateUI();
    }

    /// <summary>
    /// Stores the shown item's name under the type's weapon key; only types 0 to 3 also become
    /// MAIN_WEAPON_TYPE, the type OnEnable opens first.
    /// </summary>
    public void Equip() {
        PlayerPrefs.SetString(MenuUtil.GetWeaponKey(objectType), ItemName());
        
        if (objectType < 4)
            PlayerPrefs.SetInt("MAIN_WEAPON_TYPE", objectType);

        // Skipped while a purchase or upgrade is waiting for inventory sync, and UpdateDatabase
        // calls Equip again after the sync while the bought weapon is shown.
        if (canUpdate)
            UpdateUI();
    }

    public void UpdateUI() {
		// Everything runs inside one try; a throw anywhere leaves earlier changes in place and
		// shows ERROR in the three stat labels.
		try {
			if (objectType < 5) {
				// Update items black and white
				for (int i = 0; i < maxIndex[objectType] + 1; i++) {
					WeaponStats wstats = ItemName(i).GetStats<WeaponStats>();
					bool needMaterial = wstats.requiredLevel > PlayerPrefs.GetInt("PLAYER_LEVEL", 1) &&
					                    MenuUtil.GetObjectCount(ItemName(i)) == 0;
					foreach (Transform part in ItemParent().transform.GetChild(i).transform) {
						if (needMaterial) {
							part.transform.GetComponent<Renderer>().material = darkMaterial;
							foreach (Transform subPart in part) {
								if (subPart.transform.GetComponent<Renderer>() != null)
									subPart.transform.GetComponent<Renderer>().material = darkMaterial;
							}
						}
						// Child parts whose names start with e are extensions: they are hidden,
						// then shown again if listed in the comma-separated EXTENSION_ value for
						// that item. A listed e1 hides the Mag object under the item's first
						// child; an unlisted e1 shows it.
						if (part.name [0].ToString ().Equals ("e"))
							part.gameObject.SetActive (false);
						if (PlayerPrefs.GetString ("EXTENSION_" + ItemName (i)).Split (',').Contains (part.name)) {
							if(part.name.Equals("e1") && ItemParent().transform.GetChild(i).transform.GetChild(0).Find("Mag") != null) {
								ItemParent().transform.GetChild(i).transform.GetChild(0).Find("Mag").gameObject.SetActive(false);
							}
							part.gameObject.SetActive (true);
						} else if(part.name.Equals("e1") && ItemParent().transform.GetChild(i).transform.GetChild(0).Find("Mag") != null) {
							ItemParent().transform.GetChild(i).transform.GetChild(0).Find("Mag").gameObject.SetActive(true);
						}
					}
				}
			}

			// Update general info
			int level = MenuUtil.GetObjectCount(ItemName());
			WeaponStats stats = ItemName().GetStats<WeaponStats>();
			tvName.text = ObjectNames.Get(ItemName());
			tvRarity.text = SimpleLocalization.I18n.Get("menu.loadout.skin.rarity" + stats.rarity);
			tvRarity.color = MenuUtil.GetRarityColor(stats.rarity);
			if (stats.rarity > 0) {
				colorFlash.SetActive(true);
				colorFlash.GetComponent<SpriteRenderer>().color = MenuUtil.GetRarityColorTransparent(stats.rarity);
			} else {
				colorFlash.SetActive(false);
			}

			tvLevel.gameObject.SetActive(level > 0);
			// Level colour is yellow for 1 and 2, blue for 3 and 4, red from 5; the label stays
			// visible only for types 0 to 3.
			if (level > 0) {
				tvLevel.text = "LEVEL " + level;
				tvLevel.color = new Color32(251, 192, 45, 255);
				if (level >= 3)
					tvLevel.color = new Color32(33, 150, 243, 255);
				if (level >= 5)
					tvLevel.color = new Color32(244, 67, 54, 255);
				tvLevel.gameObject.SetActive(objectType < 4);
			}

			bEquipImage.gameObject.SetActive((level > 0));
			bBuy.SetActive((level <= 0));
			bUpgrade.SetActive(level > 0 && level < 5 && objectType < 4);

			ButtonText(bBuy).text = stats.price.ToString();
			ButtonImage(bBuy).sprite = currencyIcons[stats.currency];
			// Upgrade cost is half the price plus 10% of the price per current level, truncated;
			// price 1000 at level 2 gives 500 + 200 = 700. UpgradeWeapon charges by the same
			// formula, so both must change together.
			ButtonText(bUpgrade).text = (stats.price / 2 + (int) (stats.price * 0.1f * level)).ToString();
			ButtonImage(bUpgrade).sprite = currencyIcons[stats.currency];
			// Green when this item is the one stored under the type's weapon key, dim black
			// otherwise.
			if (PlayerPrefs.GetString(MenuUtil.GetWeaponKey(objectType)).Equals(ItemName()))
				bEquipImage.color = new Color32(105, 190, 55, 255);
			else
				bEquipImage.color = new Color32(0, 0, 0, 90);

			// The equip button moves up to y 62 where no upgrade button is shown beside it: types
			// above 3 and level 5 or more.
			if (objectType > 3 || level >= 5) {
				bEquipImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 62);
			} else {
				bEquipImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 38);
			}

			bTest.SetActive(false);
			bBuy.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 62);
			bGoToIAP.SetActive(false);

			// Extensions are offered only for types 0 to 2 and owned items, never for w12.
			bExtension.SetActive(objectType < 3);
			if (ItemName().Equals("w12") || level == 0)
				bExtension.SetActive(false);

			// A locked item shows its required level and loses its buy button.
			if (level == 0 && stats.requiredLevel > PlayerPrefs.GetInt("PLAYER_LEVEL", 1) && level != -1) {
				locked.SetActive(true);
				locked.transform.GetChild(0).GetComponent<Text>().text = "lv. " + stats.requiredLevel;
				neededLevel.gameObject.SetActive(true);
				neededLevel.text = SimpleLocalization.I18n.Get("menu.loadout.needed_level", stats.requiredLevel);
				bBuy.SetActive(false);
			} else {
				neededLevel.gameObject.SetActive(false);
				locked.SetActive(false);
			}

			// Rarity 4 items are never bought or upgraded here; an unowned one gets the bGoToIAP
			// button instead.
			if (stats.rarity == 4) {
				bBuy.SetActive(false);
				bUpgrade.SetActive(false);
				if (!bTest.activeSelf) {
					bEquipImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 62);
					if (level == 0)
						bGoToIAP.SetActive(true);
				}
				bTest.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 62);
			} else {
				bTest.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 86);
			}

			// The item under WEAPON_TEST overrides the rules above: only the equip button stays,
			// red, at full alpha if equipped and half alpha otherwise.
			if (PlayerPrefs.GetString("WEAPON_TEST").Equals(ItemName())) {
				bBuy.SetActive(false);
				bUpgrade.SetActive(false);
				bTest.SetActive(false);
				locked.SetActive(false);
				bExtension.SetActive(false);
				bEquipImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 62);
				if (PlayerPrefs.GetString(MenuUtil.GetWeaponKey(objectType)).Equals(ItemName()))
					bEquipImage.color = new Color32(244, 67, 54, 255);
				else
					bEquipImage.color = new Color32(244, 67, 54, 128);
				bEquipImage.gameObject.SetActive(true);
			}

			bUpgrade.transform.GetChild(3).GetComponent<Text>().text =
				"+" + PlayerPrefs.GetFloat("UPGRADE_EFFECT") + "%";
			// The bonus is (level - 1) times UPGRADE_EFFECT, so level 3 with an effect of 5 shows
			// +10%; it is appended only for levels 1 to 4 of types 0 to 3.
			string bonusText = "<color=#3CCD2DFF> +" + ((level - 1) * PlayerPrefs.GetFloat("UPGRADE_EFFECT") + "%</color>");

			tvDamage.text = stats.damage.ToString("0.00");
			if (level > 0 && level < 5 && objectType < 4)
				tvDamage.text += bonusText;
			// Fire rate is shown as the inverse of the interval: fireSpeed 0.25 gives 4. Accuracy
			// is shown as 100 minus the stat, so 15 shows 85, and a stat of 0 shows 40.
			tvFireRate.text = Math.Round(1 / stats.fireSpeed, 2).ToString();
			tvAccuracy.text = stats.accuracy == 0 ? 40.ToString() : (100 - stats.accuracy).ToString();
		} catch(Exception e) {
			Debug.LogException(e);
			tvDamage.text = "ERROR";
			tvFireRate.text = "ERROR";
			tvAccuracy.text = "ERROR";
		}
    }

    /// <summary>
    /// Shares the 0.2 s lockout with ChangeObject. The old group is hidden and the new one shown,
    /// and the new group's current position becomes its target, so Update holds it where it is
    /// until a step moves it.
    /// </summary>
    public void ChangeObjectType(int type) {
        if (Time.time < nextChange)
            return;
        nextChange = Time.time + 0.2f;

        // The previous type's focused item is returned to its bind pose before its group is
        // hidden.
        if (focusObject != null)
            focusObject.GetComponent<Animator>().Rebind();

        ItemParent().SetActive(false);
        objectType = type;
        ItemParent().SetActive(true);
        parentPosition[objectType] = ItemParent().transform.position;
        maxIndex[objectType] = ItemParent().transform.childCount - 1;

        UpdateUI();

        // Find items already acquired
        if (firstOpen[objectType]) {
            bool equippedFound = false;
            firstOpen[objectType] = false;
            // On the first visit to a type, this counts the items before the one named under the
            // type's weapon key; if nothing matches, the first item stays selected.
            int inventoryChildIndex = 0;
            for (int i = 0; i < maxIndex[objectType] + 1; i++) {
                string weapon = PlayerPrefs.GetString(MenuUtil.GetWeaponKey(objectType));
                if (ItemParent().transform.GetChild(i).name.Equals(weapon)) {
                    equippedFound = true;
                    break;
                }
                inventoryChildIndex++;
            }

            // nextChange is cleared so this call's own lockout doesn't block ChangeObject, which
            // then jumps straight to the equipped item in one step; the group is snapped to its
            // new target instead of sliding.
            nextChange = 0;
            if (inventoryChildIndex != 0 && equippedFound)
                ChangeObject(inventoryChildIndex);
            ItemParent().transform.position = parentPosition[objectType];
        }

        // Update Buttons
        type++;
        foreach (GameObject button in buttonActives) {
            button.SetActive(false);
        }
        buttonActives[type].SetActive(true);
        if (type <= 4) {
            buttonActives[0].SetActive(true);
        }
    }

    // BUTTON HANDLER //
    public void TestWeapon() {
        weaponTest.Show(ItemName(), this);
    }

    public void BuyWeapon() {
        WeaponStats weapon = ItemName().GetStats<WeaponStats>();
        int weaponPrice = weapon.price;
        // Funds are checked before the confirm dialog; short funds open shopAdvise instead.
        if (MainMenu.GetCurrency(weapon.currency) >= weaponPrice) {
            // Show confirm dialog
            Sprite image = Resources.Load<Sprite>("inventory/weapons/" + ItemName());
            buymentRequest.Show(SimpleLocalization.I18n.Get("dialog.buy.header.purchase").ToUpper(),
                ObjectNames.Get(ItemName()), weaponPrice, weapon.currency, image, buy => {
                    if (buy) {
						AnalyticsManager.Track("Buy Weapon", new Dictionary<string, object>() {
							{"weapon", ObjectNames.Get(ItemName())}
						});
						// Until the refresh in UpdateDatabase answers, canUpdate stays false:
						// upgrades are refused and Equip skips its UI refresh.
						canUpdate = false;
                        // The player may scroll on before the server answers.
                        string bought = ItemName();
                        // Update server
                        ServerRequest.BuyWeapon(bought).Success((string resp) => {
                            // Update local
                            UpdateDatabase(bought);
                        }).Start(this);
                        (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateLocalCurrencies(weapon.currency,
                            weaponPrice);
                        // Ownership and currency are applied locally right away, so the screen
                        // shows the weapon as bought before the server replies.
                        PlayerPrefs.SetInt("ACCOUNT_" + ItemName(), 1);
                        UpdateUI();

                        upgradeExplosion.Play();
                        upgradeSound.Play();
                    }
                });
        } else {
            shopAdvise.SetActive(true);
        }
    }

    public void UpgradeWeapon() {
        WeaponStats weapon = ItemName().GetStats<WeaponStats>();
        int weaponPrice = weapon.price / 2 + (int) (weapon.price * 0.1f * MenuUtil.GetObjectCount(ItemName()));
        // The funds check comes first, so a short balance shows shopAdvise even for an unowned
        // item; after it, unowned items and a pending sync return silently.
        if (MainMenu.GetCurrency(weapon.currency) >= weaponPrice) {
            // Can't upgrade not acquired weapons 
            if (MenuUtil.GetObjectCount(ItemName()) <= 0) {
                return;
            }

            if (!canUpdate) {
                return;
            }

            // Show confirm dialog
            Sprite image = Resources.Load<Sprite>("inventory/weapons/" + ItemName());
            buymentRequest.Show(SimpleLocalization.I18n.Get("dialog.buy.header.upgrade").ToUpper(),
                ObjectNames.Get(ItemName()) + " LV." + (MenuUtil.GetObjectCount(ItemName()) + 1), weaponPrice,
                weapon.currency, image, buy => {
                    if (buy) {
						AnalyticsManager.Track("Upgrade Weapon", new Dictionary<string, object>() {
							{"weapon", ObjectNames.Get(ItemName())}
						});
						canUpdate = false;
                        // Update server
                        ServerRequest.BuyUpgrade(ItemName()).Success(() => {
                            // Update local
                            UpdateDatabase();
                        }).Start(this);
                        (FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateLocalCurrencies(weapon.currency,
                            weaponPrice);
                        // The local level goes up by one at once; the server success path calls
                        // UpdateDatabase without a name, so nothing is reset or re-equipped
                        // afterwards.
                        PlayerPrefs.SetInt("ACCOUNT_" + ItemName(), MenuUtil.GetObjectCount(ItemName()) + 1);
                        UpdateUI();
                        tvLevel.GetComponent<Animation>().Play("Text Poping");

                        upgradeExplosion.Play();
                        upgradeSound.Play();
                    }
                });
        } else {
            shopAdvise.SetActive(true);
        }
    }

    public void ShowWeaponDetails() {
        weaponDetails.Show(ItemName());

		AnalyticsManager.Track("Open Weapon Stats", new Dictionary<string, object>() {
			{"weapon", ObjectNames.Get(ItemName())}
		});
	}

    public void GoToIAP() {
        // Runs the iap button's listeners as if it were clicked.
        iap.onClick.Invoke();
    }

    public void Back() {
        // Resets the focused item's animation pose.
        if (focusObject != null)
            focusObject.GetComponent<Animator>().Rebind();
    }

    public void ShowExtensions() {
        extensionsMenu.Show(ItemName());
    }

    // UTILITY //
    string ItemName() {
        return ItemChild().name;
    }

    string ItemName(int i) {
        return ItemParent().transform.GetChild(i).name;
    }

    GameObject ItemParent() {
        // objectParent's children are the groups by type and each group's children are the items;
        // item names serve as the keys for stats, prefs and resources.
        return objectParent.transform.GetChild(objectType).gameObject;
    }

    GameObject ItemChild() {
        return objectParent.transform.GetChild(objectType).GetChild(index[objectType]).gameObject;
    }

    Text ButtonText(GameObject parent) {
        // Buy and upgrade buttons keep their price label and currency icon as children 0 and 1 of
        // their third child.
        return parent.transform.GetChild(2).GetChild(0).GetComponent<Text>();
    }

    Image ButtonImage(GameObject parent) {
        return parent.transform.GetChild(2).GetChild(1).GetComponent<Image>();
    }

	private void UpdateDatabase(string name = null) {
		// With a name, the ACCOUNT_ value set locally by BuyWeapon is reset to 0 before the
		// inventory refresh. The refresh callback sets canUpdate back to true whatever its result,
		// and equips the bought weapon only if it is still the one shown.
		if (name != null)
		    PlayerPrefs.SetInt("ACCOUNT_" + name, 0);
		(FindObjectOfType(typeof(MainMenu)) as MainMenu).UpdateMenuHeader();
		MenuUtil.UpdateUserInventory(this, success => {
			canUpdate = true;
			// Equip, while the bought weapon is still the one shown
			if(name != null && name.Equals(ItemName())) {
				Equip();
			}
		});
    }
}
