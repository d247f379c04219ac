/*
 * Drives the animator from the rigidbody's velocity every frame and plays footsteps while the body
 * moves on the ground. It runs for local and remote players. The grounded state comes from
 * PlayerMotor.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerAnimator))]
[RequireComponent(typeof(PlayerMotor))]
public class PlayerSync : PlayerPart {
    public AudioSource stepSound;
    private Rigidbody rb;

    private PlayerAnimator animator;
    private PlayerMotor motor;

    public override bool IsLocalPlayerOnly()
    {
        return false;
    }

    public override void Awake()
    {
        base.Awake();
        this.rb = GetComponent<Rigidbody>();
        this.animator = GetComponent<PlayerAnimator>();
        this.motor = GetComponent<PlayerMotor>();
    }

    void Update()
    {
        this.PlaySound();
        this.animator.Move(Util.MaxAbs(this.rb.velocity));
    }

    /// <summary>
    /// Plays footsteps sounds for other players
    /// </summary>
    
    private void PlaySound()
    {
        var velocity = this.rb.velocity;
        // A sqrMagnitude above 0.1 means a speed above about 0.32.
        bool moving = velocity.sqrMagnitude > 0.1f;

        if (moving && motor.IsGrounded() && !stepSound.isPlaying)
        {
            // Volume scales with speed: 6 gives 0.5 and 3 gives 0.25. The isPlaying check means a
            // new step starts only after the last one ends.
            stepSound.volume = (velocity.magnitude / 6) * 0.5f;
            stepSound.pitch = UnityEngine.Random.Range(0.87f, 1.16f);
            stepSound.Play();
        }
    }
}
