using UnityEngine;

[RequireComponent (typeof (PlayerAnimator))]
[RequireComponent (typeof (PlayerLoadout))]
[RequireComponent (typeof (PlayerMotor))]
[RequireComponent (typeof (PlayerShootLogic))]
public class PlayerController : PlayerPart
{
    private const float SNIPER_SHOOT_TIMEOUT = 1f;

    // The enough value for touch rate
    public float mouseSensitivity = 3f;
    public float touchSensitivity = 4f;
    public float grenadeThrowForce = 800f;
    public float fovSniperIncrease = .5f;
    public float plainScopeIncrease = .9f;
    public bool automateShooting = false;
    public bool automateReloading = false;
    public bool useMouseForRotation = false;
    public bool useAimAssist = false;
    public bool useAimLock = false;
    public AudioClip scopeInClip;
    public AudioClip scopeOutClip;
    private PlayerAnimator animator;
    private PlayerLoadout playerLoadout;
    private PlayerMotor motor;
    private PlayerShootLogic shootLogic;
    private float lastReloadTime = 0f;
    private float initialCameraFOV;
    private float targetFOV;

    internal bool blockMethods = false;
    internal bool simulateMouseClick = false;

    public override void Awake()
    {
        base.Awake();
        initialCameraFOV = targetFOV = player.mainCamera.fieldOfView;
        // Integer division: a frame setting below 30 gives a factor of 0 and sets sensitivity to
        // 0, while 60 gives a factor of 2.
        touchSensitivity = PlayerPrefs.GetFloat("SETTINGS_SENSIBILITY", 5f) * (PlayerPrefs.GetInt("SETTINGS_FRAME", 30) / 30);
        // A stored value of 0, which is also the default, means automatic shooting.
        automateShooting = PlayerPrefs.GetInt("SETTINGS_MANUAL_SHOOT", 0) == 0;
        animator = GetComponent<PlayerAnimator>();
        playerLoadout = GetComponent<PlayerLoadout>();
        motor = GetComponent<PlayerMotor>();
        shootLogic = GetComponent<PlayerShootLogic>();
    }

    void Update()
    {
        UpdateMovement();
        UpdateLook();

        Weapon currentWeapon = playerLoadout.GetCurrentWeapon();
        if (currentWeapon != null)
        {
            UpdateGrenade(currentWeapon);
            UpdateShooting(currentWeapon);
            UpdateReloading(currentWeapon);
            UpdateScoping(currentWeapon);
            UpdateWeaponChange();
        }

        if (player.isScoping)
        {
            // The FOV eases toward the target only while scoping; scoping out sets it directly.
            player.mainCamera.fieldOfView = Mathf.Lerp(player.mainCamera.fieldOfView, targetFOV, Time.deltaTime * 10.0f);
        }
    }

    private void UpdateMovement()
    {
    }

    public void MoveAction(Vector3 velocity, float sprintFactor)
    {
        if (blockMethods)
            velocity = Vector3.zero;

        // Movement is flagged whenever any input is present, even while on a ladder.
        player.isMoving = velocity.sqrMagnitude != 0f;

        if (!motor.IsOnLadder())
        {
            velocity = transform.TransformDirection(velocity);
            velocity *= player.speed;
            velocity *= player.GetSpeedMultiplier();

            // Less speed if we are in air
            if (!motor.IsGrounded())
                velocity *= 0.8f;

            velocity *= sprintFactor;

            motor.Move(velocity);

            // Only the largest single axis of the world velocity drives the speed parameter.
            animator.Move(Util.MaxAbs(velocity));
        }
        else
        {
            // On a ladder the forward input becomes vertical climbing and sideways input stays
            // horizontal, and the animator is told the speed is 0.
            Vector3 move = transform.TransformDirection(new Vector3(velocity.x, 0, 0));
            move.y = velocity.z;
            move *= player.climbSpeed;
            motor.Move(move);
            animator.Move(0);
        }
    }

    private void UpdateLook()
    {
        if (blockMethods)
            return;

        if (useMouseForRotation)
        {
            motor.Rotate(Vector3.up * Input.GetAxisRaw("Mouse X") * mouseSensitivity);
            motor.RotateCamera(Input.GetAxisRaw("Mouse Y") * mouseSensitivity);
        }
    }

