/*
 * Each frame, aligns this object's rotation with the main camera's.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {

	private void Update () {
		Camera cam = Camera.main;
		transform.LookAt(transform.position + cam.transform.rotation * Vector3.forward, cam.transform.rotation * Vector3.up);
	}
}
