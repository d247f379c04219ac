/*
 * Arrow keys spin the rigidbody about its local X axis. Each frame the X angular velocity, scaled
 * and clamped, is written to the optional renderer's _MotionAmount material property.
 */
using UnityEngine;

/// <summary>
/// Debug script for testing object motion blur and motion vectors in general
/// </summary>
public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raises the spin cap so that held keys can build the spin up to 100 rad/s.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        bool forward = Input.GetKey(KeyCode.UpArrow);
        bool backward = Input.GetKey(KeyCode.DownArrow);

        if (forward)
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        else if (backward)
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);

        // Divides by the same 100 as the cap. An angular X of -20 gives 0.2, which is inside the
        // ±0.25 clamp; -40 gives 0.4, which is clamped to 0.25.
        float amount = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(amount, -0.25f, 0.25f));
    }
}
