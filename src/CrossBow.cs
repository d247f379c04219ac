/*
 * Shows the crossbow's loaded arrow and spare ammo, and fires arrows as separate physics objects.
 * Each shot hides the loaded arrow, shoots a clone from in front of it, and after half a second
 * redraws the magazine from the Weapon's ammo counts.
 */
using UnityEngine;
using System.Collections;

public class CrossBow : MonoBehaviour, Weapon.SpecialBehaviour
{
    public float force;
    public GameObject arrowTemplate;
    public GameObject[] ammoArrows;
  
    void OnEnable () {
        UpdateArrowMag();
	}


    public void OnRaycast(Player target, Player shooter, Weapon weapon, RaycastHit hit) {
    }

    public void OnShootEffect(Player player, Vector3 effectPos, Quaternion effectRot) {
		// Hiding the template first means the clone is created inactive, so its OnEnable only runs
		// when Arrow.Shoot activates it.
		arrowTemplate.SetActive(false);
        StartCoroutine("Reload");
        Transform template = arrowTemplate.transform;
        // The clone starts 0.4 units ahead of the template along the template's forward axis.
        var arrow = GameObject.Instantiate(arrowTemplate, template.position + template.forward * 0.4f, template.rotation);
        arrow.GetComponent<Arrow>().Shoot(force, player);
	}

    public void OnRefill() {
        UpdateArrowMag();
    }

    IEnumerator Reload() {
        yield return new WaitForSeconds(0.5f);
        UpdateArrowMag();
    }

    void UpdateArrowMag() {
        var weapon = GetComponent<Weapon>();
        arrowTemplate.SetActive(weapon.GetAmmoInMag() > 0);
        for (int i = 0; i < ammoArrows.Length; i++) {
            // Spare arrow i shows while total ammo exceeds i, so 2 rounds left shows indices 0 and
            // 1.
            ammoArrows[i].SetActive(weapon.GetTotalAmmoLeft() > i);
        }
    }

}
