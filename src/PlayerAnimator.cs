/*
 * Drives the character's Animator from movement and weapon events, and mirrors those events to
 * other clients through RPCs. When the local player calls Shoot, StartShoot, StopShoot, Reload,
 * AbortShoot or AbortReload, the method sets its triggers and sends an RPC. On remote copies the
 * matching Rpc handler replays the same method, and a local-player guard keeps it from replaying
 * twice. Weapon switches are deferred: UpdateWeapon parks the new weapon in nextWeapon, and Update
 * hands it to PlayerLoadout.PostChangeWeapon once the weapon layer is idling mid-transition.
 * Update also scales the fire and reload clip speeds to the weapon's timing, and eases remote
 * players' body and head rotation.
 */
using UnityEngine;

[RequireComponent (typeof (PlayerLoadout))]
public class PlayerAnimator : PlayerPart
{
    /// <summary>
    /// These strings must match the parameter names defined in the Animator controller, or the Set
    /// calls below have no effect.
    /// </summary>
    private const string PARAM_SPEED = "Speed_f";
    private const string PARAM_WEAPON_TYPE = "WeaponType_int";
    private const string PARAM_STATIC = "Static_b";
    private const string PARAM_JUMP = "Jump_b";
    private const string PARAM_SHOOT = "Shoot_b";
    private const string PARAM_RELOAD = "Reload_b";
    private const string PARAM_FULL_AUTO = "FullAuto_b";
    private const string PARAM_DEATH = "Death_b";
    private const string PARAM_DEATH_TYPE = "DeathType_int";
    private const string PARAM_IS_SHOOTING = "isShooting";
    private const string PARAM__FIRE_MULTIPLIER = "_FireMultiplier_f";
    private const string PARAM__RELOAD_MULTIPLIER = "_ReloadMultiplier_f";

    private const int MOVEMENT_ANIMATION_LAYER = 0;
    /// <summary>
    /// Layer indices in the Animator controller; clip lookups, transitions and the Play or
    /// CrossFade calls for weapon animations all use layer 6.
    /// </summary>
    private const int WEAPON_ANIMATION_LAYER = 6;

    private static readonly Vector3 LOCAL_HEAD_OFFSET = new Vector3(2.0f, 0.0f, 0.0f);

    public Animator animator;
    public Animator scopeAnimator;
    public Animation sniperAnimator;
    public Transform headJnt;
    private PlayerLoadout playerLoadout;
    /// <summary>
    /// Weapon waiting to be committed once the current weapon has returned to idle; it is cleared
    /// after Update commits it.
    /// </summary>
    private Weapon nextWeapon;
    /// <summary>
    /// Filled by RemoveHead so that ResetHead can restore the head position.
    /// </summary>
    private Vector3 origHeadPos;
    /// <summary>
    /// Handle of the delayed scope-trigger reset, kept so a new StartShoot or StopShoot can cancel
    /// it.
    /// </summary>
    private Coroutine scopeTriggerReset;

    public override void Awake()
    {
        base.Awake();
        // This component is not accessed by the player itself. That's why we need to initialize it in Awake.
        playerLoadout = GetComponent<PlayerLoadout>();
    }

    private void Start()
    {
        animator.SetBool(PARAM_STATIC, true);
        if (isLocalPlayer)
        {
            // Head is removed because we can see it if we are too close in crouch position with a big range weapon.
            RemoveHead();
        }
    }

    /// <summary>
    /// Returns false because the RPC handlers and the remote rotation easing in Update must run on
    /// non-local player copies.
    /// </summary>
    public override bool IsLocalPlayerOnly()
    {
        return false;
    }

    /// <summary>
    /// The change may be deferred: if a weapon is already held, UpdateWeapon only records it, and
    /// Update applies it later.
    /// </summary>
    public override void OnWeaponChange(Weapon nextWeapon)
    {
        UpdateWeapon(nextWeapon);
    }

    public override void OnWeaponDidChange(Weapon weapon)
    {
        if (isLocalPlayer)
        {
            // Update the rotation of the characters body. This includes the visible hand holding the weapon.
            Vector3 rotation = player.character.transform.localRotation.eulerAngles;
            // Only the yaw is replaced; pitch and roll of the character are kept.
            rotation.y = weapon.playerRotation;
            player.character.transform.localRotation = Quaternion.Euler(rotation);
        }
    }

