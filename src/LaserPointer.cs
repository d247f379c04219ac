/*
 * Draws a laser dot where an aim ray first hits something. It moves a single particle in a shared
 * particle system each frame and hides it when the ray misses or the pointer is disabled.
 */
using UnityEngine;

public class LaserPointer : MonoBehaviour {

    private PlayerShootLogic logic;

    private ParticleSystem particles;
    private ParticleSystem.Particle[] points;

    private Vector3 rayOrigin;
    private Vector3 rayDirection;

    private void Awake() {
        logic = transform.root.GetComponent<PlayerShootLogic>();

        // The dot is looked up by name two levels above this object; Find returns null if it is
        // absent, and GetComponent then throws.
        particles = transform.parent.parent.Find("Laser Dot").GetComponent<ParticleSystem>();

        // The single particle is reused every frame; SetParticles with a count of 0 hides it.
        points = new ParticleSystem.Particle[1];
        points[0].startSize = 0.2f;
        points[0].startColor = Color.red;
    }

    void OnDisable() {
        particles.SetParticles(points, 0);
    }

    private void Update() {
        RaycastHit hit;

        // The local player aims from the main camera so the dot matches the view. Other players
        // use this transform. If no main camera exists, the previous ray is kept.
        if (logic.isLocalPlayer) {
            Camera cam = Camera.main;
            if (cam != null) {
                rayOrigin = cam.transform.position;
                rayDirection = cam.transform.forward;
            }
        } else {
            rayOrigin = transform.position;
            rayDirection = transform.forward;
        }

        // Inverting raycastIgnore makes the ray hit every layer except the ignored ones.
        if (Physics.Raycast(rayOrigin, rayDirection, out hit, float.MaxValue, ~logic.raycastIgnore)) {
            points[0].position = hit.point;
            particles.SetParticles(points, 1);
        } else {
            particles.SetParticles(points, 0);
        }
    }
}
