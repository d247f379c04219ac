/*
 * Kill feed entry holding two player names, icons and a weapon image; it destroys its own object
 * five seconds after Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillfeedItem : MonoBehaviour {

    private const float REMOVE_AFTER = 5f;

    public Text player1;
    public Text player2;

    public GameObject icon;
    public GameObject headshot;

    public Image weapon;

    private float startTime;

    void Start() {
        this.startTime = Time.time;
    }

    void Update() {
        if (Time.time - startTime >= REMOVE_AFTER) {
            GameObject.Destroy(this.gameObject);
        }
    }

}
