// The host, standing in for the engine's prefab file: the player prefab built in code.
using System.Collections.Generic;
using SimpleJSON;
using Smooth;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The player prefab, built in code (the engine would load it from a prefab file) as an active object
    /// under an inactive holder, so it never runs itself; NetworkManager clones it for each spawn. The
    /// holder also keeps the prefabs the player's scripts clone (grenades, explosion, hit effects, hit
    /// indicator). Layout (the names the scripts look up):
    /// <code>
    /// Player                        tag Player: Player, NetIdentity, Rigidbody, CapsuleCollider and the parts
    ///   Pivot                       Player.playerPivot, at eye height
    ///     Main Camera               Player.mainCamera (tag MainCamera), grayscale, post-processing
    ///       Weapon Camera           Player.weaponCamera
    ///     Weapons                   Player.weaponRoot, ViewBobbing
    ///       w&lt;id&gt;                   inactive, one per weapon: Weapon (+ CrossBow, FlameThrower, GrenadeLauncher), Muzzle,
    ///                               primaries: the extensions e0, e1, el0 (Laser), ... and Laser Dot
    ///   Character                   Player.character: Animator, PlayerDecay (off until death)
    ///     s&lt;id&gt;                   inactive skins: SkinnedMeshRenderer with a Material
    ///     ColliderBody              hit collider (tag and layer PlayerCollider)
    ///     Neck_jnt                  PlayerMotor.headJoint
    ///       Head_jnt                PlayerAnimator.headJnt
    ///       ColliderHead            hit collider
    ///   Effects                     Player.effectRoot
    ///   MuzzleFlash, ShootParticles, StepSound, WeaponChangeSound
    ///   Info                        PlayerIngameInfo (name and health over the head)
    ///   HUD                         PlayerUI.ui, inactive: Crosshair, Hitmarker, scopes, KillConfirmation, HealthBar,
    ///                               Ammo, WeaponSlots/Slot0..2, AutoShoot and ManualShoot (Shoot, Scope, Reload,
    ///                               Grenade/Count), Joystick/Knob, TouchLook, Jump
    /// </code>
    /// </summary>
    public static class PlayerPrefab
    {
        /// <summary>The hand grenade's weapon name: its content entry (in no loadout tab) gives its damage, blast radius and fuse.</summary>
        private const string GrenadeWeapon = "w18";

        private static readonly int LocalPlayer = LayerMask.NameToLayer(Player.LOCAL_PLAYER);
        private static readonly int RemotePlayer = LayerMask.NameToLayer(Player.REMOTE_PLAYER);
        private static readonly int PlayerCollider = LayerMask.NameToLayer(Player.PLAYER_COLLIDER);
        private static readonly int IgnoreRaycast = LayerMask.NameToLayer(Player.IGNORE_RAYCAST);
        private static readonly int LocalWeapon = LayerMask.NameToLayer("LocalWeapon");
        private static readonly int Ground = LayerMask.NameToLayer("Ground");

        /// <summary>What hides a player or stops a grenade: the level's walls (Ground).</summary>
        private static readonly int Walls = 1 << Ground;

        public static GameObject Build(Transform holder)
        {
            GameObject go = Ui.Node("Player", holder);
            go.tag = "Player";
            Player player = go.AddComponent<Player>();
            go.AddComponent<NetIdentity>();
            Rigidbody body = go.AddComponent<Rigidbody>();
            // PlayerMotor applies its own gravity to the local player; remote ones follow SmoothSync.
            body.useGravity = false;
            CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.height = 1.8f;
            capsule.radius = 0.4f;
            PlayerLoadout loadout = go.AddComponent<PlayerLoadout>();
            PlayerAnimator animator = go.AddComponent<PlayerAnimator>();
            PlayerMotor motor = go.AddComponent<PlayerMotor>();
            PlayerShootLogic shootLogic = go.AddComponent<PlayerShootLogic>();
            PlayerController controller = go.AddComponent<PlayerController>();
            PlayerSync sync = go.AddComponent<PlayerSync>();
            PlayerUI ui = go.AddComponent<PlayerUI>();
            PlayerIngameInfo info = go.AddComponent<PlayerIngameInfo>();
            go.AddComponent<SpawnIndication>();
            go.AddComponent<SmoothSync>();

            player.visibilityMask = Walls;
            // Shots skip the shooter, its weapon and the players' capsules, so they hit the hit colliders.
            shootLogic.raycastIgnore = 1 << IgnoreRaycast | 1 << LocalPlayer | 1 << RemotePlayer | 1 << LocalWeapon;
            shootLogic.hitSound = Clip("hit");
            controller.scopeInClip = Clip("scope in");
            controller.scopeOutClip = Clip("scope out");

            BuildView(go.transform, player);
            BuildCharacter(go.transform, player, motor, animator);
            BuildWeapons(player.weaponRoot.transform, holder);
            player.effectRoot = Ui.Node("Effects", go.transform);

            shootLogic.muzzleFlash = Ui.Node("MuzzleFlash", go.transform, false);
            shootLogic.muzzleFlash.AddComponent<ParticleSystem>();
            shootLogic.shootParticles = Ui.Node("ShootParticles", go.transform).AddComponent<ParticleSystem>();
            shootLogic.objectHitPref = Effect("ObjectHit", holder);
            shootLogic.playerHitPref = Effect("PlayerHit", holder);
            sync.stepSound = Ui.Node("StepSound", go.transform).AddComponent<AudioSource>();
            loadout.weaponChangeSound = Ui.Node("WeaponChangeSound", go.transform).AddComponent<AudioSource>();

            GameObject explosion = Effect("Explosion", holder);
            loadout.grenadePref = BuildGrenade<TimeGrenade>("Grenade", GrenadeWeapon, holder, explosion);
            // The thrower enables the grenade once it has set itself as the owner.
            loadout.grenadePref.GetComponent<TimeGrenade>().enabled = false;
            GameObject launched = BuildGrenade<ImpactGrenade>("ImpactGrenade", "w15", holder, explosion);
            foreach (GrenadeLauncher launcher in go.GetComponentsInChildren<GrenadeLauncher>(true))
            {
                launcher.grenadePrefab = launched;
            }

            BuildInfo(go.transform, info);
            BuildHud(go.transform, ui, animator, holder);
            return go;
        }

        /// <summary>The pivot with the cameras and the weapon root.</summary>
        private static void BuildView(Transform root, Player player)
        {
            player.playerPivot = Ui.Node("Pivot", root);
            player.playerPivot.transform.localPosition = new Vector3(0f, 1.6f, 0f);

            GameObject main = Ui.Node("Main Camera", player.playerPivot.transform);
            main.tag = "MainCamera";
            player.mainCamera = main.AddComponent<Camera>();
            main.AddComponent<AudioListener>();
            main.AddComponent<PostProcessingBehaviour>();
            Grayscale grayscale = main.AddComponent<Grayscale>();
            grayscale.shader = Shader.Find("Hidden/Grayscale");
            grayscale.effectAmount = 0f;
            grayscale.enabled = false;
            main.AddComponent<GrayscaleEffect>().grayscale = grayscale;

            player.weaponCamera = Ui.Node("Weapon Camera", main.transform).AddComponent<Camera>();
            player.weaponCamera.cullingMask = 1 << LocalWeapon;

            player.weaponRoot = Ui.Node("Weapons", player.playerPivot.transform);
            player.weaponRoot.AddComponent<ViewBobbing>();
        }

        /// <summary>The body: skins, head joint and hit colliders (switched off with the body on death).</summary>
        private static void BuildCharacter(Transform root, Player player, PlayerMotor motor, PlayerAnimator animator)
        {
            player.character = Ui.Node("Character", root);
            animator.animator = player.character.AddComponent<Animator>();
            player.character.AddComponent<PlayerDecay>().enabled = false;

            var skins = new List<string>(MenuScene.SkinIds("human"));
            skins.AddRange(MenuScene.SkinIds("zombie"));
            foreach (string id in skins)
            {
                SkinnedMeshRenderer skin = Ui.Node(id, player.character.transform, false).AddComponent<SkinnedMeshRenderer>();
                skin.sharedMaterial = new Material(Shader.Find("Mobile/Diffuse")) { name = id };
                skin.localBounds = new Bounds(new Vector3(0f, 0.9f, 0f), new Vector3(0.8f, 1.8f, 0.5f));
            }

            HitCollider("ColliderBody", player.character.transform, new Vector3(0f, 0.85f, 0f), new Vector3(0.5f, 1.2f, 0.4f));
            motor.headJoint = Ui.Node("Neck_jnt", player.character.transform).transform;
            motor.headJoint.localPosition = new Vector3(0f, 1.45f, 0f);
            animator.headJnt = Ui.Node("Head_jnt", motor.headJoint).transform;
            animator.headJnt.localPosition = new Vector3(0f, 0.15f, 0f);
            HitCollider("ColliderHead", motor.headJoint, new Vector3(0f, 0.2f, 0f), new Vector3(0.3f, 0.3f, 0.3f));
        }

        private static void HitCollider(string tag, Transform parent, Vector3 position, Vector3 size)
        {
            GameObject go = Ui.Node(tag, parent);
            go.tag = tag;
            go.layer = PlayerCollider;
            go.transform.localPosition = position;
            go.AddComponent<BoxCollider>().size = size;
        }

        /// <summary>One inactive w&lt;id&gt; per weapon of the content; the special weapons by id (see object.name.w13..w15).</summary>
        private static void BuildWeapons(Transform weaponRoot, Transform holder)
        {
            JSONNode content = MenuScene.Content();
            foreach (KeyValuePair<string, JSONNode> entry in content["weapons"].AsObject)
            {
                GameObject go = Ui.Node(entry.Key, weaponRoot, false);
                go.transform.localPosition = new Vector3(0.2f, -0.2f, 0.4f);
                Transform muzzle = Ui.Node(PlayerShootLogic.MUZZLE_SPAWN, go.transform).transform;
                muzzle.localPosition = new Vector3(0f, 0.05f, 0.5f);

                Weapon weapon = go.AddComponent<Weapon>();
                switch (entry.Value["category"].AsInt)
                {
                    case 0:
                        weapon.type = Weapon.Type.ASSAULT_RIFLE_01;
                        weapon.scopeMode = Weapon.ScopeMode.EXTENSION;
                        break;
                    case 1:
                        weapon.type = Weapon.Type.SMG;
                        weapon.scopeMode = Weapon.ScopeMode.EXTENSION;
                        break;
                    case 2:
                        weapon.type = Weapon.Type.SHOTGUN;
                        weapon.scopeMode = Weapon.ScopeMode.EXTENSION;
                        break;
                    case 3:
                        weapon.type = Weapon.Type.SNIPER_RIFLE;
                        weapon.scopeMode = Weapon.ScopeMode.SNIPER;
                        break;
                    case 4:
                        weapon.type = Weapon.Type.PISTOL;
                        break;
                }

                // Only the primary slot gets extensions (PlayerLoadout.CreateWeapon).
                if (entry.Value["type"].AsInt == 0)
                {
                    foreach (KeyValuePair<string, JSONNode> extension in content["extensions"].AsObject)
                    {
                        GameObject part = Ui.Node(extension.Key, go.transform, false);
                        if (extension.Key == "el0")
                        {
                            // The laser sight: its dot is looked up two levels above the pointer.
                            Ui.Node("Laser", part.transform).AddComponent<LaserPointer>();
                            Ui.Node("Laser Dot", go.transform).AddComponent<ParticleSystem>();
                        }
                    }
                }

                switch (entry.Key)
                {
                    case "w13":
                        BuildCrossBow(go, weapon);
                        break;
                    case "w14":
                        BuildFlameThrower(go, weapon);
                        break;
                    case "w15":
                        weapon.type = Weapon.Type.RPG;
                        go.AddComponent<GrenadeLauncher>().grenadeForce = 25f;
                        break;
                }
            }
        }

        /// <summary>A bolt action: the loaded arrow (cloned on each shot) and the spare arrows shown per round left.</summary>
        private static void BuildCrossBow(GameObject go, Weapon weapon)
        {
            weapon.type = Weapon.Type.RIFLE;
            weapon.scopeMode = Weapon.ScopeMode.EXTENSION;
            weapon.isBoldAction = true;
            CrossBow crossBow = go.AddComponent<CrossBow>();
            crossBow.force = 60f;

            GameObject arrow = Ui.Node("Arrow", go.transform);
            arrow.transform.localPosition = new Vector3(0f, 0.05f, 0.3f);
            Arrow flight = arrow.AddComponent<Arrow>();
            flight.weaponName = go.name;
            flight.enabled = false;
            arrow.AddComponent<Rigidbody>().isKinematic = true;
            BoxCollider box = arrow.AddComponent<BoxCollider>();
            box.size = new Vector3(0.05f, 0.05f, 0.6f);
            box.enabled = false;
            crossBow.arrowTemplate = arrow;

            crossBow.ammoArrows = new GameObject[3];
            for (int i = 0; i < crossBow.ammoArrows.Length; i++)
            {
                crossBow.ammoArrows[i] = Ui.Node("Spare" + i, go.transform);
            }
        }

        /// <summary>The flames and the trigger box ahead of the nozzle (on Ignore Raycast, so shots pass it).</summary>
        private static void BuildFlameThrower(GameObject go, Weapon weapon)
        {
            weapon.type = Weapon.Type.MINI_GUN;
            weapon.dontRestartSound = true;
            FlameThrower flameThrower = go.AddComponent<FlameThrower>();
            GameObject flames = Ui.Node("Flames", go.transform, false);
            flames.AddComponent<ParticleSystem>();
            flameThrower.flames = flames.transform;

            GameObject area = Ui.Node("FlameCollider", go.transform, false);
            area.layer = IgnoreRaycast;
            area.AddComponent<BoxCollider>().isTrigger = true;
            flameThrower.customCollider = area.AddComponent<FlameThrowerCollider>();
        }

        /// <summary>A grenade prefab: the body stays still and its collider off until the grenade is enabled.</summary>
        private static GameObject BuildGrenade<T>(string name, string weaponName, Transform holder, GameObject explosion) where T : Grenade
        {
            GameObject go = Ui.Node(name, holder);
            go.AddComponent<Rigidbody>().isKinematic = true;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(0.15f, 0.15f, 0.15f);
            box.enabled = false;
            T grenade = go.AddComponent<T>();
            grenade.weaponName = weaponName;
            grenade.explosionPref = explosion;
            grenade.wallLayer = Walls;
            grenade.trail = go.AddComponent<TrailRenderer>();
            return go;
        }

        private static GameObject Effect(string name, Transform holder)
        {
            GameObject go = Ui.Node(name, holder);
            go.AddComponent<ParticleSystem>();
            return go;
        }

        private static AudioClip Clip(string name)
        {
            return AudioClip.Create(name, 11025, 1, 44100, false);
        }

        /// <summary>The name and health bar over the head, shown to the others while the player is on screen.</summary>
        private static void BuildInfo(Transform root, PlayerIngameInfo info)
        {
            info.canvas = Ui.Object("Info", root, false);
            info.canvas.transform.localPosition = new Vector3(0f, 2.1f, 0f);
            info.playerName = Ui.Text("Name", info.canvas.transform);
            info.healthBar = Ui.Image("Health", info.canvas.transform);
        }

        /// <summary>The local player's screen: PlayerUI's fields, the joystick and the touch look.</summary>
        private static void BuildHud(Transform root, PlayerUI ui, PlayerAnimator animator, Transform holder)
        {
            GameObject hud = Ui.Object("HUD", root, false);
            ui.ui = hud;
            hud.AddComponent<ScreenCanvas>();
            hud.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);
            Transform h = hud.transform;

            ui.bloodyScreen = Ui.Image("BloodyScreen", h);
            ui.sniperScope = Ui.Image("SniperScope", h);
            ui.sniperScope.enabled = false;
            animator.sniperAnimator = ui.sniperScope.gameObject.AddComponent<Animation>();
            ui.sniperTimeout = Ui.Image("SniperTimeout", h);
            ui.sniperTimeout.enabled = false;
            ui.extensionScope = Ui.Image("ExtensionScope", h, false);
            animator.scopeAnimator = ui.extensionScope.gameObject.AddComponent<Animator>();

            ui.crosshair = Ui.Object("Crosshair", h);
            ui.crosshairParts = new[]
            {
                Ui.Image("Top", ui.crosshair.transform),
                Ui.Image("Right", ui.crosshair.transform),
                Ui.Image("Bottom", ui.crosshair.transform),
                Ui.Image("Left", ui.crosshair.transform),
            };
            ui.hitmarker = Ui.Image("Hitmarker", h);
            ui.hitmarker.enabled = false;
            ui.outOfRange = Ui.Text("OutOfRange", h);
            ui.outOfRange.gameObject.SetActive(false);

            ui.killConfirmation = Ui.Object("KillConfirmation", h, false);
            Ui.Image("Skull", ui.killConfirmation.transform, false);
            Ui.Text("Header", ui.killConfirmation.transform);

            ui.hitIndicatorGroup = Ui.Object("HitIndicators", h).transform;
            HitIndicator indicator = Ui.Add<HitIndicator>("HitIndicator", holder);
            indicator.image = indicator.gameObject.AddComponent<Image>();
            ui.hitIndicatorPrefab = indicator.gameObject;

            ui.healthBar = Ui.Image("HealthBar", h);
            ui.weaponIcon = Ui.Image("WeaponIcon", h);
            Transform ammo = Ui.Object("Ammo", h).transform;
            ui.currentAmmo = Ui.Text("CurrentAmmo", ammo, "0");
            ui.totalAmmo = Ui.Text("TotalAmmo", ammo, "/0");

            Transform slots = Ui.Object("WeaponSlots", h).transform;
            ui.weaponSlots = new PlayerUI.WeaponSlot[3];
            for (int i = 0; i < ui.weaponSlots.Length; i++)
            {
                Button button = Ui.Button("Slot" + i, slots, null);
                WeaponSlotClick click = button.gameObject.AddComponent<WeaponSlotClick>();
                click.ui = ui;
                click.slot = i;
                button.onClick.AddListener(click.Click);
                ui.weaponSlots[i] = new PlayerUI.WeaponSlot
                {
                    root = button.GetComponent<Image>(),
                    button = button,
                    icon = Ui.Image("Icon", button.transform),
                };
            }

            ui.autoShootLayout = Layout("AutoShoot", h, ui, false);
            ui.manualShootLayout = Layout("ManualShoot", h, ui, true);

            // The joystick pad at the bottom left; the knob's offset from the pad's centre moves the player.
            Image pad = Ui.Image("Joystick", h);
            pad.transform.localPosition = new Vector3(250f - Screen.width / 2f, 250f - Screen.height / 2f, 0f);
            ((RectTransform)pad.transform).sizeDelta = new Vector2(300f, 300f);
            Ui.Image("Knob", pad.transform).gameObject.AddComponent<JoystickController>();
            Ui.Object("TouchLook", h).AddComponent<MouseLookController>();
            // The jump button's onClick entries in the prefab file: the motor's jump and the animation sent to the others.
            Ui.Button("Jump", h, root.GetComponent<PlayerMotor>().Jump).onClick.AddListener(animator.Jump);
        }

        /// <summary>A button layout (inactive until PlayerUI picks it); only the manual one has the Shoot button.</summary>
        private static PlayerUI.ButtonLayout Layout(string name, Transform hud, PlayerUI ui, bool shoot)
        {
            var layout = new PlayerUI.ButtonLayout { root = Ui.Object(name, hud, false) };
            Transform t = layout.root.transform;
            if (shoot)
            {
                layout.shootButton = Ui.Button("Shoot", t, null);
                HoldButton hold = layout.shootButton.gameObject.AddComponent<HoldButton>();
                hold.down.AddListener(ui.StartShoot);
                hold.up.AddListener(ui.StopShoot);
                layout.shootButton.onClick.AddListener(hold.Tap);
            }
            layout.scopeButton = Ui.Button("Scope", t, ui.Scope).gameObject;
            layout.reloadButton = Ui.Button("Reload", t, ui.Reload);
            layout.reloadButtonCircle = Ui.Image("Circle", layout.reloadButton.transform);
            layout.grenadeButton = Ui.Button("Grenade", t, ui.Grenade);
            layout.totalGrenades = Ui.Text("Count", layout.grenadeButton.transform, "0");
            return layout;
        }
    }

    /// <summary>
    /// Stands in for the engine's screen-space canvas on the HUD: the engine keeps such a canvas on the
    /// screen (centred, unturned) whatever its parent does, so the positions below it are screen pixels,
    /// as JoystickController compares them with the touch positions.
    /// </summary>
    public class ScreenCanvas : MonoBehaviour
    {
        private void Awake()
        {
            Pin();
        }

        private void Update()
        {
            Pin();
        }

        private void LateUpdate()
        {
            Pin();
        }

        private void Pin()
        {
            transform.SetPositionAndRotation(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f), Quaternion.identity);
        }
    }

    /// <summary>
    /// The pointer-down and pointer-up entries of a held button (an EventTrigger in the prefab file), such as
    /// Shoot; a tap (the Button's onClick, the host's press) holds it for a moment.
    /// </summary>
    public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent down = new UnityEvent();
        public UnityEvent up = new UnityEvent();

        public void OnPointerDown(PointerEventData data)
        {
            down.Invoke();
        }

        public void OnPointerUp(PointerEventData data)
        {
            up.Invoke();
        }

        public void Tap()
        {
            down.Invoke();
            Invoke("Release", 0.2f);
        }

        private void Release()
        {
            up.Invoke();
        }
    }

    /// <summary>The onClick entry of a weapon slot button in the prefab file: PlayerUI.ChangeWeapon with the slot.</summary>
    public class WeaponSlotClick : MonoBehaviour
    {
        public PlayerUI ui;
        public int slot;

        public void Click()
        {
            ui.ChangeWeapon(slot);
        }
    }
}
