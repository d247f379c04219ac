using System;
using System.Collections.Generic;
using UnityEngine;

/*
  The MouseLookController handles moving the camera around with a touch.
*/
public class MouseLookController : MonoBehaviour
{
    /// <summary>
    /// Minimum dot product between camera forward and the direction to a player for aim lock to
    /// engage or hold; 0.985 is roughly 10 degrees off the crosshair.
    /// </summary>
    private const float TARGET_DOT_THRESHOLD = 0.985f;

    private Player            player;
    private PlayerController  playerController;
    private PlayerMotor       playerMotor;
    private Vector2           lastTouchPos = Vector2.zero;
    private Touch             touch    = new Touch();
    private int               fingerId = -1;
    private Vector3           _bestRot = Vector3.zero;
    private List<Player>      _interestingPlayers = new List<Player>();
    /// <summary>
    /// Held weakly so a destroyed target player is not kept alive by the lock; a collected target
    /// reads back as null and releases the lock.
    /// </summary>
    private WeakReference _targetPlayer;

    #region Mono

    void Awake()
    {
        this.player         = this.GetComponentInParent<Player>();
        this.playerController = this.GetComponentInParent<PlayerController>();
        this.playerMotor    = this.GetComponentInParent<PlayerMotor>();
    }

    void Update()
    {
        if (this.playerController.blockMethods)
            return;

        // Cleared every frame so a touch from an earlier frame is never reused once its finger
        // lifts.
        this.touch.fingerId = -1; /* invalidate the previous touch */
        bool fingerIdFound = false;

        /* find and possibly set the current finger id */
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);

            // Only claims a new finger when none is held, skipping the joystick finger and touches
            // that begin over the shoot button.
            if (this.fingerId == -1 && /* no finger registered */
                touch.fingerId != JoystickController.fingerId && /* not the same as the joystick */
                !Util.IsOverUI(touch, "Shoot")) /* not hovering over an excluded ui element */
            {
                this.fingerId = touch.fingerId; /* save the finger id, so we never assign another touch to the mouse look, until it's been removed */
            }

