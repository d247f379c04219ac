using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger volume of the flame thrower that damages players it touches, at most once per fireSpeed
/// seconds each.
/// </summary>
public class FlameThrowerCollider : MonoBehaviour {
    // List of players who recently got hit and therefore should not receive more damage for a short time
    private List<uint> timeoutPlayers = new List<uint>();

    private FlameThrower flameThrower;
    private Weapon weapon;
    private bool dealDamage;

    /// <summary>
    /// Reset every physics step so the flame effect plays at most once per step, however many
    /// players are inside the trigger.
    /// </summary>
    private bool firstInFrame;

    private void Awake() {
        flameThrower = transform.parent.GetComponent<FlameThrower>();
    }

    public void Setup(Weapon weapon, bool dealDamage) {
        this.weapon = weapon;
        this.dealDamage = dealDamage;

        var collider = GetComponent<BoxCollider>();
        // The box starts half a unit in front of the nozzle and reaches maxRange forward; its
        // width and height equal the accuracy stat, e.g. maxRange 6 gives center z 3.5 and depth
        // 6.
        collider.center = new Vector3(0, 0, weapon.stats.maxRange / 2 + 0.5f);
        collider.size = new Vector3(weapon.stats.accuracy, weapon.stats.accuracy, weapon.stats.maxRange);
    }

    void FixedUpdate() {
        firstInFrame = true;
    }

    private void OnTriggerStay(Collider other) {
        if (other.tag == "Player") {
            var shooter = transform.root.GetComponent<Player>();

            var target = other.transform.root.GetComponent<Player>();

            // Target should be a player and not already have been hit recently
            if (target == null || timeoutPlayers.Contains(target.GetId()))
                return;

            // Check if there is a free line of sight to the target
            if (Physics.Linecast(shooter.mainCamera.transform.position, target.mainCamera.transform.position, shooter.visibilityMask))
                return;

            if (firstInFrame) { // Only create effects once a frame even if multiple targets are hit at once
                firstInFrame = false;
                flameThrower.OnShootEffect(null, Vector3.zero, Quaternion.identity);
            }

            if (dealDamage && target != null && !target.isLocalPlayer) {
                // The timeout is started before the hit is sent, so later OnTriggerStay calls
                // inside the same window return early.
                StartCoroutine(TimeoutPlayer(target));

                // Send target to server for verification
                shooter.netIdentity.connection.SendReliable(NetUtil.QuickWrite(w => {
                    w.Write((byte) NetCmd.Hit);
                    w.Write(target.GetId());
                    // The weapon id is sent as the number after its first character, so ids must
                    // be one letter followed by 0 to 255.
                    w.Write(byte.Parse(weapon.stats.id.Substring(1)));
                    w.Write((byte) DamageType.Normal); // no headshot
                    w.Write(1f); // no reduction
                    NetUtil.Write(w, shooter.transform.position);
                }));
            }
        }
    }

    /// <summary>
    /// Keeps the target id in timeoutPlayers for fireSpeed seconds; a duplicate id can be added if
    /// a second coroutine starts.
    /// </summary>
    private IEnumerator TimeoutPlayer(Player player) {
        uint id = player.GetId();
        timeoutPlayers.Add(id);
        yield return new WaitForSeconds(weapon.stats.fireSpeed);
        timeoutPlayers.Remove(id);
    }
}
