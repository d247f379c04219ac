/*
 * Grenade with a fuse. Each time it is enabled it starts a timer and detonates when the timer runs
 * out. It also ignores collisions with its thrower.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeGrenade : Grenade {

    public override void OnEnable() {
        base.OnEnable();
        StartCoroutine("TimedDetonate");
    }

    private IEnumerator TimedDetonate() {
        // The fuse length is taken from the stats field reloadTime.
        yield return new WaitForSeconds(stats.reloadTime);
        Detonate();
    }

    protected override bool DisableThrowerCollisions() {
        return true;
    }

}
