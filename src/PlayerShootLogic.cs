using System;
using System.IO;
using UnityEngine;

[RequireComponent(typeof(PlayerAnimator))]
[RequireComponent(typeof(PlayerMotor))]
public class PlayerShootLogic : PlayerPart
{
    /// <summary>
    /// Name of the object that vfx should appear
    /// </summary>
    public const string MUZZLE_SPAWN = "Muzzle";
    private const string COLLIDER_HEAD = "ColliderHead";
    private const string COLLIDER_BODY = "ColliderBody";
    private const float SHOOT_PARTICLE_SCOPE_OFFSET = -0.35f;
    /// <summary>
    /// Layers that the raycast should ignore
    /// </summary>
    public LayerMask raycastIgnore;
    /// <summary>
    /// Instantiated when a normal object is shot
    /// </summary>
    public GameObject objectHitPref;
    /// <summary>
    /// Instantiated when a player is shot
    /// </summary>
    public GameObject playerHitPref;
    /// <summary>
    /// Instantiated when shooting
    /// </summary>
    public GameObject muzzleFlash;
    public ParticleSystem shootParticles;
    public AudioClip hitSound;
    internal PlayerLoadout loadout;

    /// <summary>
    /// The last time a shot was fired
    /// </summary>
    
    private float lastFireTime;
    private float fireSpeedAccessoryMultiplier = 1f;
                /// <summary>
    /// Initialize fire timeout
    /// </summary>
    
    void Start()
    {
        this.loadout = GetComponent<PlayerLoadout>();
        shootParticles.gameObject.layer = 0; // ALWAYS RENDER
        // The accessory value shortens the fire interval. For example, 0.2 gives a multiplier of
        // 0.8.
        fireSpeedAccessoryMultiplier = 1f - StatsUtil.GetAccessory(3);
    }

    public override bool IsLocalPlayerOnly()
    {
        return false;
    }

    /// <summary>
    /// Finds a intersection from a ray that is fired from the player, with 
    /// spray for a certain weapon
    /// </summary>

    public bool Raycast(Weapon weapon, out RaycastHit hit, out Player hitPlayer, bool withSpray, float radiusCast=0f)
    {
        // Spray is in pixels and scales with screen width relative to 1920. At 1280 wide with
        // accuracy 30, it is ±20 px, before the player's accuracy multiplier.
        float spray = withSpray ? ((Screen.width/1920f) * weapon.stats.accuracy * this.player.GetAccuracyMultiplier(weapon)) : 0;
        Vector3 screenPoint = new Vector3(
            Screen.width / 2 + UnityEngine.Random.Range(-1f, 1f) * spray,
            Screen.height / 2 + UnityEngine.Random.Range(-1f, 1f) * spray,
            0
        );

        if(radiusCast == 0f)
        {
            var res = Physics.Raycast(this.player.mainCamera.ScreenPointToRay(screenPoint),
                                                   out hit, weapon.stats.maxRange, ~raycastIgnore);
            // The Player is searched upward from the hit object's root, so hits on level geometry
            // return null.
            hitPlayer = res ? hit.transform.root.GetComponentInParent<Player>() : null;
            return res;
        }

        // The sphere cast returns only the first hit that belongs to a player; hits on the level
        // are skipped, not treated as a block.
        var intersections = Physics.SphereCastAll(this.player.mainCamera.ScreenPointToRay(screenPoint), radiusCast, weapon.stats.maxRange, ~raycastIgnore);

        foreach(var intersection in intersections)
        {
            var intersectedPlayer = intersection.transform.root.GetComponentInParent<Player>();
            if(intersectedPlayer != null)
            {
                hit = intersection;
                hitPlayer = intersectedPlayer;
                return true;
            }
        }

        hit = new RaycastHit();
        hitPlayer = null;
        return false;
    }

    /// <summary>
    /// Sets the sub time until next shot can be fired
    /// </summary>
    
    public void ForceShootTimeout(Weapon weapon, float duration)
    {
        // This back-dates lastFireTime so that the base fireSpeed wait ends after duration. The
        // accessory multiplier is not included in this.
        this.lastFireTime = Time.time + duration - weapon.stats.fireSpeed;
    }

