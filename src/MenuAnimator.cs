/*
 * Sets the preview animator's Animation_int to 1 and WeaponType_int to 0 on start.
 */
using UnityEngine;

public class MenuAnimator : MonoBehaviour {

    public Animator animator;

	// Use this for initialization
	void Start () {
	    animator.SetInteger("Animation_int", 1);
	    animator.SetInteger("WeaponType_int", 0);
	}
	
}
