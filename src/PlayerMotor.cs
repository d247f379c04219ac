using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(PlayerAnimator))]
public class PlayerMotor : PlayerPart
{
    private const string PLAYER = "Player";
    private const string LADDER = "Ladder";
    private const float GROUND_DISTANCE = 0.01f;

    /// <summary>
    /// The root of the head of the player, useful for managing rotation of the player
    /// </summary>
    public Transform headJoint;
    public float cameraRotationLimit = 85f;
    public float maxVelocityChange = 10.0f;
    public float gravity = 10.0f;
    public float groundAngleThreshold = 30;
    public bool useGravity = true;

    private Rigidbody rb;

    /// <summary>
    /// The movement that the player should perform in this frame
    /// </summary>
    
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// The rotation that the player should be spinning
    /// </summary>
    
    private Vector3 rotation = Vector3.zero;
    /// <summary>
    /// The rotation of the camera of the player
    /// </summary>
    
    private float cameraRotationX = 0f;
    /// <summary>
    /// If we collided with something this frame
    /// </summary>
    private bool isColliding = false;
    /// <summary>
    /// If we are grounded this frame
    /// </summary>
    private bool isGrounded = false;
    /// <summary>
    /// If we should jump this frame
    /// </summary>
    private bool jump = false;

    private int ladderCollisionCount;
    private bool ignoreLadders;

    private float smoothingMultiplier = 1f;
    
    public override bool IsLocalPlayerOnly()
    {
        return false;
    }

    public override void Awake()
    {
        base.Awake();
        this.rb = GetComponent<Rigidbody>();

    }

    void Start()
    {
        if (player.isLocalPlayer)
        {
            // On the local player the head bone is moved out from under headJoint, so headJoint's
            // rotation no longer carries it.
            this.headJoint.Find("Head_jnt").parent = this.headJoint.parent;
        }

        this.cameraRotationX = player.playerPivot.transform.rotation.eulerAngles.x;
        this.rotation = rb.rotation.eulerAngles;

        // The saved smoothing setting is inverted: 1 gives 1, 0 gives 2, and 2 or more gives the
        // floor of 0.1.
        smoothingMultiplier = Mathf.Max(0.1f, 2f - PlayerPrefs.GetFloat("SETTINGS_SMOOTHING", 1f));
    }

    void FixedUpdate()
    {
        if (this.isLocalPlayer)
        {
            this.PerformMovement();
            this.PerformRotation();
        }
        // Both flags are cleared after every physics step; OnCollisionStay and OnTriggerStay set
        // them again during the next step.
        this.isColliding = false;
        this.isGrounded = false;
    }

