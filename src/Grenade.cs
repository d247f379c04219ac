/*
 * Base class for thrown explosives. OnEnable loads the stats named by weaponName and turns physics
 * back on; SetPlayer then records the thrower and colours the trail; Start, which Unity runs after
 * both, can make the grenade ignore the thrower's colliders. Subclasses only decide when to call
 * Detonate. Detonate removes the grenade and spawns the explosion effect. On the thrower's own
 * client it sends a Hit command to the server for each visible player in range, scaled by
 * distance. Every other collider that has a rigidbody and isn't behind a wall is pushed away.
 */
using UnityEngine;

public abstract class Grenade : MonoBehaviour {

    /// <summary>
    /// Hex trail colours for the thrower's own grenades, enemy grenades and friendly grenades;
    /// UpdateTrailColor converts them with Util.HexToColor.
    /// </summary>
    private const string FRIENDLY_COLOR = "#2196F3";
    private const string ENEMY_COLOR = "#F44336";
    private const string OWN_COLOR = "#FFAB91";

    public string weaponName;

    public GameObject explosionPref;
    public LayerMask wallLayer;

    public TrailRenderer trail;

    protected WeaponStats stats;
    protected Player player;

    protected bool isLocal;
    protected uint damagerId;

    public virtual void OnEnable() {
        stats = StatsManager.GetStats<WeaponStats>(weaponName);
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<BoxCollider>().enabled = true;
    }

    /// <summary>
    /// Relies on SetPlayer having run first, because player is read here whenever the subclass asks
    /// to ignore thrower collisions.
    /// </summary>
    public virtual void Start() {
        if (DisableThrowerCollisions()) {
            var bc = GetComponent<BoxCollider>();
            foreach (Collider collider in player.GetComponentsInChildren<Collider>())
                Physics.IgnoreCollision(collider, bc);
        }
    }

    protected abstract bool DisableThrowerCollisions();

    protected virtual bool ShouldDealDamage(Player target) {
        return true;
    }

    public void SetPlayer(Player player) {
        this.player = player;

        isLocal = player.isLocalPlayer;
        damagerId = player.GetId();

        UpdateTrailColor();
    }

    /// <summary>
    /// The checks run in order: the local player's own grenade comes first, then any owner the game
    /// mode lets damage the local player, and every remaining owner counts as friendly.
    /// </summary>
    protected virtual void UpdateTrailColor() {
        NetPlayer localNetPlayer = Manager.Network().GetLocalPlayer();
        NetPlayer grenadeOwner = player.netIdentity.owner;

        string color;
        if (player.isLocalPlayer) {
            color = OWN_COLOR;
        } else if (Manager.GameMode().CanInflictDamage(localNetPlayer, grenadeOwner)) {
            color = ENEMY_COLOR;
        } else {
            color = FRIENDLY_COLOR;
        }

        Color trailColor = Util.HexToColor(color);
        trail.startColor = trailColor;
        trail.endColor = trailColor;
    }

    protected void Detonate() {
        // Unity defers Destroy to the end of the frame, so the rest of this method can still read
        // transform.position.
        Destroy(gameObject);
        Destroy(Instantiate(explosionPref, transform.position, Quaternion.identity), 2f);

        bool wasHit = false;

        // A mask of -1 selects all layers, and trigger colliders are skipped.
        foreach (Collider collider in Physics.OverlapSphere(transform.position, stats.maxRange, -1, QueryTriggerInteraction.Ignore)) {
            // Only the thrower's client evaluates damage. On other clients, and for non-player
            // colliders, the else branch applies the physics push instead.
            if (isLocal && collider.tag == "Player") {
                Player target = collider.GetComponent<Player>();

                if (target != null && ShouldDealDamage(target)) {

                    if (Linecast(target.mainCamera.transform.position)) { // Skip targets behind walls
                        continue;
                    }

                    // Hits on the local player still send damage, but they don't count toward the
                    // hit marker.
                    if (!target.isLocalPlayer)
                        wasHit = true;

                    // Decrease damage over distance
                    float decreaseOverRange = stats.decreaseOverRange;
                    float distance = Vector3.Distance(transform.position, collider.transform.position);
                    // Damage stays full up to maxRange*decreaseOverRange and then falls linearly
                    // to zero at maxRange. For example, maxRange 10 and decreaseOverRange 0.5 give
                    // full damage up to 5, a multiplier of 0.5 at 7.5 and 0 at 10. Max clamps the
                    // result for colliders whose centre lies beyond maxRange.
                    float dmgMul = Mathf.Max(distance <= stats.maxRange * decreaseOverRange ? 1 : 1 - (distance - stats.maxRange * decreaseOverRange) / (stats.maxRange * (1 - decreaseOverRange)), 0);

                    // The payload is the command, the target id, the number after the first
                    // character of weaponName, the damage type, the multiplier and the blast
                    // origin. byte.Parse throws unless that suffix is an integer from 0 to 255.
                    Manager.Network().GetServer().SendReliable(NetUtil.QuickWrite(w => {
                        w.Write((byte) NetCmd.Hit);
                        w.Write(target.GetId());
                        w.Write(byte.Parse(weaponName.Substring(1)));
                        w.Write((byte) DamageType.Normal); // no headshot
                        w.Write(dmgMul);
                        NetUtil.Write(w, transform.position);
                    }));
                }
            } else {
                Rigidbody rb = collider.GetComponent<Rigidbody>();
                if (rb != null) {
                    // The push is skipped when a wall lies between the blast and the body's centre
                    // of mass.
                    if (!Linecast(rb.worldCenterOfMass))
                        rb.AddExplosionForce(300f, transform.position, stats.maxRange);
                }
            }
        }

        if (wasHit) {
            // One hit marker is shown per explosion, however many players were hit.
            Player localPlayer = Manager.Network().GetLocalPlayer().GetPlayer();
            if (localPlayer != null)
                localPlayer.SendMessage("MsgHitObject", false);
        }
    }

    /// <summary>
    /// Returns true when something on wallLayer blocks the line from the grenade to pos; subclasses
    /// may override it.
    /// </summary>
    protected virtual bool Linecast(Vector3 pos) {
        return Physics.Linecast(transform.position, pos, wallLayer);
    }
}