            if (touch.fingerId == this.fingerId)
            {
                this.touch     = touch;
                fingerIdFound = true;
            }
        }

        // The registered finger is gone, so both the cached touch and the claim are released and
        // the next new touch can take over.
        if (!fingerIdFound) /* touch was released */
            this.touch.fingerId = this.fingerId = -1;

        if (this.touch.fingerId > -1)
        {
            // A zero start position marks the first frame of a touch; with no previous position
            // there is no delta, so rotation waits one frame.
            if (this.lastTouchPos != Vector2.zero)
            {
                Vector2 fingerDelta = this.touch.position - this.lastTouchPos;

                if (this.playerController.useAimAssist)
                    this.ApplyAimAssist(fingerDelta);

                /* rotate x */
                this.playerMotor.Rotate(Vector3.up * fingerDelta.x * playerController.touchSensitivity * Time.deltaTime);
                /* rotate y (camera (up)) <- doesn't effect the hit box */
                this.playerMotor.RotateCamera(fingerDelta.y * playerController.touchSensitivity * Time.deltaTime);

                Manager.Tutorial().StageComplete(IngameTutorialManager.Stage.VIEW);
            }

            // Stored every frame, so the delta is per frame rather than measured from where the
            // touch began.
            this.lastTouchPos = this.touch.position;
        }
        else
        {
            /* reset */
            this.lastTouchPos = Vector2.zero;
            // Explicit zero rotation stops the motor from carrying on with the last delta after
            // release.
            this.playerMotor.Rotate(Vector3.zero);
            this.playerMotor.RotateCamera(0);
        }
    }

    #endregion

    /*
         Aim assist:
     
         1. track all players
         2. mark best player to track. Find all players in View and find the player closest to the crosshair.
         3. Lock-on -> once a player is on-screen stick with it
         4. Release -> once it is no longer within view release it
         5. World look direction dot player look direction = closeness to crosshair
     */

    private void ApplyAimAssist(Vector2 fingerDelta)
    {
        // Reset each call; a zero vector below means "no aim target this frame".
        _bestRot.x = _bestRot.y = _bestRot.z = 0;
        _interestingPlayers.Clear();
        Manager.Game().GetPlayersOnScreen(ref _interestingPlayers);

        /* find interesting player to aim at */
        Player aimPlayer   = null;
        float    targetPlayerScore = -1;

        // Together with the 20 checks below this keeps a 20 pixel margin on each edge, so players
        // near the screen border are ignored.
        float maxScreenX = Screen.width - 20;
        float maxScreenY = Screen.height - 20;

        foreach (Player interestingPlayer in _interestingPlayers)
        {
            Vector2 interestingPlayerScreenPos = player.mainCamera.WorldToScreenPoint(interestingPlayer.activeSkin.bounds.center);
            if (interestingPlayerScreenPos.x < 20 || interestingPlayerScreenPos.x > maxScreenX || 
                interestingPlayerScreenPos.y < 20 || interestingPlayerScreenPos.y > maxScreenY)
            {
                continue;
            }
                
            /* generic player infliction check - on failure - if player is not friendlyfire enabled, teammates or the same player as the local one */
            if (!Manager.GameMode().CanInflictDamage(interestingPlayer.netIdentity.owner, this.player.netIdentity.owner))
                continue;

            /* closeness to the crosshair (1.0 = center) */
            float score = Vector3.Dot(this.player.mainCamera.transform.forward, (interestingPlayer.transform.position - this.player.transform.position).normalized);
            // Highest dot wins, so the chosen player is the one closest to the crosshair
            // direction; it starts at -1 so any on-screen player can win.
            if (score > targetPlayerScore)
            {
                aimPlayer = interestingPlayer;
                targetPlayerScore = score;
            }
        }

        /* handle unlock / lock */
        Player targetPlayer = this._targetPlayer != null ? this._targetPlayer.Target as Player : null;
        if (this.playerController.useAimLock)
        {
            /* is current player nulled? */
            if (targetPlayer == null)
            {
                /* is the new target player good enough?  */
                if (targetPlayerScore >= TARGET_DOT_THRESHOLD) 
                {
                    targetPlayer = aimPlayer;
                    this._targetPlayer = new WeakReference(aimPlayer);
                }
            }

            // The lock holds only while the best score this frame still meets the threshold, even
            // when that score belongs to another player.
            if (targetPlayer != null && targetPlayer.isOnScreen && targetPlayerScore >= TARGET_DOT_THRESHOLD)
    	    {
    	        /* our current target is visible and still relevant */
                aimPlayer = targetPlayer;
    	    }
    	    else
    	    {
    	        /* our current target is invalid either it's off-screen or not a suitable target anymore - release lock and take a new target */
    	        targetPlayer = null;
    	        this._targetPlayer = null;
    	    }
        }

        /* apply to dummy rotator */
        if (aimPlayer != null)
            this._bestRot = Quaternion.LookRotation((aimPlayer.activeSkin.bounds.center - this.player.activeSkin.bounds.center).normalized).eulerAngles;

        /* calculate and apply interpolated rotation */
        if (this._bestRot.sqrMagnitude != 0)
        {
            // Caps the assist correction at 70 degrees per second on each axis.
            float maxDiff = 70;

            float camDelta  = 0;
            float bodyDelta = 0;

            if (fingerDelta.sqrMagnitude != 0) 
            {
                camDelta  = this.GetCamDelta();
                // The sign is flipped because the pitch delta is measured the other way from the
                // RotateCamera input.
                camDelta  = -Mathf.Sign(camDelta) * Mathf.Min(maxDiff, Mathf.Abs(camDelta));
                bodyDelta = this.GetBodyDelta(out float bodyDeltaSign);
                bodyDelta = bodyDeltaSign * Mathf.Min(maxDiff, Mathf.Abs(bodyDelta));

                // A product below zero means the finger moves against the correction, and then the
                // assist is skipped on that axis.
                if (fingerDelta.y * camDelta >= 0) // aim asssit does not allow you to fight against your own intention
                    this.playerMotor.RotateCamera((camDelta) * Time.deltaTime);

                if (fingerDelta.x * bodyDelta >= 0)
                    this.playerMotor.Rotate(Vector3.up * bodyDelta * Time.deltaTime);
            }

            // With a lock the correction runs at four times the difference every frame, whether or
            // not the finger moves.
            if (targetPlayer != null)
            {
                /* aim lock takes over - autoaim to the target */
                this.playerMotor.RotateCamera(-this.GetCamDelta() * Time.deltaTime * 4);
                this.playerMotor.Rotate(Vector3.up * this.GetBodyDelta(out _) * Time.deltaTime * 4);
            }
        }
    }

    private float GetCamDelta()
    {
    	// Both angles are mapped from 0..360 into -180..180 so that, for example, 350 and 10
    	// degrees differ by 20 and not by 340.
    	this._bestRot.x    = this._bestRot.x > 180 ? this._bestRot.x - 360 : this._bestRot.x;
    	float currentCamX = this.playerMotor.headJoint.transform.rotation.eulerAngles.x;
    	currentCamX       = currentCamX > 180 ? currentCamX - 360 : currentCamX;
    
	    return this._bestRot.x - currentCamX;
    }

    private float GetBodyDelta(out float sign)
    {
        float currentBodyY = player.transform.rotation.eulerAngles.y;
    	// Adding 360 keeps the modulo operand positive; for example, target 10 and body 350 give
    	// (10 - 350 + 360) % 360 = 20.
    	float diffY        = (_bestRot.y - currentBodyY + 360) % 360;
    	sign               = diffY < 180 ? 1 : -1;

    	// Returns the shortest signed turn; a diff of 300 becomes -60.
    	return diffY > 180 ? -(360 - diffY) : diffY;
    }
}
