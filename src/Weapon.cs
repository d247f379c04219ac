/*
 * Holds one weapon's stats, ammo counts, extension modifiers and sounds. Init must run after stats
 * are available and before AddExtension, because Init resets the multipliers and AddExtension can
 * call Refill. Ammo moves between the magazine and the reserve through Reload, Consume, Refill and
 * ShiftFromMag. Bolt-action weapons hold one round at a time and reload after every shot.
 */
using UnityEngine;

public class Weapon : MonoBehaviour {

    public const float FIRE_RATE_MUL = 0.75f;
    public const float ACCURACY_MUL = 0.6f;

    [HideInInspector]
    public WeaponStats stats;
    [HideInInspector]
    public SpecialBehaviour specialBehaviour;
    [HideInInspector]
    public ActionCallback actionCallback;

    public Type type;
    public ScopeMode scopeMode;

    public bool isBoldAction;
    public bool shootOnlyInScope;
    public bool dontRestartSound;

    public bool hasSilencer { get; private set; }
    public byte scopeId { get; private set; }

    public float accuracyMultiplier { get; private set; }
    public float scopeMultiplier { get; private set; }
    public float playerRotation;

    public AudioClip shootSound;
    public AudioClip reloadSound;

    private AudioSource shootSource;
    private AudioSource reloadSource;

    private int ammoInMag;
    private int totalAmmoLeft;
    private int ammoPerMagazine;

    void OnEnable() {
        // Optional companion components on the same object. Either one can be null, and callers
        // check before use.
        specialBehaviour = GetComponent<SpecialBehaviour>();
        actionCallback = GetComponent<ActionCallback>();

        // An empty id falls back to the object name.
        if (stats.id.Equals(string.Empty))
            stats.id = gameObject.name;
    }

    public void Init(WeaponStats stats) {

        this.stats = stats;
        accuracyMultiplier = 1.0f;
        scopeMultiplier = 1.0f;

        ammoPerMagazine = this.stats.ammoPerMagazine;
        if (isBoldAction) {
            // With a one-round magazine, Consume reloads after every shot.
            ammoPerMagazine = 1;
        }
        Refill();

        // hasSilencer is read when the sources are created here, so a silencer added later through
        // AddExtension doesn't change the shoot source.
        CreateSoundSources();
    }

    public void AddExtension(string name) {

        if (name == "e0") { // Silencer
            hasSilencer = true;
        }

        if (name == "e1") { // Extended Mag
            // The magazine grows by efficacy and the result is truncated. For example, 30 with an
            // efficacy of 0.5 gives 45. Refill then resets all ammo to the new size.
            ammoPerMagazine = (int) (ammoPerMagazine * (1f + StatsManager.GetStats<ExtensionStats>(name).efficacy));
            Refill();
        }

        if (name == "el2") { // Foregrip
            accuracyMultiplier *= StatsManager.GetStats<ExtensionStats>(name).efficacy;
        }

        if (name.StartsWith("es")) { // Scopes
            // The number after "es" plus one, so es0 becomes scope id 1 and 0 stays free for no
            // scope.
            scopeId = (byte) (byte.Parse(name.Substring(2)) + 1);
            scopeMultiplier *= StatsManager.GetStats<ExtensionStats>(name).efficacy;
        }

        // Enable extension game object
        foreach (Transform child in transform) {
            if (child.name == name)
                child.gameObject.SetActive(true);
        }
    }

    private void CreateSoundSources() {
        if (shootSound != null) {
            shootSource = gameObject.AddComponent<AudioSource>();
            shootSource.clip = shootSound;
            shootSource.playOnAwake = false;
            shootSource.spatialBlend = 1f;

            if (hasSilencer) {
                shootSource.volume = 0.5f;
                shootSource.pitch = 3f;
            }
        }

        if (reloadSound != null) {
            reloadSource = gameObject.AddComponent<AudioSource>();
            reloadSource.clip = reloadSound;
            reloadSource.playOnAwake = false;
            reloadSource.spatialBlend = 1f;
        }
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    public void SetObjectLayer(string layer) {
        Util.SetLayer(gameObject, LayerMask.NameToLayer(layer), false, new int[] { LayerMask.NameToLayer(Player.IGNORE_RAYCAST) });
    }

    public bool CanShoot() {
        return ammoInMag > 0;
    }

    public bool CanReload() {
        // Bolt-action weapons never report a reload because Consume already handles it.
        return !isBoldAction && ammoInMag < ammoPerMagazine && totalAmmoLeft > 0;
    }

    public void Consume() {
        ammoInMag--;

        if (isBoldAction)
            Reload();
    }

    public void Refill() {
        ammoInMag = 0;
        // Example: 30 rounds per magazine and 4 magazines give a reserve of 120. After Reload
        // there are 30 in the magazine and 90 left.
        totalAmmoLeft = ammoPerMagazine * stats.maxMagazines;
        Reload();

        if (specialBehaviour != null)
            specialBehaviour.OnRefill();
    }

    public void Reload() {
        // Fills the magazine only as far as the reserve allows. For example, 12 of 30 loaded with
        // 10 in reserve adds 10, giving 22 and 0.
        int addAmmo = Mathf.Min(ammoPerMagazine - ammoInMag, totalAmmoLeft);
        ammoInMag += addAmmo;
        totalAmmoLeft -= addAmmo;
    }

    public void Empty() {
        ammoInMag = 0;
        totalAmmoLeft = 0;
    }

    public void ShiftFromMag() {
        // Returns the loaded rounds to the reserve, so no ammo is lost.
        totalAmmoLeft += ammoInMag;
        ammoInMag = 0;
    }

    public int GetAmmoInMag() {
        return ammoInMag;
    }

    public int GetTotalAmmoLeft() {
        return totalAmmoLeft;
    }

    public void PlayShootSound() {
        // With dontRestartSound set, a shot that is still playing isn't cut off and started again.
        if (shootSource != null && (!dontRestartSound || !shootSource.isPlaying))
            shootSource.Play();
    }

    public void PlayReloadSound() {
        if (reloadSource != null)
            reloadSource.Play();
    }

    public interface SpecialBehaviour {
        void OnRaycast(Player target, Player shooter, Weapon weapon, RaycastHit hit);
        void OnShootEffect(Player player, Vector3 effectPos, Quaternion effectRot);
        void OnRefill();
    }

    public interface ActionCallback {
        void SingleShot();
        void StartShoot();
        void StopShoot();
    }

    public enum Type {
        NO_WEAPON,
        PISTOL,
        ASSAULT_RIFLE_01,
        ASSAULT_RIFLE_02,
        SHOTGUN,
        SNIPER_RIFLE,
        RIFLE,
        SMG,
        RPG,
        MINI_GUN,
        GRENADE,
        SPECIAL_WEAPON
    }

    public enum ScopeMode : byte {
        NONE,
        SNIPER,
        EXTENSION
    }

    public enum FireMode : byte {
        FULL_AUTO,
        SINGLE
    }

}