    private void Update()
    {
        Weapon weapon = playerLoadout.GetCurrentWeapon();

        if (weapon != null)
        {
            foreach (AnimatorClipInfo info in animator.GetCurrentAnimatorClipInfo(WEAPON_ANIMATION_LAYER))
            {
                AnimationClip clip = info.clip;
                if (clip.name.Contains("SingleShot") || clip.name.Contains("Shoot"))
                {
                    // The parameter gets the ratio of clip length to the weapon's fire interval; a
                    // 0.5 s clip with fireSpeed 0.25 gives 2.0.
                    animator.SetFloat(PARAM__FIRE_MULTIPLIER, clip.length / weapon.stats.fireSpeed);
                }

                if (clip.name.Contains("Reload"))
                {
                    // Same ratio for reloading; a 2 s clip with a 1.6 s reload time gives 1.25.
                    animator.SetFloat(PARAM__RELOAD_MULTIPLIER, clip.length / player.GetReloadTime(weapon));
                }
            
                if (clip.name.Contains("Idle"))
                {
                    if (nextWeapon != null)
                    {
                        AnimatorTransitionInfo transition = animator.GetAnimatorTransitionInfo(WEAPON_ANIMATION_LAYER);
                        // The pending weapon is committed only while the layer is past the
                        // midpoint of a transition, so the swap happens during the blend into idle
                        // and not at an arbitrary frame.
                        if (animator.IsInTransition(WEAPON_ANIMATION_LAYER) && transition.normalizedTime > 0.5f)
                        {
                            // Update weapon only if the weapon is idle in an intermediate state.
                            playerLoadout.PostChangeWeapon(nextWeapon);
                            // Cleared so that later Idle frames do not post the same change again.
                            nextWeapon = null;
                        }
                    }
                }
            }
        }

        // Remote animator rotation is modified in the Head
        if (!isLocalPlayer)
        {
            // Rotate the Character and the Head to match the player's weapon rotation.
            float shootingTilt = weapon != null ? weapon.playerRotation : 0.0f;
            Vector3 characterLocalEulerAngles = player.character.transform.localRotation.eulerAngles;
            // The yaw is eased toward the weapon's rotation; at 60 fps the factor is about 0.13 of
            // the remaining gap per frame.
            characterLocalEulerAngles.y = Mathf.Lerp(characterLocalEulerAngles.y, shootingTilt, Time.deltaTime * 8.0f);
            player.character.transform.localRotation = Quaternion.Euler(characterLocalEulerAngles);

            Vector3 localEulerAngles = headJnt.localRotation.eulerAngles;
            // The head pitch is eased the same way, but more slowly.
            localEulerAngles.x = Mathf.Lerp(localEulerAngles.x, shootingTilt, Time.deltaTime * 6.0f);
            headJnt.localRotation = Quaternion.Euler(localEulerAngles);
        }
    }

    public void RemoveHead()
    {
        // The position is saved before the offset is applied, so ResetHead puts the head back
        // exactly.
        origHeadPos = headJnt.localPosition;
        headJnt.localPosition += LOCAL_HEAD_OFFSET;
    }

    public void ResetHead()
    {
        headJnt.localPosition = origHeadPos;
    }

    #region Rpcs

    /// <summary>
    /// Unlike the other animation RPCs, this one has no local-player guard, and Jump itself sets no
    /// trigger, so the jump trigger is only set here.
    /// </summary>
    [NetRpc(Ids.RPC_ANIMATION_JUMP)]
    public void RpcJump(byte[] data)
    {
        MovementTrigger(PARAM_JUMP);
    }

    #endregion

    /// <summary>
    /// Only remote copies receive Speed_f; the local player's animator speed is left untouched.
    /// </summary>
    public void Move(float velocity)
    {
        if (!isLocalPlayer)
        {
            animator.SetFloat(PARAM_SPEED, velocity);
        }
    }

    public void Jump()
    {
        SendRpc(RpcJump);
    }

    /// <summary>
    /// Unarms the animator first (weapon type 0) and resets the speed multipliers. The local
    /// player's head is restored because it was shifted away in Start.
    /// </summary>
    public void PlayDeathAnimation(int type)
    {
        UpdateWeapon(null);
        ResetWeaponParams();
        if (isLocalPlayer)
        {
            ResetHead();
        }
        animator.SetInteger(PARAM_DEATH_TYPE, type);
        animator.SetBool(PARAM_DEATH, true);
    }

