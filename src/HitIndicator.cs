/*
 * UI marker that points toward the source of damage relative to the player's facing. It is
 * repositioned on a circle each frame, stays fully visible for four seconds, fades over 0.15
 * seconds and then destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class HitIndicator : MonoBehaviour {

    private const float MAX_DURATION = 4f;
    private const float FADE_DURATION = 0.15f;

    public Vector3 from;
    public Image image;

    private CanvasScaler canvasScaler;
    private GameObject player;
    private float aspect;
    private float startTime;

    void Start() {
        canvasScaler = this.GetComponentInParent<CanvasScaler>();
        player = this.GetComponentInParent<Player>().gameObject;
        aspect = canvasScaler.referenceResolution.y / canvasScaler.referenceResolution.x;
        startTime = Time.time;

        // Hidden until Update has placed it, so it is not drawn at its prefab position.
        image.enabled = false;
    }

    void Update() {

        image.enabled = true;

        // Only x and z are used, so height differences do not affect the direction.
        Vector2 facing = new Vector2(player.transform.forward.x, player.transform.forward.z);
        Vector2 hit = new Vector2(from.x - player.transform.position.x, from.z - player.transform.position.z);

        float distance = 80f;
        float angle =  -Util.SignedAngle(facing, hit);

        transform.localRotation = Quaternion.Euler(0, 0, 90f - angle);
        // Sine gives the horizontal and cosine the vertical offset, so an angle of 0 puts the
        // marker straight up, 80 times the aspect ratio from the centre.
        transform.localPosition = new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad) * distance * aspect, Mathf.Cos(angle * Mathf.Deg2Rad) * distance * aspect);

        float elapsed = Time.time - startTime;

        if (elapsed > MAX_DURATION) {
            Color c = image.color;
            // Alpha runs from 1 to 0 across the fade; at 4.075 seconds elapsed it is 0.5.
            c.a = 1f - Mathf.Clamp01((elapsed - MAX_DURATION) / FADE_DURATION);
            this.image.color = c;
        }

        if (elapsed > MAX_DURATION + FADE_DURATION) {
            GameObject.Destroy(this.gameObject);
        }
    }
}
