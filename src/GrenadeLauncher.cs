/*
 * Special weapon behaviour that fires physics grenades. Each shoot effect spawns the prefab at the
 * effect position, assigns the shooter and launches it forward along the effect rotation; the
 * raycast and refill hooks do nothing.
 */
using UnityEngine;

public class GrenadeLauncher : MonoBehaviour, Weapon.SpecialBehaviour {

    public GameObject grenadePrefab;
    public float grenadeForce;

    public void OnRaycast(Player target, Player shooter, Weapon weapon, RaycastHit hit) {}

    public void OnShootEffect(Player player, Vector3 effectPos, Quaternion effectRot) {
        GameObject grenade = Instantiate(grenadePrefab, effectPos, Quaternion.identity);
        // SetPlayer runs before the grenade's Start, which is where the thrower is needed.
        grenade.GetComponent<ImpactGrenade>().SetPlayer(player);

        // The speed equals grenadeForce, and the direction is the rotation's forward axis.
        grenade.GetComponent<Rigidbody>().velocity = effectRot * Vector3.forward * grenadeForce;
    }

    public void OnRefill() {}
}
