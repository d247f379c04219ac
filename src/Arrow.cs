/*
 * Runs a launched arrow. Shoot pushes it forward with an impulse. On its first collision, the copy
 * whose shooter is the local player sends one Hit message over the shooter's connection, then the
 * arrow destroys itself. Arrows that hit nothing are removed after ten seconds.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

public class Arrow : MonoBehaviour {
    private const float AUTO_DESTROY_DELAY = 10f;

	public string weaponName;
    private bool dealtDamage = false;

    private Player shooter;

    void OnEnable() {
        base.GetComponent<BoxCollider>().enabled = true;
        base.GetComponent<Rigidbody>().isKinematic = false;
        // The ten-second timer starts each time the arrow is enabled, so it also clears arrows
        // that never collide.
        Destroy(this.gameObject, AUTO_DESTROY_DELAY);
    }

    void OnCollisionEnter(Collision collision) {
        // Copies whose shooter is null or remote still collide and vanish, but they send nothing.
        if (!dealtDamage && shooter != null && shooter.isLocalPlayer) {
            dealtDamage = true;
            Player target = collision.transform.root.GetComponent<Player>();
            if (target != null) {
                shooter.netIdentity.connection.SendReliable(NetUtil.QuickWrite(delegate (BinaryWriter w) {
                    w.Write((byte) NetCmd.Hit);
                    w.Write(target.GetId());
                    // The value sent is parsed from weaponName after its first character, so "x12"
                    // sends 12; text that is not a number, or a number over 255, throws.
                    w.Write(byte.Parse(weaponName.Substring(1)));
                    w.Write((byte) DamageType.Normal);
                    w.Write(1f);
                    NetUtil.Write(w, shooter.transform.position);
                }));
            }
        }

	    // This runs for every collision, whether or not a Player was hit.
	    Destroy(this.gameObject);
	}

    public void Shoot(float force, Player shooter) {
        this.shooter = shooter;

		enabled = true;
        // Shoot assigns the shooter before SetActive, so OnEnable and any collision see it already
        // set.
        gameObject.layer = (int)GameLayer.Ground;
        gameObject.SetActive(true);
        var forceDirection = transform.TransformDirection(Vector3.forward);
		GetComponent<Rigidbody>().AddForce(forceDirection * force, ForceMode.Impulse);
	}
}
