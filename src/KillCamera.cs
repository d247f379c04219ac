/*
 * Each frame, eases the camera it is attached to toward the centre of the killer's skinned mesh;
 * when disabled, it tells the UI that the local player's death sequence has ended.
 */
using UnityEngine;

public class KillCamera : MonoBehaviour
{
    public Player           killer;

    SkinnedMeshRenderer     killerRenderer;

    public float            damping = 4.0f;

	void Start ()
    {
        // The renderer stays null when the killer is missing or is the local player, and Update
        // then leaves the rotation alone.
        if (killer != null && !killer.isLocalPlayer)
        {
            killerRenderer = killer.character.GetComponentInChildren<SkinnedMeshRenderer>();
        }
	}

    void OnDisable()
    {
        Manager.UI().OnLocalPlayerDeathEnd();
    }

    void Update()
    {
        if (killerRenderer != null)
        {
            Vector3 center = killerRenderer.bounds.center;
            Quaternion rotation = Quaternion.LookRotation(center - transform.position);
            // The Slerp fraction is deltaTime times damping, so at 60 fps with damping 4 it is
            // about 0.067, and each frame closes roughly 7% of the remaining angle.
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);
        }
    }
}