    /// <summary>
    /// Calculate remaining timeout until next shot
    /// </summary>

    public float GetRemainingTimeout(Weapon weapon)
    {
        // Zero or less means a shot is allowed.
        return weapon.stats.fireSpeed * fireSpeedAccessoryMultiplier - (Time.time - this.lastFireTime);
    }

    /// <summary>
    /// Shoot a weapon!
    /// </summary>
    /// <param name="weapon">Weapon to shoot</param>
    
    public bool TryShoot(Weapon weapon)
    {
        if (GetRemainingTimeout(weapon) <= 0 && weapon.CanShoot())
        {
            // The timer is set before Shoot. If Shoot returns false on a non-local player, the
            // cooldown still starts.
            this.lastFireTime = Time.time;
            return this.Shoot(weapon);
        }
        return false;
    }

    private bool Shoot(Weapon weapon)
    {
        if (!isLocalPlayer || !player || !player.mainCamera)
            return false;
        // Ammo is used before the hit test, so a miss still costs a round.
        weapon.Consume();

        if (this.Raycast(weapon, out RaycastHit hit, out Player target, true))
        {
            // This sends only the 12-byte hit point; RpcOnShoot accepts exactly 12 bytes.
            this.SendRpc(new RpcCall(this.RpcOnShoot), new RpcDataSerializer((BinaryWriter w) =>
            {
                NetUtil.Write(w, hit.point);

            }));

            this.OnShoot(hit.point);
            if (weapon.specialBehaviour != null)
            {
                weapon.specialBehaviour.OnRaycast(target, player, weapon, hit);
            }
            else
            {
                // Only colliders tagged head or body count as player hits; any other part of a
                // player is handled as an object hit.
                var headshot = hit.collider.tag == COLLIDER_HEAD;
                if (target != null && (headshot || hit.collider.tag == COLLIDER_BODY))
                {
                    this.SendShootCommand(target.GetId(), headshot, hit.point, hit.normal, player.transform.position);
                    Manager.Audio().PlayClip(hitSound);
                    // The hit is always sent; only the local hit marker depends on the game mode's
                    // damage rule.
                    if (Manager.GameMode().CanInflictDamage(target.netIdentity.owner, player.netIdentity.owner))
                    {
                        this.SendMessage("MsgHitObject", headshot);
                    }
                }
                else
                {

                    this.SendRpc(new RpcCall(this.RpcOnHit), new RpcDataSerializer((BinaryWriter w) =>
                    {
                        NetUtil.Write(w, hit.point);
                        NetUtil.Write(w, hit.normal);
                        // This marks a non-player hit, making 12 + 12 + 1 = 25 bytes, the length
                        // RpcOnHit checks for.
                        w.Write(false);

                    }));

                    this.OnHit(hit.point, hit.normal, false);
                }
            }
        }
        else
        {
            this.SendRpc(new RpcCall(this.RpcOnShoot), null);
            // Vector3.zero means no target, so OnShoot skips aiming the muzzle.
            this.OnShoot(Vector3.zero);
        }
        Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.SHOOT);
        return true;
    }

#pragma warning disable CS0618

    /// <summary>
    /// Receive a message that the player has shot a bullet, show 
    /// all effects on the remote players
    /// </summary>
    
    [NetRpc((byte)NetMessageData.WEAPON_FIRE_OTHER)]
    public void RpcOnShoot(byte[] data)
    {
        var hit = Vector3.zero;
        // Any other length leaves hit at zero, and the effects play without aiming.
        if (data != null && data.Length == 12)
        {
            NetUtil.QuickRead(data, (BinaryReader r) =>
            {
                NetUtil.ReadVector3(r, ref hit);
            });
        }

        this.OnShoot(hit);
    }