    private void MovementTrigger(string param)
    {
        animator.SetTrigger(param);
        // Started by string name so it can be stopped by name. The trigger is cleared after 0.1 s,
        // so a jump that is never consumed cannot fire later.
        StartCoroutine("ResetMovementTrigger", param);
    }

    private System.Collections.IEnumerator ResetMovementTrigger(string param)
    {
        yield return new WaitForSeconds(.1f);
        animator.ResetTrigger(param);
    }

    #region Rpcs

    [NetRpc(Ids.RPC_ANIMATION_SHOOT)]
    public void RpcShoot(byte[] data)
    {
        // The local player has already animated before sending the RPC, so this guard stops it
        // from animating a second time.
        if (!isLocalPlayer)
        {
            Shoot();
        }
    }

    [NetRpc(Ids.RPC_ANIMATION_START_SHOOT)]
    public void RpcStartShoot(byte[] data)
    {
        if (!isLocalPlayer)
        {
            StartShoot();
        }
    }

    [NetRpc(Ids.RPC_ANIMATION_STOP_SHOOT)]
    public void RpcStopShoot(byte[] data)
    {
        if (!isLocalPlayer)
        {
            StopShoot();
        }
    }

    [NetRpc(Ids.RPC_ANIMATION_ABORT_SHOOT)]
    public void RpcAbortShoot(byte[] data)
    {
        if (!isLocalPlayer)
        {
            AbortShoot();
        }
    }

    [NetRpc(Ids.RPC_ANIMATION_RELOAD)]
    public void RpcReload(byte[] data)
    {
        if (!isLocalPlayer)
        {
            Reload();
        }
    }

    [NetRpc(Ids.RPC_ANIMATION_ABORT_RELOAD)]
    public void RpcAbortReload(byte[] data)
    {
        if (!isLocalPlayer)
        {
            AbortReload();
        }
    }

    #endregion

    /// <summary>
    /// If a weapon is held, the new one is only recorded, and the multipliers and shoot trigger are
    /// reset so the old weapon settles into idle. With empty hands the new weapon is posted at
    /// once. With a null weapon the type is set to 0 and FullAuto keeps its previous value.
    /// </summary>
    public void UpdateWeapon(Weapon weapon)
    {
        if (playerLoadout.GetCurrentWeapon() != null)
        {
            // There's a valid weapon, it should first transition into the idle animation before exiting.
            nextWeapon = weapon;
            ResetWeaponParams();
        } else {
            // If we didn't have a weapon before, then we can apply the effect directly.
            playerLoadout.PostChangeWeapon(weapon);
        }

        // The weapon type is 0 when the player is unarmed.
        if (weapon != null)
        {
            animator.SetBool(PARAM_FULL_AUTO, weapon.stats.fireMode == Weapon.FireMode.FULL_AUTO);
            animator.SetInteger(PARAM_WEAPON_TYPE, (int)weapon.type);
        } else {
            animator.SetInteger(PARAM_WEAPON_TYPE, 0);
        }
    }

    private void ResetWeaponParams()
    {
        // A multiplier of 1.0 plays clips at their authored speed until Update recomputes it for
        // the next weapon.
        animator.SetFloat(PARAM__FIRE_MULTIPLIER, 1.0f);
        animator.SetFloat(PARAM__RELOAD_MULTIPLIER, 1.0f);
        animator.ResetTrigger(PARAM_SHOOT);
    }

    #region Shooting

    public void Shoot()
    {
        // A single shot: the trigger is pulsed and cleared after the default 0.05 s.
        WeaponTrigger(PARAM_SHOOT);
        if (isLocalPlayer)
        {
            Weapon weapon = playerLoadout.GetCurrentWeapon();
            // A sniper scope plays the legacy Animation. Other scopes pulse isShooting on the
            // scope animator, but only while the player is scoping.
            if (weapon.scopeMode == Weapon.ScopeMode.SNIPER)
            {
                sniperAnimator.Play();
            }
            else if (player.isScoping)
            {
                WeaponTrigger(PARAM_IS_SHOOTING, .05f, scopeAnimator);
            }
            SendRpc(RpcShoot);
        }
    }

