/*
 * Weapon action callback that runs an animator only while shooting is held; single shots do
 * nothing.
 */
using UnityEngine;

public class RollingDeath : MonoBehaviour, Weapon.ActionCallback {

    public Animator animator;

    public void SingleShot() {}

    public void StartShoot() {
        animator.enabled = true;
    }

    public void StopShoot() {
        animator.enabled = false;
    }
}