    private void UpdateGrenade(Weapon weapon)
    {
        if (Input.GetKeyUp(KeyCode.G))
        {
            GrenadeAction(weapon);
        }
    }

    public bool GrenadeAction(Weapon weapon)
    {
        if (blockMethods)
            return false;

        // Scoping is left before throwing, even if the throw itself does not happen.
        if (player.isScoping)
            ScopeAction(weapon);

        if (playerLoadout.HasGrenades() && !player.isThrowing)
        {
            player.isThrowing = true;

            playerLoadout.UseGrenade();

            StartCoroutine(PostUpdateGrenade(weapon));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uinty 5.0 is crashing when animators are used inside Coroutines which are calling critical rpc methods. To solve this crash issue it is required to add
    /// a delay.
    /// </summary>
    /// <returns>The grenade.</returns>
    /// <param name="weapon">Weapon.</param>
    private System.Collections.IEnumerator PostUpdateGrenade(Weapon weapon)
    {
        Vector3 dir = player.mainCamera.transform.forward;
        // Spawned one unit in front of the camera so it does not start inside the thrower.
        Vector3 origin = player.mainCamera.transform.position + dir;
        ThrowGrenade(origin, dir * grenadeThrowForce);

        yield return new WaitForSeconds(0.2f);
        // Further throws stay blocked for 0.2 s.
        player.isThrowing = false;
    }

    private void UpdateShooting(Weapon weapon)
    {
        bool canShoot = !player.isReloading && !player.isThrowing && weapon.CanShoot() && (!weapon.shootOnlyInScope || player.isScoping);
        bool lockOnEnemy = automateShooting; // if it's automateShooting then the lockOnEnemy is true. Otherwise it's false;

        if (blockMethods)
        {
            canShoot = false;
            lockOnEnemy = false;
        }

        if (lockOnEnemy)
        {
            RaycastHit hit;
            Player hitPlayer;

            // verify lockOnEnemy before shooting
            shootLogic.Raycast(weapon, out hit, out hitPlayer, false, player.GetAccuracyMultiplier(weapon) * weapon.stats.accuracy * 0.025f);
            lockOnEnemy = hitPlayer != null && Manager.GameMode().CanInflictDamage(hitPlayer.netIdentity.owner, player.netIdentity.owner);

            if (lockOnEnemy)
            {
                // The lock holds only if nothing on the visibility mask lies between the two
                // players' cameras.
                lockOnEnemy = !Physics.Linecast(player.mainCamera.transform.position, hitPlayer.mainCamera.transform.position, player.visibilityMask);
            }
        }

        bool shouldShoot = false;

        if (!automateShooting)
        {
            shouldShoot = simulateMouseClick;
        }

        // shooting
        if (canShoot)
        {
            if (shouldShoot || lockOnEnemy)
            {
                if (shootLogic.TryShoot(weapon))
                {
                    if (weapon.stats.fireMode == Weapon.FireMode.FULL_AUTO)
                    {
                        // Start firing and no other special behaviour is attached to weapon.
                        if (!player.isShooting)
                        {
                            player.isShooting = true;

                            // Play simple shoot animation only with normal weapon firing behaviours.
                            if (weapon.specialBehaviour == null)
                            {
                                animator.StartShoot();
                            }

                            // Custom action: started shooting.
                            if (weapon.actionCallback != null)
                            {
                                weapon.actionCallback.StartShoot();
                            }
                        }
                    }
                    else
                    {
                        // Single shot and no other special behaviour is attached to weapon.
                        if (weapon.specialBehaviour == null)
                        {
                            animator.Shoot();
                        }

                        // Custom action: shoot once.
                        if (weapon.actionCallback != null)
                        {
                            weapon.actionCallback.SingleShot();
                        }
                    }
                }
            }
        }

        // state: last frame was shooting but player is not shooting anymore.
        // possibilities: not clicked anymore, run out of range, shoot in reload?
        bool isShootingStop = lockOnEnemy ? !lockOnEnemy : !shouldShoot;

        if (player.isShooting)
        {
            if (!canShoot || isShootingStop)
            {
                player.isShooting = false;
                if (weapon.specialBehaviour == null)
                {
                    animator.StopShoot();
                }

                // Custom action: stopped shooting.
                if (weapon.actionCallback != null)
                {
                    weapon.actionCallback.StopShoot();
                }
            }
        }
    }

    private void UpdateReloading(Weapon weapon)
    {
        bool autoReload = automateReloading && weapon.GetAmmoInMag() == 0;

        if (Input.GetKeyUp(KeyCode.R) || autoReload)
        {
            if (ReloadAction(weapon) && autoReload)
            {
                // Only display reload progress bar when autoreloading.
                PlayerUI ui = player.GetComponent<PlayerUI>();
                if (ui != null)
                    ui.TriggerReloadAnimation(player.GetReloadTime(weapon));
            }
        }
    }

    public bool ReloadAction(Weapon weapon)
    {
        if (blockMethods)
            return false;

        // A new reload is refused until a full reload time has passed since the last one started.
        if (weapon.CanReload() && !player.isReloading && !player.isThrowing && Time.time - lastReloadTime >= player.GetReloadTime(weapon))
        {
            if (player.isScoping)
            {
                ScopeAction(weapon);
            }

            player.isReloading = true;

            lastReloadTime = Time.time;

            // Started by name so AbortReload can stop it by name.
            StartCoroutine("Reload", weapon);
            SendRpc(RpcOnReload);
            // The RPC goes to the other players; calling it directly plays the sound locally as
            // well.
            RpcOnReload(null);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Aborts the current reload process, possibly due to a weapon change.
    /// </summary>
    private void AbortReload()
    {
        if (player.isReloading)
        {
            StopCoroutine("Reload");
            animator.AbortReload();

            // Reload action once more avaiable. This is done to prevent Punisher action trigger.
            lastReloadTime = 0f;

            // Helper to ensure future reload actions.
            player.isReloading = false;

            // Reset GUI progress if any.
            PlayerUI ui = GetComponent<PlayerUI>();
            if (ui != null)
                ui.ResetReloadAnimation();
        }
    }

    private void UpdateScoping(Weapon weapon)
    {
    }

    public void ScopeAction(Weapon weapon)
    {
        if (blockMethods)
            return;

        // Custom block for scoping: some weapon might not be reloading but should not scope.
        if (!player.isReloading && !player.isThrowing && weapon.scopeMode != Weapon.ScopeMode.NONE)
        {
            player.isScoping = !player.isScoping;
            // The weapon camera is hidden while scoped.
            player.weaponCamera.enabled = !player.isScoping;

            Manager.Audio().PlayClip(player.isScoping ? scopeInClip : scopeOutClip);

            // @note: sniper only fov increase.
            if (weapon.scopeMode == Weapon.ScopeMode.SNIPER)
            {
                // The sniper scope sets the FOV at once, for example 60 × 0.5 = 30, and blocks
                // shooting for 1 s after scoping in.
                player.mainCamera.fieldOfView = targetFOV = initialCameraFOV * (player.isScoping ? fovSniperIncrease : 1.0f);

                shootLogic.ForceShootTimeout(weapon, player.isScoping ? SNIPER_SHOOT_TIMEOUT : 0f);
            }
            else
            {
                float increase = 1f;
                // Scope ids outside 0 to 3 keep a factor of 1, which means no zoom.
                switch (weapon.scopeId)
                {
                    // scope fov increases:
                    case 0:
                        increase = plainScopeIncrease;
                        break;
                    case 1:
                        increase = 0.75f;
                        break;
                    case 2:
                        increase = 0.65f;
                        break;
                    case 3:
                        increase = 0.55f;
                        break;
                }

                targetFOV = initialCameraFOV * (player.isScoping ? increase : 1.0f);

                if (!player.isScoping)
                    player.mainCamera.fieldOfView = targetFOV;
            }

            SendMessage("MsgScopingChanged");
        }
    }

    private void UpdateWeaponChange()
    {
        float scrollDelta = Input.GetAxis("Mouse ScrollWheel");

        if (scrollDelta < 0f)
        {
            // Scrolling moves one slot at a time and stops at the first or last slot, so it never
            // wraps around.
            WeaponChangeAction(Mathf.Min(playerLoadout.GetCurrentWeaponIndex() + 1, playerLoadout.GetWeaponCount() - 1));
        }
        else if (scrollDelta > 0f)
        {
            WeaponChangeAction(Mathf.Max(playerLoadout.GetCurrentWeaponIndex() - 1, 0));
        }
    }

    public bool WeaponChangeAction(int slot)
    {
        if (blockMethods)
            return false;

        Weapon weapon = playerLoadout.GetCurrentWeapon();

        if (player.isScoping)
        {
            ScopeAction(weapon);
        }

        if (player.isReloading)
        {
            AbortReload();
        }

        if (!player.isThrowing)
        {
            if (player.isShooting)
            {
                // this method is overriden and this condition is met if some custom behaviour is attached to this weapon.
                if (weapon == null || weapon.specialBehaviour == null)
                {
                    // A null weapon also takes the basic abort path.
                    animator.AbortShoot();
                }
            }

            player.isShooting = false;

            StartCoroutine(ChangeInLoadout(slot));

            return true;
        }

        return false;
    }

    private System.Collections.IEnumerator ChangeInLoadout(int slot)
    {
        // The short delay lets the abort and scope-out calls above reach the animator before the
        // loadout changes.
        yield return new WaitForSeconds(.05f);

        playerLoadout.ChangeWeapon(slot, false, true);
    }

    private System.Collections.IEnumerator Reload(Weapon weapon)
    {
        // specialBehaviour will most likely override the reload behaviour with other animations
        // so if other behaviour is attached to weapon prefab, then simple reload animation 
        // shouldn't be triggered.
        if (weapon.specialBehaviour == null)
        {
            animator.Reload();
        }

        yield return new WaitForSeconds(player.GetReloadTime(weapon));

        // Ammo is refilled only after the full wait, so stopping this coroutine leaves the
        // magazine as it was.
        weapon.Reload();
        player.isReloading = false;
    }

    /// <summary>
    /// Raises the r pc on reload event.
    /// This event is necessary so every body in the network can hear the reload sound fx.
    /// </summary>
    /// <param name="data">Data.</param>
    [NetRpc(Ids.RPC_RELOAD)]
    public void RpcOnReload(byte[] data)
    {
        playerLoadout.GetCurrentWeapon().PlayReloadSound();
    }

    #region Grenades

    [NetRpc(Ids.RPC_LOGIC_THROW_GRENADE)]
    public void RpcThrowGrenade(byte[] data)
    {
        // Two Vector3 values of three floats each make 24 bytes; any other length is ignored.
        if (data == null || data.Length != 24)
        {
            return;
        }

        Vector3 origin = Vector3.zero;
        Vector3 force = Vector3.zero;
        NetUtil.QuickRead(data, reader =>
        {
            NetUtil.ReadVector3(reader, ref origin);
            NetUtil.ReadVector3(reader, ref force);
        });

        ThrowGrenade(origin, force);
    }

    private void ThrowGrenade(Vector3 origin, Vector3 force)
    {
        if (isLocalPlayer)
        {
            // Only the local thrower broadcasts, so remote copies spawn their grenade without
            // sending it on again.
            SendRpc(RpcThrowGrenade, writer =>
            {
                NetUtil.Write(writer, origin);
                NetUtil.Write(writer, force);
            });
        }

        // Throw grenade prefab
        GameObject grenade = Instantiate(shootLogic.loadout.grenadePref, origin, Quaternion.identity);
        grenade.GetComponent<Grenade>().SetPlayer(player);
        grenade.GetComponent<Grenade>().enabled = true;

        // Force to grenade.
        grenade.GetComponent<Rigidbody>().AddForce(force);
    }

    #endregion

    //Send the message with the specified seconds
    public void BlockMethods(int seconds)
    {
        // Blocks input now and releases it after the given number of seconds.
        blockMethods = true;
        StartCoroutine(DoUnblockMethods(seconds));
    }

    private System.Collections.IEnumerator DoUnblockMethods(int seconds)
    {
        yield return new WaitForSeconds(seconds);
        blockMethods = false;
    }

}
