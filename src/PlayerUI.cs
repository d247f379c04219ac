/*
 * Heads-up display for the player. Each frame it updates the damage overlay, ammo text, sniper
 * cooldown fill, health bar, crosshair spread and colour, grenade count and reload circle. Button
 * handlers forward input to PlayerController, then adjust button interactability, and most report
 * a tutorial stage. Message methods show scopes, hit indicators, hitmarkers and stacked kill
 * banners, and named coroutines hide them again. Which button layout is used comes from a saved
 * setting read in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent (typeof (PlayerLoadout))]
[RequireComponent (typeof (PlayerController))]
[RequireComponent (typeof (PlayerShootLogic))]
public class PlayerUI : PlayerPart
{
    /// <summary>
    /// Added to every crosshair arm distance, so even a zero accuracy value leaves a 20-unit gap.
    /// </summary>
    private const int MIN_CROSSHAIR_SIZE = 20;

    [Header("Prefabs")]
    public GameObject hitIndicatorPrefab;

    [Header("Generic")]
    public GameObject ui;
    public Image weaponIcon;
    public Transform hitIndicatorGroup;
    public Image healthBar;
    public Text currentAmmo;
    public Text totalAmmo;

    [Header("Buttons")]
    public WeaponSlot[] weaponSlots;
    public ButtonLayout autoShootLayout;
    public ButtonLayout manualShootLayout;

    [Header("Effects")]
    public GameObject crosshair;
    public GameObject killConfirmation;
    public Image[] crosshairParts;
    public Image bloodyScreen;
    public Image hitmarker;
    public Image sniperScope;
    public Image extensionScope;
    public Image sniperTimeout;
    public Text outOfRange;

    private PlayerLoadout playerLoadout;
    private PlayerController playerController;
    private PlayerShootLogic playerShootLogic;

    private Weapon activeWeapon;
    private ButtonLayout activeButtonLayout;

    /// <summary>
    /// The reload circle is animated only while reloadDuration is above 0.
    /// </summary>
    private float reloadStarted;
    private float reloadDuration;
    /// <summary>
    /// Length of the current streak of same-kind kill banners. It resets when the kind changes, on
    /// an assist, or when the banner hides.
    /// </summary>
    private int confirmationStackCount;
    private bool lastConfirmationIsHeadshot;

    [Header("Scope Textures")]
    public Sprite plainScope;
    public Sprite redDotScope;
    public Sprite holoScope;
    public Sprite acogScope;

    public override void Awake() {
        base.Awake();

        playerLoadout = this.GetComponent<PlayerLoadout>();
        playerController = this.GetComponent<PlayerController>();
        playerShootLogic = this.GetComponent<PlayerShootLogic>();

        // A saved 0 or an absent value selects the auto-shoot layout, and any other value selects
        // the manual one. Only the chosen layout's root is activated.
        activeButtonLayout = PlayerPrefs.GetInt("SETTINGS_MANUAL_SHOOT", 0) == 0 ? autoShootLayout : manualShootLayout;
        activeButtonLayout.root.SetActive(true);

    }

    public override void Activate() {
        // The HUD root is shown only for the local player.
        this.ui.SetActive(player.isLocalPlayer);
    }

    public override void OnWeaponWillChange(Weapon weapon) {

        bool hasScope = weapon.scopeMode != Weapon.ScopeMode.NONE;
        this.activeButtonLayout.scopeButton.SetActive(hasScope);

        if (this.activeButtonLayout.shootButton != null) {
            // Weapons that shoot only while scoped start with the shoot button disabled; Scope
            // re-enables it while scoping.
            this.activeButtonLayout.shootButton.interactable = !weapon.shootOnlyInScope;
        }

        // scopeId 0 to 3 picks the extension scope sprite; any other value keeps the previous
        // sprite.
        switch (weapon.scopeId) {
            case 0:
                this.extensionScope.sprite = plainScope;
                break;
            case 1:
                this.extensionScope.sprite = redDotScope;
                break;
            case 2:
                this.extensionScope.sprite = holoScope;
                break;
            case 3:
                this.extensionScope.sprite = acogScope;
                break;
        }

        this.activeWeapon = weapon;
        this.weaponIcon.sprite = Resources.Load<Sprite>("inventory/weapons/" + weapon.stats.id);

        // The equipped slot is fully opaque and the others are dimmed to 0.4.
        int weaponIndex = playerLoadout.GetWeaponIndex(weapon);
        for (var i = 0; i < weaponSlots.Length; i++) {
            PerformantUI.PerformantSetAlpha(weaponSlots[i].root, i == weaponIndex ? 1.0f : 0.4f);
        }
    }

    void Start() {
        this.activeWeapon = playerLoadout.GetCurrentWeapon();
        // New material instances, so the per-frame shader values set in Update apply only to these
        // two images.
        this.bloodyScreen.material = new Material(bloodyScreen.material);
        this.healthBar.material = new Material(healthBar.material);

        // Update re-enables the button once grenades appear.
        if (playerLoadout.GetGrenades() == 0) {
            activeButtonLayout.grenadeButton.interactable = false;
        }

        for (int i = 0; i < weaponSlots.Length; i++) {
            Weapon weapon = playerLoadout.GetWeapon(i);
            WeaponSlot weaponSlot = weaponSlots[i];

            if (weapon != null) {
                weaponSlot.icon.sprite = Resources.Load<Sprite>("inventory/weapons/" + weapon.stats.id);
                // Slot 0 starts highlighted. Empty slots lose their icon and are flagged so
                // ChangeWeapon ignores them.
                PerformantUI.PerformantSetAlpha(weaponSlot.root, i == 0 ? 1.0f : 0.4f);
                weaponSlot.hasWeapon = true;
            } else {
                weaponSlot.icon.enabled = false;
                PerformantUI.PerformantSetAlpha(weaponSlot.root, 0.4f);
                weaponSlot.hasWeapon = false;
            }
        }
    }

    /// <summary>
    /// Starts at 1, matching full health, so no overlay shows at spawn.
    /// </summary>
    private float bloodyScreenIntensity = 1f;
    /// <summary>
    /// -1 means no reference yet. The first remaining timeout seen while scoped becomes the
    /// full-cooldown value.
    /// </summary>
    private float firstSnipeTimeout = -1f;

    void Update() {

        float percentage = player.GetHealth() / player.GetMaxHealth();
        float deriv = 0.3f;
        // The velocity is reset to 0.3 every frame and the smoothing time is one frame long, so
        // the value follows health closely.
        bloodyScreenIntensity = Mathf.SmoothDamp(bloodyScreenIntensity, percentage, ref deriv, Time.deltaTime);
        // Inverted, so full health gives 0 and 25% health gives 0.75.
        this.bloodyScreen.material.SetFloat("_Intensity", 1f - bloodyScreenIntensity);

        if (activeWeapon != null) {
            PerformantUI.PerformantSetText(currentAmmo, activeWeapon.GetAmmoInMag().ToString());
            PerformantUI.PerformantSetText(totalAmmo, "/" + activeWeapon.GetTotalAmmoLeft().ToString());
        }

        if (this.activeWeapon != null && this.sniperScope.enabled) {

            float remainingTimeout = playerShootLogic.GetRemainingTimeout(this.activeWeapon);
            if (firstSnipeTimeout < 0f) {
                firstSnipeTimeout = remainingTimeout;
            }

            // For example, a reference of 2 seconds with 0.5 left gives 0.25, so the fill is 0.75.
            // At 0 the reference is cleared so the next cooldown captures a new one.
            float percent = Mathf.Max(remainingTimeout / firstSnipeTimeout, 0f);
            if (percent == 0f) {
                firstSnipeTimeout = -1f;
            }
            this.sniperTimeout.fillAmount = 1f - percent;
            this.sniperTimeout.enabled = true;
        } else if (this.sniperTimeout.enabled) {
            firstSnipeTimeout = -1;
            this.sniperTimeout.enabled = false;
        }

        this.healthBar.material.SetFloat("_Progress", player.GetHealth() / player.GetMaxHealth());

        Color crosshairColor = Color.white;
        if (activeWeapon != null) {
            // Spread scales with screen width against 1920. For example, accuracy 30 on a 960-wide
            // screen gives 15 + 20 = 35, and then the player's multiplier applies.
            float crosshairDist = Screen.width / 1920.0f * activeWeapon.stats.accuracy + MIN_CROSSHAIR_SIZE;
            crosshairDist *= player.GetAccuracyMultiplier(activeWeapon);

            // Parts 0 to 3 sit above, right of, below and left of the centre.
            this.crosshairParts[0].transform.localPosition = new Vector2(0, crosshairDist);
            this.crosshairParts[1].transform.localPosition = new Vector2(crosshairDist, 0);
            this.crosshairParts[2].transform.localPosition = new Vector2(0, -crosshairDist);
            this.crosshairParts[3].transform.localPosition = new Vector2(-crosshairDist, 0);

            bool isOutOfRange = false;
            Camera cam = player.mainCamera;

            RaycastHit hit;
            // The ray ignores the shoot logic's ignore layers, and only hits whose root carries a
            // Player can change the colour.
            if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, Mathf.Infinity, ~playerShootLogic.raycastIgnore)) {
                Player other = hit.collider.transform.root.GetComponent<Player>();
                if (other != null) {
                    hit.distance -= 1; // Subtract hit distance by 1m because player models in view mode get closer to the ground
                    // Grey, when the game mode forbids damage to that player, takes precedence
                    // over the range check. Red shows how many metres, rounded up, the target is
                    // beyond maxRange.
                    if (!Manager.GameMode().CanInflictDamage(other.netIdentity.owner, player.netIdentity.owner)) {
                        crosshairColor = CROSSHAIR_DISABLED;
                    } else if (hit.distance > activeWeapon.stats.maxRange) {
                        crosshairColor = CROSSHAIR_RED;
                        this.outOfRange.text = Mathf.CeilToInt(hit.distance - activeWeapon.stats.maxRange) + "m";
                        isOutOfRange = true;
                    }
                }
            }

            // SetActive is called only when the state actually changes.
            if (this.outOfRange.gameObject.activeInHierarchy != isOutOfRange) {
                this.outOfRange.gameObject.SetActive(isOutOfRange);
            }
        }

        for (var i = 0; i < 4; i++) {
            PerformantUI.PerformantSetColor(crosshairParts[i], crosshairColor);
        }

        // Grenade count
        if (playerLoadout.HasGrenades() && activeButtonLayout.totalGrenades.text == "0") {
            // Re-enabled only while the label still shows 0, meaning grenades were gained after
            // running out; the label is updated just after.
            activeButtonLayout.grenadeButton.interactable = true;
        }
        PerformantUI.PerformantSetText(activeButtonLayout.totalGrenades, playerLoadout.GetGrenades().ToString());

        // <Reload>
        if (reloadDuration > 0f) {
            // The fill runs from 1 down to 0, so 1 second into a 2-second reload it is 0.5. At the
            // end the button is re-enabled and the duration cleared.
            float time = Time.time - reloadStarted;
            activeButtonLayout.reloadButtonCircle.fillAmount = 1f - (time / reloadDuration);

            if (time >= reloadDuration) {
                activeButtonLayout.reloadButton.interactable = true;
                reloadDuration = 0f;
            }
        }
        // </Reload>
    }

    /// <summary>
    /// Red also marks headshot hitmarkers.
    /// </summary>
    private static readonly Color CROSSHAIR_RED = Util.HexToColor("F44336");
    private static readonly Color CROSSHAIR_DISABLED = Util.HexToColor("9E9E9E"); 

    /* Actions */
    private const float GRENADE_THROW_TIMEOUT = 3f;

    /// <summary>
    /// Only a successful throw disables the button. It is re-enabled after GRENADE_THROW_TIMEOUT if
    /// grenades remain, otherwise Update waits for new grenades.
    /// </summary>
    public void Grenade() {
        Weapon weapon = playerLoadout.GetCurrentWeapon();
        if (playerController.GrenadeAction(weapon)) {
            activeButtonLayout.grenadeButton.interactable = false;

            if (playerLoadout.HasGrenades()) {
                StartCoroutine("EnableGrenadeButton");
            }

            // Tutorial
            Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.GRENADE);
        }
    }

    IEnumerator EnableGrenadeButton() {
        yield return new WaitForSeconds(GRENADE_THROW_TIMEOUT);
        activeButtonLayout.grenadeButton.interactable = true;
    }

    public void Scope() {
        Weapon weapon = playerLoadout.GetCurrentWeapon();
        playerController.ScopeAction(weapon);

        // For scope-only weapons the shoot button follows the scoping state after the action.
        if (this.activeButtonLayout.shootButton != null && weapon.shootOnlyInScope) {
            this.activeButtonLayout.shootButton.interactable = player.isScoping;
        }

        // Tutorial
        Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.SCOPE);
    }

    /// <summary>
    /// The reload circle starts only when the controller accepts the reload, but the tutorial stage
    /// is reported either way.
    /// </summary>
    public void Reload() {
        Weapon weapon = playerLoadout.GetCurrentWeapon();
        if (playerController.ReloadAction(weapon)) {
            this.TriggerReloadAnimation(player.GetReloadTime(weapon));
        }

        // Tutorial
        Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.RELOAD);
    }

    /// <summary>
    /// Shooting is signalled through a flag held true while the button is pressed.
    /// </summary>
    public void StartShoot() {
        playerController.simulateMouseClick = true;
    }

    public void StopShoot() {
        playerController.simulateMouseClick = false;
    }

    public void TriggerReloadAnimation(float duration) {
        activeButtonLayout.reloadButton.interactable = false;
        reloadStarted = Time.time;
        reloadDuration = duration;
    }

    public void ResetReloadAnimation() {
        reloadStarted = 0f;
    }

    /// <summary>
    /// Ignored for the current slot or an empty one; slot must be a valid index into weaponSlots.
    /// </summary>
    public void ChangeWeapon(int slot) {
        if (slot == playerLoadout.GetCurrentWeaponIndex()) {
            return;
        }
        if (!weaponSlots[slot].hasWeapon) {
            return;
        }

        if (playerController.WeaponChangeAction(slot)) {
            StartCoroutine(ResetChange());

            // Tutorial
            Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.WEAPON_CHANGE);
        }
    }

    /// <summary>
    /// All slot buttons stay locked for 0.8 seconds after a change.
    /// </summary>
    IEnumerator ResetChange() {
        foreach (WeaponSlot slot in weaponSlots) {
            slot.button.interactable = false;
        }
        yield return new WaitForSeconds(0.8f);
        foreach (WeaponSlot slot in weaponSlots) {
            slot.button.interactable = true;
        }
    }

    /// <summary>
    /// The crosshair is hidden while scoping. The sniper image or the extension scope object
    /// toggles according to the weapon's scope mode, and other modes only hide the crosshair.
    /// </summary>
    public void MsgScopingChanged() {
        bool scoping = player.isScoping;
        this.crosshair.SetActive(!scoping);
        switch (playerLoadout.GetCurrentWeapon().scopeMode) {
            case Weapon.ScopeMode.SNIPER:
                this.sniperScope.enabled = scoping;
                break;
            case Weapon.ScopeMode.EXTENSION:
                this.extensionScope.gameObject.SetActive(scoping);
                break;
        }
    }

    public void MsgDamageReceived(Vector3 from) {
        HitIndicator[] indicators = hitIndicatorGroup.GetComponentsInChildren<HitIndicator>();
        foreach (HitIndicator indicator in indicators) {
            // A live indicator within 1 m of the same source suppresses a new one, so repeated
            // hits from one spot do not stack.
            if (Vector3.Distance(indicator.from, from) < 1f) {
                return;
            }
        }

        GameObject hitIndicator = Instantiate(hitIndicatorPrefab, hitIndicatorGroup, false);
        hitIndicator.GetComponent<HitIndicator>().from = from;
    }

    public void MsgHitObject(bool headshot) {
        this.hitmarker.enabled = true;
        this.hitmarker.color = headshot ? CROSSHAIR_RED : Color.white;
        // Restarting the coroutine keeps the marker up for 0.08 seconds after the latest hit.
        StopCoroutine("HideHitmarker");
        StartCoroutine("HideHitmarker");
    }

    IEnumerator HideHitmarker() {
        yield return new WaitForSeconds(0.08f);
        this.hitmarker.enabled = false;
    }

    /// <summary>
    /// Three plain kills before the banner hides show a 3x prefix and three times SCORE_PER_KILL.
    /// An assist always resets the streak to 1. When headshot and assist are both set, the headshot
    /// text is used with assist points.
    /// </summary>
    public void ConfirmKill(bool headshot, bool assist) {
        if (assist || this.lastConfirmationIsHeadshot != headshot) {
            this.confirmationStackCount = 0;
        }
        this.confirmationStackCount++;
        this.lastConfirmationIsHeadshot = headshot;

        string key = headshot ? "confirm.headshot" : (assist ? "confirm.assist" : "confirm.kill");
        string adjective = SimpleLocalization.I18n.Get("kill." + key);

        int points = assist ? Player.SCORE_PER_ASSIST : Player.SCORE_PER_KILL + (headshot ? Player.SCORE_BONUS_PER_HEADSHOT : 0);
        if (this.confirmationStackCount > 1) {
            adjective = this.confirmationStackCount.ToString() + "x " + adjective;
            points = points * this.confirmationStackCount;
        }

        // Child objects are looked up by the names Skull and Header; the skull shows only for
        // headshots.
        this.killConfirmation.transform.Find("Skull").gameObject.SetActive(headshot);
        this.killConfirmation.transform.Find("Header").GetComponent<Text>().text = string.Format("+ {0}", points) + " " + adjective.ToUpper();
        this.killConfirmation.SetActive(true);

        StopCoroutine("HideKillConfirmation");
        StartCoroutine("HideKillConfirmation");
    }

    IEnumerator HideKillConfirmation() {
        yield return new WaitForSeconds(3.5f);
        // Hiding the banner also ends the streak.
        this.confirmationStackCount = 0;
        this.killConfirmation.SetActive(false);
    }

    [System.Serializable]
    public class WeaponSlot {
        public Image root;
        public Button button;
        public Image icon;
        /// <summary>
        /// Set in Start, and read by ChangeWeapon to skip empty slots.
        /// </summary>
        internal bool hasWeapon;

    }

    [System.Serializable]
    public class ButtonLayout {
        public GameObject root;
        /// <summary>
        /// May be unassigned in a layout, which is why every use checks it for null.
        /// </summary>
        public Button shootButton;
        public GameObject scopeButton;
        public Button reloadButton;
        public Image reloadButtonCircle;
        public Button grenadeButton;
        public Text totalGrenades;
        
    }
}
