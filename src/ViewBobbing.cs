/*
 * Bobs the object's local position along a sine wave whose rate and size follow the parent motor's
 * speed. It eases back to an idle level when stopped or airborne.
 */
using UnityEngine;

public class ViewBobbing : MonoBehaviour
{
    Vector3 startPos;
    float speed;
    float time;
    PlayerMotor motor;

    void Start() {
        this.startPos = this.transform.localPosition;
        this.motor = this.GetComponentInParent<PlayerMotor>();
    }

    void Update() {

        bool moving = motor.GetVelocity().sqrMagnitude > 0 && motor.IsGrounded();

        // For example, 6 units per second gives 1.2, while the idle target is 0.2.
        float movingSpeed = motor.GetVelocity().magnitude / 6 + 0.2f;
        // Easing toward idle runs at 60% of the rate used when speeding up.
        speed = Mathf.Lerp(speed, moving ? movingSpeed : 0.2f, Time.deltaTime * 4f * (moving ? 1 : 0.6f));
        time += Time.deltaTime * 5f * speed;

        float magnitude = Mathf.Sin(time) * 0.06f * speed;
        float xAngle = (Mathf.PI / 180f) * this.transform.localEulerAngles.x;
        
        // The offset is split between x and z by the x euler angle; at 0 degrees it lies purely
        // along x.
        Vector3 offset = new Vector3(magnitude * Mathf.Cos(xAngle), 0, magnitude * Mathf.Sin(xAngle));
        this.transform.localPosition = this.startPos + offset;
    }
}
