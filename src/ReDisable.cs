/*
 * Deactivates this object delay seconds after each enable; disabling it earlier cancels that
 * pending deactivation.
 */
using System.Collections;
using UnityEngine;

public class ReDisable: MonoBehaviour {

	public float delay;

	private void OnEnable () {
		StartCoroutine("Deactivate");
	}

	private void OnDisable () {
		StopCoroutine("Deactivate");
	}

	private IEnumerator Deactivate() {
		yield return new WaitForSeconds(delay);

		gameObject.SetActive(false);
	}
}