    public void StartShoot()
    {
        // No timed reset is scheduled here, so the trigger stays set until StopShoot, AbortShoot
        // or ResetWeaponParams clears it.
        animator.SetTrigger(PARAM_SHOOT);
        if (isLocalPlayer)
        {
            if (player.isScoping)
            {
                // Cancels a pending delayed reset from an earlier StopShoot, so it cannot clear
                // the trigger that is set next.
                if (scopeTriggerReset != null)
                    StopCoroutine(scopeTriggerReset);
                scopeAnimator.SetTrigger(PARAM_IS_SHOOTING);
            }
            SendRpc(RpcStartShoot);
        }
    }

    public void StopShoot()
    {
        animator.ResetTrigger(PARAM_SHOOT);
        if (isLocalPlayer)
        {
            if (player.isScoping)
            {
                if (scopeTriggerReset != null)
                    StopCoroutine(scopeTriggerReset);
                // The scope trigger is cleared after 0.2 s, and its handle is kept so a quick
                // restart can cancel the reset.
                scopeTriggerReset = StartCoroutine(DelayWeaponTriggerReset(0.2f, PARAM_IS_SHOOTING));
            }
            SendRpc(RpcStopShoot);
        }
    }

    public void AbortShoot()
    {
        animator.ResetTrigger(PARAM_SHOOT);

        // Builds the idle state name from the playing clip's name. For example, "Rifle_Auto_Shoot
        // Left" splits into "Rifle_Auto_Shoot" and "Left", and then into "Rifle", "Auto" and
        // "Shoot". The layer jumps straight to "Rifle_Auto_Idle Left".
        string currentAnimation = animator.GetCurrentAnimatorClipInfo(WEAPON_ANIMATION_LAYER)[0].clip.name;
        string[] nameParts = currentAnimation.Split(' ');

        string[] stateParts = nameParts[0].Split("_".ToCharArray(), 3);
        animator.Play(stateParts[0] + "_" + stateParts[1] + "_Idle" + (nameParts.Length > 1 ? " " + nameParts[1] : string.Empty), WEAPON_ANIMATION_LAYER);

        if (isLocalPlayer)
        {
            SendRpc(RpcAbortShoot);
        }
    }

    #endregion

    #region Reloading

    public void Reload()
    {
        // The reload trigger is cleared after 0.5 s if the animator has not consumed it.
        WeaponTrigger(PARAM_RELOAD, 0.5f);
        if (isLocalPlayer)
        {
            SendRpc(RpcReload);
        }
    }

    public void AbortReload()
    {
        animator.ResetTrigger(PARAM_RELOAD);

        StopCoroutine("ResetWeaponTrigger");

        // Interrupt reloading immediately.
        foreach (AnimatorClipInfo info in animator.GetCurrentAnimatorClipInfo(WEAPON_ANIMATION_LAYER))
        {
            AnimationClip clip = info.clip;
            if (clip.name.Contains("Reload"))
            {
                // A zero-length CrossFade swaps to the matching idle state at once; for example,
                // "Pistol_Reload" becomes "Pistol_Idle". Only the first reload clip found is used.
                animator.CrossFade(clip.name.Replace("Reload", "Idle"), 0.0f, WEAPON_ANIMATION_LAYER);
                break;
            }
        }

        if (isLocalPlayer)
        {
            SendRpc(RpcAbortReload);
        }
    }

    #endregion

    private void WeaponTrigger(string param, float resetDelay = .05f, Animator animator = null)
    {
        // The parameter shadows the field, so when no animator is passed it falls back to the
        // character animator.
        if (animator == null)
            // Default to weapon animator.
            animator = this.animator;

        animator.SetTrigger(param);
        StopCoroutine("ResetWeaponTrigger");
        // The reset runs on the same animator the trigger was set on.
        StartCoroutine(ResetWeaponTrigger(param, resetDelay, animator));
    }

    private System.Collections.IEnumerator DelayWeaponTriggerReset(float delay, string trigger)
    {
        yield return new WaitForSeconds(delay);
        // This reset always targets the scope animator, whichever animator set the trigger.
        scopeAnimator.ResetTrigger(trigger);
    }

    private System.Collections.IEnumerator ResetWeaponTrigger(string param, float resetDelay, Animator animator)
    {
        yield return new WaitForSeconds(resetDelay);
        animator.ResetTrigger(param);
    }
}
