/*
 * Fills and shows the screen seen after being killed. It shows the killer's name and skin, the
 * weapon and level used for the kill, and the killer's loadout with its primary extensions and
 * accessory. Icons are loaded from Resources paths built from a prefix plus an id. Show hides the
 * overlays and the spawn screen, while Hide restores only the overlays. LoadoutSlot groups one
 * slot's widgets and sets their text, colour and icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillScreen : MonoBehaviour
{
    [Header("Kill Info")]
    public Text playername;
    public LoadoutSlot weapon;

    [Header("Loadout Info")]
    public LoadoutSlot primary;
    public LoadoutSlot secondary;
    public LoadoutSlot special;
    public LoadoutSlot accessory;
    public Image skin;

    [Header("Main Weapon Extensions")]
    public Image extensionFront;
    public Image extensionMag;
    public Image extensionSide;
    public Image extensionTop;

    public void Show(NetPlayer killer, byte weapon, byte level) {
        this.playername.text = killer.name;
        this.skin.sprite = Resources.Load<Sprite>("inventory/skins/s" + killer.GetSkin());

        this.weapon.SetWeapon(weapon, level);
        this.primary.SetWeapon(killer.loadout.primary, killer.loadout.primaryLevel);
        // Secondary and special pass level 0, so their level text is cleared.
        this.secondary.SetWeapon(killer.loadout.secondary, 0);
        this.special.SetWeapon(killer.loadout.special, 0);

        // Extension indices 0 to 3 fill the front, magazine, side and top images. The last two use
        // different path prefixes.
        SetExtension(this.extensionFront, "e", killer.loadout.primaryExtensions[0]);
        SetExtension(this.extensionMag, "e", killer.loadout.primaryExtensions[1]);
        SetExtension(this.extensionSide, "el", killer.loadout.primaryExtensions[2]);
        SetExtension(this.extensionTop, "es", killer.loadout.primaryExtensions[3]);


        string accessoryId = "a" + killer.loadout.accessory;
        // The accessory slot is filled only when stats exist for its id; otherwise the whole slot
        // is hidden.
        if (StatsManager.HasStats<AccessoryStats>(accessoryId)) {
            accessory.root.SetActive(true);
            accessory.name.text = ObjectNames.Get(accessoryId);
            accessory.icon.sprite = Resources.Load<Sprite>("inventory/accessories/" + accessoryId);
            accessory.SetRarity(StatsManager.GetStats<AccessoryStats>(accessoryId).rarity);
        } else {
            accessory.root.SetActive(false);
        }

        this.gameObject.SetActive(true);
        // Hide restores the overlays, but the spawn screen is not reshown there.
        Manager.UI().overlayScreen.SetActiveOverlays(false);
        Manager.UI().spawnScreen.Hide();
    }

    public void Hide() {
        Manager.UI().overlayScreen.SetActiveOverlays(true);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// A null id hides the image's parent object. Otherwise the sprite at inventory/extensions/
    /// plus prefix and id is loaded and the parent is shown.
    /// </summary>
    private void SetExtension(Image slot, string prefix, byte? extensionId) {
        if (extensionId != null) {
            slot.sprite = Resources.Load<Sprite>("inventory/extensions/" + prefix + extensionId);
            slot.transform.parent.gameObject.SetActive(true);
        } else {
            slot.transform.parent.gameObject.SetActive(false);
        }
    }

    [System.Serializable]
    public class LoadoutSlot {
        public GameObject root;
        public Text rarity;
        public Text name;
        public Text level;
        public Image icon;

        /// <summary>
        /// A null weapon hides the whole slot and skips everything else.
        /// </summary>
        public void SetWeapon(byte? weapon, byte level) {
            if (weapon == null) {
                this.root.SetActive(false);
                return;
            }

            string weaponId = "w" + weapon;

            // Level text is touched only when a level widget is assigned. Level 0 clears it, 1–2
            // are yellow, 3–4 blue and 5 and up red, with each later check overriding the earlier
            // colour.
            if (this.level != null) {
                if (level > 0) {
                    this.level.text = SimpleLocalization.I18n.Get("label.level_x", level).ToUpper();
                    this.level.color = new Color32(251, 192, 45, 255);
                    if (level >= 3) {
                        this.level.color = new Color32(33, 150, 243, 255);
                    }
                    if (level >= 5) {
                        this.level.color = new Color32(244, 67, 54, 255);
                    }
                } else {
                    this.level.text = null;
                }
            }

            this.name.text = ObjectNames.Get(weaponId);
            this.icon.sprite = Resources.Load<Sprite>("inventory/weapons/" + weaponId);
            // Weapon id 255 keeps its name but hides the icon's parent.
            this.icon.transform.parent.gameObject.SetActive(weapon != 255);

            // Without stats the rarity is -1, which clears the rarity text.
            this.SetRarity(StatsManager.HasStats<WeaponStats>(weaponId) ? StatsManager.GetStats<WeaponStats>(weaponId).rarity : -1);

            root.SetActive(true);
        }

        public void SetRarity(int rarity) {
            // Any value from 0 up picks a localisation key ending in that number and a colour from
            // MenuUtil.
            if (rarity > -1) {
                this.rarity.text = SimpleLocalization.I18n.Get("menu.loadout.skin.rarity" + rarity).ToUpper();
                this.rarity.color = MenuUtil.GetRarityColor(rarity);
            } else {
                this.rarity.text = null;
            }
        }
    }
}
