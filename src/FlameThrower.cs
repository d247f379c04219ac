/*
 * Draws the flamethrower's flame particles and turns on its hit collider. Each shot restarts a
 * half-second timer, so the particles stop half a second after the last shot. When the component
 * is disabled, the flames object is hidden.
 */
using UnityEngine;
using System.Collections;

public class FlameThrower : MonoBehaviour, Weapon.SpecialBehaviour {
	public Transform flames;
    private ParticleSystem particles;

    public FlameThrowerCollider customCollider;

    void Awake() {
        this.particles = this.flames.gameObject.GetComponent<ParticleSystem>();
    }

    void OnEnable() {
        // Setup needs a Player on the root object, because its isLocalPlayer flag is passed along.
        customCollider.Setup(this.GetComponent<Weapon>(), this.transform.root.GetComponent<Player>().isLocalPlayer);
        this.customCollider.gameObject.SetActive(true);
    }

    void OnDisable() {
        this.flames.gameObject.SetActive(false);
    }

    public void OnRaycast(Player target, Player shooter, Weapon weapon, RaycastHit hit) {
    }

    public void OnShootEffect(Player player, Vector3 effectPos, Quaternion effectRot) {
        this.flames.gameObject.SetActive(true);
        this.flames.gameObject.layer = (int)GameLayer.Ground;
        particles.Play();
        // Stopping the pending HideFlames before starting it again pushes the stop back on each
        // shot, so steady fire keeps the particles playing.
        StopCoroutine("HideFlames");
        StartCoroutine("HideFlames");
    }

    public void OnRefill() {
    }

    IEnumerator HideFlames() {
        yield return new WaitForSeconds(0.5f);
        particles.Stop();
    }
}