    private void OnCollisionStay(Collision collision)
    {
        // Other players never count as ground, even when their surface is flat.
        if (!LayerMask.LayerToName(collision.gameObject.layer).Contains(PLAYER) && IsGround(collision))
        {
            this.isGrounded = true;
        }
        else
        {
            this.isColliding = true;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Every ladder contact is counted, as every exit decreases the count; after a jump off a
        // ladder, ignoreLadders keeps IsOnLadder false, so a new contact does not climb.
        if (collision.gameObject.tag == LADDER)
        {
            ladderCollisionCount++;
            if(IsOnLadder())
            {
                useGravity = false;
            }
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.tag == LADDER)
        {
            ladderCollisionCount--;
            if(!IsOnLadder())
            {
                // The ignore flag is cleared only once no ladder contacts remain.
                ignoreLadders = false;
                useGravity = true;
            }
        }
    }

    /// <summary>
    /// Any trigger overlap counts as ground, whatever its angle or layer.
    /// </summary>
    void OnTriggerStay()
    {
        this.isGrounded = true;
    }

    /// <summary>
    /// Move this player towards a certain velocity
    /// </summary>
    
    public void Move(Vector3 velocity)
    {
        this.velocity = velocity;
    }

    /// <summary>
    /// Rotates this player
    /// </summary>
    
    public void Rotate(Vector3 rotation)
    {
        this.rotation += rotation;
    }

    /// <summary>
    /// Rotates the camera of the player
    /// </summary>
    
    public void RotateCamera(float cameraRotationX)
    {
        this.cameraRotationX -= cameraRotationX;
        this.cameraRotationX = Mathf.Clamp(this.cameraRotationX, -cameraRotationLimit, cameraRotationLimit);
    }

    /// <summary>
    /// Jump!
    /// </summary>
    
    public void Jump()
    {
        this.jump = true;
    }

    private void PerformMovement()
    {
        bool onLadder = IsOnLadder();
        // While touching a wall in the air, no steering force is added, so the player cannot push
        // into the wall.
        if (IsGrounded() || !isColliding || onLadder)
        {
            // This is the change needed to reach the target velocity in one step. X and z are
            // limited to ±maxVelocityChange per step. For example, target 8 while moving at -5
            // gives 13, which is clamped to 10.
            var velocityChange = velocity - rb.velocity;
            velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
            velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);
            if(onLadder)
            {
                velocityChange.y = Mathf.Clamp(velocityChange.y, -maxVelocityChange, maxVelocityChange);
            }
            else
            {
                // Off ladders, vertical speed is left to gravity and jumping.
                velocityChange.y = 0f;
            }
            rb.AddForce(velocityChange, ForceMode.VelocityChange);
        }
        if (this.jump)
        {
            this.jump = false;
            // (2 * jumpheight * gravity) sqrt
            var jumpSpeed = Mathf.Sqrt(2f * player.jumpHeight * this.gravity);
            // A jump on a ladder only detaches from it and turns gravity back on; it gives no
            // upward speed.
            if (onLadder)
            {
                ignoreLadders = true; // Fixes "up ladder ontop of ladder" bug
                useGravity = true;
            }
            else
            {
                this.rb.velocity = new Vector3(rb.velocity.x, jumpSpeed, rb.velocity.z);
            }
            
        }
        if (this.useGravity)
        {
            // This is custom gravity scaled by mass, so the acceleration is gravity no matter how
            // heavy the body is.
            rb.AddForce(new Vector3(0f, -gravity * rb.mass, 0f));
        }
    }

    private void PerformRotation()
    {
        Vector3 rot = this.headJoint.rotation.eulerAngles;
        rot.x = this.cameraRotationX;
        // The blend factor is 14 × smoothing × deltaTime per frame. At 50 fixed steps per second
        // and multiplier 1, that is 0.28.
        this.headJoint.rotation = Quaternion.Slerp(this.headJoint.rotation, Quaternion.Euler(rot),
                                    Time.deltaTime * 14 * smoothingMultiplier);

        rot = player.playerPivot.transform.rotation.eulerAngles;
        rot.x = this.cameraRotationX;
        player.playerPivot.transform.rotation = Quaternion.Slerp(player.playerPivot.transform.rotation, Quaternion.Euler(rot),
                                                Time.deltaTime * 14 * smoothingMultiplier);
        
        this.rb.rotation = Quaternion.Slerp(this.rb.rotation, Quaternion.Euler(this.rotation),
                                    Time.deltaTime * 14 * smoothingMultiplier);
    }

    /// <summary>
    /// Checks if this collision is with the ground
    /// </summary>
    /// <param name="collision">Collision that is happening</param>
    
    private bool IsGround(Collision collision)
    {

        foreach (var contact in collision.contacts)
        {
            if (Vector3.Angle(Vector3.up, contact.normal) <= groundAngleThreshold)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Get the current velocity this player has
    /// </summary>

    public Vector3 GetVelocity()
    {
        return this.velocity;
    }

    /// <summary>
    /// If this player is grounded
    /// </summary>
    
    public bool IsGrounded()
    {
        return this.isGrounded;
    }

    public bool IsOnLadder()
    {
        return ladderCollisionCount > 0 && !ignoreLadders;
    }

    /// <summary>
    /// Get the rotation of the current camera
    /// </summary>
    
    public float GetCameraRotation()
    {
        return this.cameraRotationX;
    }

}