#pragma warning restore

    private void OnShoot(Vector3 hit)
    {
        // Play the sound
        var weapon = this.loadout.GetCurrentWeapon();
        if (weapon != null)
        {
            weapon.PlayShootSound();

            // Find position of muzzle
            var muzzle = weapon.gameObject.transform.Find(MUZZLE_SPAWN);
            
            // This throws if the current weapon has no child named Muzzle.
            Vector3 position = muzzle.position;
            Quaternion rotation = muzzle.rotation;
            if(player.isScoping)
            {
                // While scoped, effects start below the camera instead of at the hidden muzzle.
                position = player.mainCamera.ScreenToWorldPoint(Vector3.zero) + new Vector3(0f, SHOOT_PARTICLE_SCOPE_OFFSET, 0f);
                rotation = player.mainCamera.transform.rotation;
            }

            if(weapon.specialBehaviour == null && !weapon.hasSilencer)
            {
                Vector3 r = rotation.eulerAngles;
                // This turns the flash prefab's axis to line up with the muzzle direction.
                r.x -= 90;
                r.z -= 90;
                // The flash is disabled and re-enabled so it restarts on every shot.
                muzzleFlash.SetActive(false);
                muzzleFlash.transform.SetPositionAndRotation(position, Quaternion.Euler(r));
                Util.SetLayer(muzzleFlash, weapon.gameObject.layer);
                muzzleFlash.SetActive(true);
            }

            if (weapon.specialBehaviour != null)
            {
                weapon.specialBehaviour.OnShootEffect(player, position, rotation);
            }
            else if(!weapon.hasSilencer)
            {
                if (hit != Vector3.zero)
                {
                    // Point the particles up to the hit location
                    rotation = Quaternion.LookRotation(hit - position);
                }

                // Play the shoot particles
                shootParticles.gameObject.transform.SetPositionAndRotation(position, rotation);
                this.shootParticles.Play();
            }
        }
    }

    private void SendShootCommand(byte target, bool headshot, Vector3 point, Vector3 normal, Vector3 shooterPosition)
    {
        this.netIdentity.connection.SendReliable(NetUtil.QuickWrite((BinaryWriter w) =>
        {
            w.Write((byte)NetMessageData.PLAYER_HIT);
            w.Write(target);
            w.Write(headshot);
            // The distance is measured from the player's current transform. The server reads
            // fields in this order: target, headshot, distance, point, normal, shooter position.
            w.Write((point - this.player.transform.position).magnitude);
            NetUtil.Write(w, point);
            NetUtil.Write(w, normal);
            NetUtil.Write(w, shooterPosition);
        }));
    }

#pragma warning disable CS0618

    /// <summary>
    /// Receive a message that the player has shot a position and hit something, also if the shooter missed the 
    /// bullet, show all effects on the remote players
    /// </summary>
    
    [NetRpc((byte)NetMessageData.WEAPON_HIT_OTHER)]
    public void RpcOnHit(byte[] data)
    {
        if(data == null || data.Length != 25)
        {
            return;
        }

        var point = Vector3.zero;
        var normal = Vector3.zero;
        bool hitPlayer = false;
        
        NetUtil.QuickRead(data, (BinaryReader r) =>
        {
            NetUtil.ReadVector3(r, ref point);
            NetUtil.ReadVector3(r, ref normal);
            hitPlayer = r.ReadBoolean();
        });

        this.OnHit(point, normal, hitPlayer);
    }

#pragma warning restore

    private void OnHit(Vector3 point, Vector3 normal, bool hitPlayer)
    {
        // The local player already played its own hit sound, so the player-hit effect is skipped
        // here.
        if (hitPlayer && isLocalPlayer){
			return; // Do not render hit effect on itself
        }

        GameObject hitEffect = Instantiate(hitPlayer ? this.playerHitPref : this.objectHitPref, point, Quaternion.identity);
        Destroy(hitEffect, 2f);
    }

    /// <summary>
    /// Called when the player is dead
    /// </summary>

    void MsgOnDeath()
    {
        // The effect objects are destroyed on death; OnShoot would use them afterwards unless it
        // stops being called.
        Destroy(muzzleFlash);
        Destroy(shootParticles.gameObject);
    }
}
