/*
 * On-screen joystick. A press moves the knob to the touch point, and dragging moves it up to half
 * the parent width from its rest position. While held, each frame turns the knob offset into a
 * ground-plane move vector for PlayerController. Releasing snaps the knob back and sends a zero
 * move. The static fingerId holds the pointer using it, or -1 when none is.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class JoystickController : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public static int fingerId = -1;

    private PlayerController playerController;
    private RectTransform parentTransform;
    private RectTransform rTransform;
    private Vector3 startPos;

    private bool touchDown;

    void Awake() {
        this.playerController = GetComponentInParent<PlayerController>();
        this.parentTransform = this.transform.parent.GetComponent<RectTransform>();
        this.rTransform = GetComponent<RectTransform>();
        this.startPos = rTransform.position;
    }

    void Update() {
        if (this.touchDown) {
            Vector3 diff = this.rTransform.position - this.startPos;

            Vector3 move = diff;
            // Screen y becomes world z and y is cleared, so the vector lies on the ground plane.
            move.z = move.y;
            move.y = 0;
            float distance = move.magnitude;

            move.Normalize();
            // The length is scaled so a knob at the edge gives 1. For example, width 200 with a 50
            // offset gives 0.5.
            move *= (distance / (parentTransform.rect.width / 2));

            playerController.MoveAction(move, 1f);
        }
    }

    public void OnPointerDown(PointerEventData data) {
        fingerId = data.pointerId;
        this.rTransform.position = data.position;
        this.touchDown = true;

        // Tutorial
        Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.POSITION);
    }

    public void OnPointerUp(PointerEventData data) {
        fingerId = -1;
        this.rTransform.position = this.startPos;
        this.touchDown = false;

        // A zero vector with factor 0 stops movement on release.
        playerController.MoveAction(Vector3.zero, 0f);
    }

    public void OnDrag(PointerEventData data) {
        Vector3 diff = new Vector3(data.position.x, data.position.y) - this.startPos;
        rTransform.position = startPos + Vector3.ClampMagnitude(diff, parentTransform.rect.width * 0.5f);
    }
}
