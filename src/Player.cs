/*
 * Drives one networked player. Start reads heal settings and accessory multipliers, then sets
 * layers, cameras and PlayerPart activation depending on whether the instance is the local player.
 * Each frame, the local player asks the connection for heals and reports its own death when it
 * falls below the map, while remote copies track their visibility. RPC handlers apply health,
 * damage, death and kill-feed data sent over the network. The getters at the end combine movement
 * state, weapon values and accessory multipliers into accuracy, speed and reload values.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.PostProcessing;

public class Player : NetBehaviour
{
    /// <summary>
    /// Sent as the killer byte of the PLAYER_DIE packets that the local player emits when it falls
    /// out of the map or touches a "Death" object.
    /// </summary>
    public const byte       SUICIDE_DEATH = 255;

    public const int        SCORE_PER_KILL = 10;
    public const int        SCORE_PER_ASSIST = 2;
    public const int        SCORE_BONUS_PER_HEADSHOT = 2;

    public const string     LOCAL_PLAYER = "LocalPlayer";
    public const string     REMOTE_PLAYER = "RemotePlayer";

    public const string     PLAYER_COLLIDER = "PlayerCollider";
    public const string     IGNORE_RAYCAST = "Ignore Raycast";

    /// <summary>
    /// These set how long the detached main camera survives after death: KILL_CAM_DURATION when a
    /// kill cam is shown, NO_KILL_CAM_DURATION otherwise.
    /// </summary>
    public const float      NO_KILL_CAM_DURATION = 2.0f;
    const float             KILL_CAM_DURATION = 4.0f;

    const float             OUT_OF_MAP_Y = -50.0f;

    const string FRIEND_COLOR = "#008BFF";
    const string ENEMY_COLOR = "#FF0000";

    /// <summary>
    /// Written only by CalcVisibility, which skips the local player, so on the local instance these
    /// keep their default values.
    /// </summary>
    public bool isInFrustum { get; internal set; }
    public bool isOnScreen { get; internal set; }
    
    public LayerMask        visibilityMask;

    public Camera           mainCamera;
    public Camera           weaponCamera;

    public GameObject       playerPivot;
    public GameObject       character;
    public GameObject       weaponRoot;
    public GameObject       effectRoot;

    [HideInInspector]
    public Renderer         activeSkin;

    public float            speed = 7.0f;
    public float            climbSpeed = 6.0f;
    public float            jumpHeight = 2.0f;

    /// <summary>
    /// These start at 1 and are replaced in Start from the accessory stats.
    /// </summary>
    float                   speedAccessoryMultiplier = 1;
    float                   accuracyAccessoryMultiplier = 1;
    float                   reloadAccessoryMultiplier = 1;

    public float            healDelayAfterDamage;
    public float            healDelay;
    public float            healAmount;

    bool                    regenerateHealth;

    float                   lastHealTime;
    float                   lastDamageTime;

    /// <summary>
    /// SetHealth writes both values and RpcHealthUpdate writes only health; Update compares the two
    /// to decide whether to request healing.
    /// </summary>
    float health;
    float maxHealth;

    internal bool isShooting;
    internal bool isReloading;
    internal bool isThrowing;
    internal bool isScoping;
    internal bool isMoving;
    internal bool isSpectated;

	void Start ()
    {
        // PlayerPrefs.GetFloat returns 0 for a missing key, so an absent setting means no waiting
        // time in the heal checks.
        healDelayAfterDamage = PlayerPrefs.GetFloat("HEAL_TIMEOUT");
        healDelay = PlayerPrefs.GetFloat("HEAL_DELAY");
        healAmount = PlayerPrefs.GetFloat("HEAL_AMOUNT");

        name = "Player#" + GetId();
        regenerateHealth = Manager.GameMode().settings.regenerateHealth;

        speedAccessoryMultiplier = 1 + StatsUtil.GetAccessory(0);   // Speed
        // Accuracy and reload subtract, so a 0.1 accessory value gives a 0.9 multiplier. The speed
        // accessory adds.
        accuracyAccessoryMultiplier = 1 - StatsUtil.GetAccessory(1);// Accuracy
        reloadAccessoryMultiplier = 1 - StatsUtil.GetAccessory(4);  // Reload

        // The heal delay shrinks by the accessory value, for example 5 s with a 0.2 accessory
        // becomes 4 s.
        healDelay *= 1 - StatsUtil.GetAccessory(2);                 // Health Delay

        if (!isLocalPlayer)
        {
            Util.SetLayer(gameObject, LayerMask.NameToLayer(REMOTE_PLAYER), false, LayerMask.NameToLayer(PLAYER_COLLIDER), LayerMask.NameToLayer(IGNORE_RAYCAST));
            // A remote copy's cameras are turned off so that only the local player's cameras
            // render.
            mainCamera.gameObject.SetActive(false);
            weaponCamera.gameObject.SetActive(false);

            foreach (PlayerPart part in GetComponents<PlayerPart>())
            {
                // On remote copies, parts flagged as local-only are disabled and all other parts
                // are activated; the local player activates every part.
                if (part.IsLocalPlayerOnly())
                {
                    part.enabled = false;
                }
                else
                {
                    part.Activate();
                }
            }
        }
        else
        {
            foreach (PlayerPart part in GetComponents<PlayerPart>())
            {
                part.Activate();
            }

            Util.SetLayer(gameObject, LayerMask.NameToLayer(LOCAL_PLAYER), false, LayerMask.NameToLayer(IGNORE_RAYCAST));
            Manager.UI().OnLocalPlayerSpawn();
            Manager.Game().UpdatePlayerColliders();

            // Assign Post processing profile
            PostProcessingBehaviour ppController = mainCamera.GetComponent<PostProcessingBehaviour>();
            // The profile is assigned only when both the camera component and the shared profile
            // exist, and otherwise the camera keeps its current profile.
            if (ppController != null && PPCProfile.profile != null)
            {
                ppController.profile = PPCProfile.profile;
            }
        }
    }

    void Update ()
    {
        if (isLocalPlayer)
        {
            float time = Time.time;
            if (regenerateHealth)
            {
                // All three conditions must hold. With healDelayAfterDamage 3 and healDelay 1,
                // after damage at t=10 the first request goes out after t=13 and then one each
                // time more than 1 s has passed. Health itself changes only when the server
                // reports it, so requests continue until the reported health reaches maxHealth.
                if (time - lastDamageTime > healDelayAfterDamage && time - lastHealTime > healDelay && health < maxHealth )
                {
                    lastHealTime = time;
                    // The packet holds the PLAYER_HEAL id byte followed by the heal amount as a
                    // float.
                    netIdentity.connection.SendReliable(NetUtil.QuickWrite(delegate (BinaryWriter w)
                    {
                        w.Write((byte)NetworkManager.PacketId.PLAYER_HEAL);
                        w.Write(healAmount);
                    }));
                }
            }
        }

        // Runs for the local player only, each frame, until the object is destroyed.
        if (isLocalPlayer && transform.position.y <= OUT_OF_MAP_Y)
        {
            // The packet holds the PLAYER_DIE id, SUICIDE_DEATH in the killer position and two
            // zero bytes.
            netIdentity.connection.SendReliable(new byte[] { (byte)NetworkManager.PacketId.PLAYER_DIE, SUICIDE_DEATH, 0, 0});
        }

        CalcVisibility();
    }

    void CalcVisibility()
    {
        if (!isLocalPlayer)
        {
            // Renderer.isVisible is true when any camera renders this skin.
            isInFrustum = activeSkin.isVisible;

            Camera mainCam = Camera.main;
            if (mainCam != null && mainCamera != null)
            {
                // On screen means no collider in visibilityMask lies between the scene's main
                // camera and this player's own camera position; if either camera is missing, the
                // previous value is kept.
                isOnScreen = !Physics.Linecast(mainCam.transform.position, mainCamera.transform.position, visibilityMask);
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (isLocalPlayer && collision.gameObject.tag == "Death")
        {
            netIdentity.connection.SendReliable(new byte[] { (byte)NetworkManager.PacketId.PLAYER_DIE, SUICIDE_DEATH, 0, 0 });
        }
    }

    /// <summary>
    /// This reaches only the colliders on this GameObject, not those on children.
    /// </summary>
    public void SetCollidersEnabled(bool enabled)
    {
        foreach (Collider collider in GetComponents<Collider>())
        {
            collider.enabled = enabled;
        }
    }

    internal void SetHealth(float health, float maxHealth)
    {
        this.health = health;
        this.maxHealth = maxHealth;
    }

    [NetRpc(Ids.RPC_PLAYER_HEALTH_UPDATE)]
    public void RpcHealthUpdate(byte[] data)
    {
        // The payload must be exactly one 4-byte float, and any other length is ignored.
        if (data == null || data.Length != 4)
        {
            return;
        }

        health = BitConverter.ToSingle(data, 0);
    }

    [NetRpc(Ids.RPC_PLAYER_ON_DAMAGE)]
    void RpcOnDamage(byte[] data)
    {
        // The 12 bytes are the three floats of the damage source position; resetting
        // lastDamageTime postpones health regeneration.
        if (data == null || data.Length != 12)
        {
            return;
        }


        lastDamageTime = Time.time;

        Vector3 from = Vector3.zero;

        NetUtil.QuickRead(data, delegate (BinaryReader r)
        {
            NetUtil.ReadVector3(r, ref from);
        });

        // Passes the source position to every component on this GameObject that defines
        // MsgDamageReceived.
        SendMessage("MsgDamageReceived", from);
    }


    [NetRpc(Ids.RPC_PLAYER_ON_DEATH)]
    public void RpcOnDeath(byte[] data)
    { 
        // The layout is five bytes read in order: death type, killer id, kill-cam flag, weapon and
        // level.
        if (data == null || data.Length != 5)
        {
            return;
        }

        byte type = 0;
        byte killer = 0;
        bool killCam = false;
        byte weapon = 0;
        byte level = 0;

        NetUtil.QuickRead(data, delegate(BinaryReader r)
        {
            type = r.ReadByte();
            killer = r.ReadByte();
            killCam = r.ReadBoolean();
            weapon = r.ReadByte();
            level = r.ReadByte();
        });

        SendMessage("MsgOnDeath");

        if (isLocalPlayer)
        {
            PlayerLoadout loadout = GetComponent<PlayerLoadout>();
            if (loadout != null)
            {
                Weapon currentWeapon = loadout.GetCurrentWeapon();
                if (currentWeapon != null)
                {
                    PlayerStats.DeathWith(currentWeapon.stats.id);
                }
            }

            // Unparent main camera
            mainCamera.transform.parent = null;
            // Destroy main camera after X seconds
            Destroy(mainCamera.gameObject, killCam ? KILL_CAM_DURATION : NO_KILL_CAM_DURATION);

            NetPlayer killerPlayer = Manager.Network().GetPlayer(killer);

            // Create kill cam
            if (killCam)
            {
                KillCamera killCamComponent = mainCamera.gameObject.AddComponent<KillCamera>();
                // An unknown killer id leaves killer null, so the kill camera stays still instead
                // of tracking anyone.
                killCamComponent.killer = killerPlayer != null ? killerPlayer.GetPlayer() : null;
            }

            // If the killer id is not found, the UI receives the local player's own NetPlayer
            // instead.
            Manager.UI().OnLocalPlayerDeath(killerPlayer != null ? killerPlayer : netIdentity.owner, weapon, level, killCam);
        }

        PlayerAnimator animator = GetComponent<PlayerAnimator>();
        if (animator != null)
        {
            animator.PlayDeathAnimation(type);
        }

        // Unparent character
        character.transform.parent = null;

        Util.SetLayer(character, LayerMask.NameToLayer(REMOTE_PLAYER), false);
        // Animators are skipped so the death animation keeps playing, and this check must come
        // first because Animator is also a Behaviour. Colliders are not Behaviours in Unity, so
        // they need their own check.
        foreach (var component in character.GetComponentsInChildren<Component>())
        {
            if (component as Animator)
            {
                continue;
            }

            if (component as Collider)
            {
                ((Collider) component).enabled = false;
            }

            if (component as Behaviour)
            {
                ((Behaviour) component).enabled = false;
            }
        }

        // PlayerDecay is re-enabled after the loop has disabled it, so this must follow the loop;
        // the character, already detached, stays in the scene when the network object is destroyed
        // next.
        character.GetComponent<PlayerDecay>().enabled = true;

        // Destroy netobject
        netIdentity.owner.DestroyObject();
    }

    [NetRpc(Ids.RPC_PLAYER_ON_ASSIST)]
    public void RpcOnAssist(byte[] data)
    {
        if (isLocalPlayer)
        {
            // The payload is ignored, and only the local player shows an assist confirmation.
            GetComponent<PlayerUI>().ConfirmKill(false, true);
        }
    }

    [NetRpc(Ids.RPC_PLAYER_UPDATE_KILL_FEED)]
    public void RpcUpdateKillFeed(byte[] data)
    {
        if (data == null || data.Length != 5)
        {
            return;
        }
        
        byte victim = data[0];
        byte killer = data[1];
        byte weaponId = data[2];
        // The headshot flag counts only when the byte at index 4 is exactly 1.
        bool isHeadshot = data[4] == 1;

        NetPlayer localPlayer = Manager.Network().GetLocalPlayer();

        // The stat and kill confirmation fire when the local player's id equals the killer byte.
        if (localPlayer != null && localPlayer.id == killer)
        {
            // The stat key is "w" followed by the weapon id, for example weapon 7 gives "w7".
            PlayerStats.KillWith("w" + weaponId);

            if (localPlayer.gameObject != null)
            {
                localPlayer.gameObject.GetComponent<PlayerUI>().ConfirmKill(isHeadshot, false);
            }
        }

        // Every client adds the feed entry, whether or not it took part in the kill.
        Manager.UI().overlayScreen.AddFeed(Manager.Network().GetPlayer(victim), Manager.Network().GetPlayer(killer), weaponId, isHeadshot);
    }

    public byte GetId()
    {
        return netIdentity.owner.id;
    }

    public float GetHealth()
    {
        return health;
    }

    public float GetMaxHealth()
    {
        return maxHealth;
    }

    /// <summary>
    /// Example: moving while scoped with scopeId 0 gives 1.5 × 0.85 = 1.275, then with a weapon
    /// multiplier of 1 and an accessory multiplier of 0.9 the result is 1.1475.
    /// </summary>
    public float GetAccuracyMultiplier(Weapon weapon)
    {
        float multiplier = 1;
        if (isMoving)
        {
            multiplier *= 1.5f;
        }

        if (isScoping)
        {
            if (weapon.scopeId == 0)
            {
                multiplier *= 0.85f;
            }
            else
            {
                multiplier *= weapon.scopeMultiplier;
            }
        }

        return multiplier * weapon.accuracyMultiplier * accuracyAccessoryMultiplier;
    }

    public float GetSpeedMultiplier()
    {
        float multiplier = 1;
        // Scoping takes precedence, so a scoping player who is also reloading gets only 0.4; with
        // a 0.1 speed accessory that becomes 0.4 × 1.1 = 0.44.
        if (isScoping)
        {
            multiplier *= 0.4f;
        }
        else if (isThrowing || isReloading)
        {
            multiplier *= 0.65f;
        }

        return multiplier * speedAccessoryMultiplier;
    }

    public float GetReloadTime(Weapon weapon)
    {
        // Example: a 2 s reload with a 0.1 reload accessory takes 2 × 0.9 = 1.8 s.
        return weapon.stats.reloadTime * reloadAccessoryMultiplier;
    }

    public string GetPlayerColor(NetPlayer player)
    {
        // Because && binds tighter than ||, a player is friendly when they share a non-zero team
        // with this player or are this player; players on team 0 see every other player as an
        // enemy.
        return netIdentity.owner.team == player.team && netIdentity.owner.team != 0 || player.id == netIdentity.owner.id ? FRIEND_COLOR : ENEMY_COLOR;
    }

    public static string GetPlayerColorStatic(NetPlayer player)
    {
        NetPlayer localPlayer = Manager.Network().GetLocalPlayer();

        // With no local player, every player gets the enemy colour.
        return localPlayer != null && (localPlayer.team == player.team && localPlayer.team != 0 || player.id == localPlayer.id) ? FRIEND_COLOR : ENEMY_COLOR;
    }
}
