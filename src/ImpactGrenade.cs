/*
 * Grenade that detonates on its first collision. It keeps colliding with its thrower and never
 * sends damage for the local player.
 */
using UnityEngine;

public class ImpactGrenade : Grenade {

    void OnCollisionEnter(Collision collision) {
        Detonate();
    }

    protected override bool DisableThrowerCollisions() {
        return false;
    }

    protected override bool ShouldDealDamage(Player target) {
        return !target.isLocalPlayer;
    }

}
