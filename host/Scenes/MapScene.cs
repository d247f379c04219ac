// The host, standing in for the engine's scene files: the five map scenes built in code.
using System.Collections.Generic;
using SimpleLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The match scene, one builder for the five maps of MapManager (the map name only moves a few
    /// obstacles). Api.HandleJoin loads it by the map's name and calls Manager.Network().Connect once
    /// it has loaded. Layout (the paths the typed commands use):
    /// <code>
    /// Map                                   PPCProfile; Ground, Obstacles/.., Tower, Ladder (tag Ladder), Death (tag Death)
    ///   SpawnPoints/Team&lt;t&gt;_&lt;n&gt;             SpawnPoint (team 0, 1, 2), tag SpawnPoint, trigger
    ///   Pickups/Ammo, Grenades, Health      ItemSpawner with its Hover object
    /// EventSystem
    /// Manager                               Manager, NetworkManager, UnityThread, GameManager, UIManager, AudioManager
    ///   Scene Camera                        UIManager.sceneCamera
    ///   Round End Camera                    RoundEndScreen.roundEndCamera
    ///   Music                               RoundEndScreen.inGameMusic
    ///   Canvas                              Localizer
    ///     OverlayScreen                     PauseButton, ScoreboardButton, PauseMenu/Resume|Leave, LowConnection,
    ///                                       QuitWarning/Quit|Cancel, FullServer/Leave, TooFewPlayers/Leave, ...
    ///     SpawnScreen                       Spawn, Quit, LeftList, RightList
    ///     KillScreen, SpectatorScreen (Previous, Next), RoundEndScreen (Leave, RewardButton, AdLoading/Cancel)
    ///     RoundAboutEnd, Tutorial (IngameTutorialManager, one scene per stage), LoadingScreen (Leave)
    ///     ErrorDialog                       NetworkManager.errorDialog, Message, Leave
    ///   Podium/Place1..3                    RoundEndScreen.bestPlayers (names with their medal images)
    /// Prefabs (inactive)                    KillfeedItem, ScoreboardItemLeft/Right, pickup models, Player
    /// </code>
    /// </summary>
    public static class MapScene
    {
        private const int Ground = (int)GameLayer.Ground;

        /// <summary>The builder for the map with the given MapManager name.</summary>
        public static System.Action For(string map)
        {
            // The returned action only captures the map name and builds nothing until it is
            // invoked, so one builder per map can be registered ahead of time and each call
            // produces a fresh scene.
            return () => Build(map);
        }

        /// <summary>
        /// Any name other than the four matched in Obstacles builds the Factory layout, because
        /// that switch falls through to its default branch.
        /// </summary>
        public static void Build(string map)
        {
            // Prefabs is created first because BuildWorld, the kill feed, the scoreboard rows and
            // PlayerPrefab all parent their templates under it.
            GameObject prefabs = Ui.Node("Prefabs", null, false);

            // The world is built before the Manager object, so the spawn points and pickups
            // already exist when the manager components are added.
            BuildWorld(map, prefabs.transform);
            Ui.Node("EventSystem", null).AddComponent<EventSystem>();

            // The NetworkManager and UIManager lookups below only succeed if adding Manager also
            // put those components on this object; otherwise GetComponent returns null and the
            // first field assignment throws.
            GameObject managerObject = Ui.Node("Manager", null);
            managerObject.AddComponent<Manager>();
            NetworkManager network = managerObject.GetComponent<NetworkManager>();
            UIManager ui = managerObject.GetComponent<UIManager>();

            // Both cameras are tagged MainCamera, so each one carries its own Camera and
            // AudioListener.
            ui.sceneCamera = Camera("Scene Camera", managerObject.transform, new Vector3(0f, 25f, -35f), Quaternion.Euler(35f, 0f, 0f));
            // The podium in BuildRoundEndScreen is placed from this camera's position and facing,
            // so moving or turning this camera moves the podium with it.
            GameObject roundEndCamera = Camera("Round End Camera", managerObject.transform, new Vector3(0f, 8f, -24f), Quaternion.Euler(15f, 0f, 0f));
            // The round-end camera starts inactive, which leaves the scene camera's Camera and
            // AudioListener as the only live ones when the scene loads.
            roundEndCamera.SetActive(false);
            // The same AudioSource is handed to RoundEndScreen as inGameMusic.
            AudioSource music = Ui.Node("Music", managerObject.transform).AddComponent<AudioSource>();
            music.playOnAwake = true;

            GameObject canvas = Ui.Object("Canvas", managerObject.transform);
            canvas.AddComponent<CanvasScaler>();
            Localizer localizer = canvas.AddComponent<Localizer>();

            // The overlay must exist before the spawn and loading screens, because both take it so
            // their Quit and Leave buttons can call overlay.Quit(true).
            ui.overlayScreen = BuildOverlay(canvas.transform, prefabs.transform);
            ui.spawnScreen = BuildSpawnScreen(canvas.transform, prefabs.transform, ui.overlayScreen);
            ui.killScreen = BuildKillScreen(canvas.transform);
            ui.spectatorScreen = BuildSpectatorScreen(canvas.transform);
            // The round-end screen receives the inactive camera and the music source created above
            // rather than looking them up.
            ui.roundEndScreen = BuildRoundEndScreen(canvas.transform, roundEndCamera, music);
            ui.roundAboutEndScreen = Ui.Image("RoundAboutEnd", canvas.transform, false).gameObject;
            BuildTutorial(canvas.transform);
            // The map name is passed through so the loading screen can print it as plain text; it
            // holds no @ key and so is never registered with the Localizer.
            ui.loadingIndicator = BuildLoadingScreen(canvas.transform, map, ui.overlayScreen);

            // The error dialog belongs to NetworkManager, but its Leave button goes through the
            // overlay's Quit, the same exit the other leave buttons use.
            GameObject error = Ui.Object("ErrorDialog", canvas.transform, false);
            Ui.Text("Header", error.transform, "@dialog.error.header");
            network.errorDialog = error;
            network.errorMessage = Ui.Text("Message", error.transform);
            // The lambda reads ui.overlayScreen when it is clicked, not when it is built, so it
            // uses whatever overlay UIManager holds at that moment.
            Ui.Button("Leave", error.transform, () => ui.overlayScreen.Quit(true), "@button.ok");

            // PlayerPrefab builds the player template under Prefabs, and NetworkManager keeps the
            // result as its playerPrefab.
            network.playerPrefab = PlayerPrefab.Build(prefabs.transform);

            // The scene file lists every text holding a @key for the Localizer.
            foreach (Text text in canvas.GetComponentsInChildren<Text>(true))
            {
                // Any @ anywhere in the text counts, so both "@button.ok" and a value such as
                // "x@y" are registered, while a key written without @ is skipped.
                if (text.text.Contains("@"))
                {
                    localizer.buildReferences.Add(new Localizer.TextReference { text = text });
                }
            }
        }

        /// <summary>
        /// Shared by both match cameras, so each one gets the MainCamera tag, a Camera and an
        /// AudioListener and is placed in world space with the given pose.
        /// </summary>
        private static GameObject Camera(string name, Transform parent, Vector3 position, Quaternion rotation)
        {
            GameObject go = Ui.Node(name, parent);
            go.tag = "MainCamera";
            go.transform.SetPositionAndRotation(position, rotation);
            go.AddComponent<Camera>();
            go.AddComponent<AudioListener>();
            return go;
        }

        // ---------------------------------------------------------------- world

        /// <summary>Ground, obstacles, a tower with its ladder, the death zone below, spawn points and pickups.</summary>
        private static void BuildWorld(string map, Transform prefabs)
        {
            GameObject world = Ui.Node("Map", null);
            // A new PostProcessingProfile carrying the map's name is assigned as the custom
            // profile; no other settings are set on it.
            world.AddComponent<PPCProfile>().customProfile = new PostProcessingProfile { name = map };

            // The centre at y = -0.5 with a height of 1 puts the top face at y = 0, the level
            // every spawn point and pickup stands on; the 60 by 60 size puts the edges at ±30.
            Box("Ground", world.transform, new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f));
            Transform obstacles = Ui.Node("Obstacles", world.transform).transform;
            int index = 0;
            // Each (centre, size) pair becomes one Ground-layer box under Obstacles; every
            // centre's y is half its height, so each box rests on the floor, for example the
            // fountain at y 0.75 with a height of 1.5.
            foreach ((Vector3 centre, Vector3 size) in Obstacles(map))
            {
                // The postfix increment names the boxes Obstacle0, Obstacle1 and so on in array
                // order.
                Box("Obstacle" + index++, obstacles, centre, size);
            }
            // A tower whose roof is reached by the ladder on its south face.
            Box("Tower", world.transform, new Vector3(18f, 3f, 18f), new Vector3(4f, 6f, 4f));
            // The tower spans z 16 to 20, and this 0.2-deep box centred at z 15.9 covers z 15.8 to
            // 16.0, so it touches the south face; its height of 6 centred at y 3 runs from the
            // floor to the roof.
            Box("Ladder", world.transform, new Vector3(18f, 3f, 15.9f), new Vector3(1f, 6f, 0.2f)).tag = "Ladder";
            // Falling off the edge ends on this box, which kills the local player (Player.OnCollisionEnter).
            GameObject death = Ui.Node("Death", world.transform);
            death.tag = "Death";
            // The death box sits 25 units below the floor and is 400 units wide, much larger than
            // the 60-unit ground, so any fall from an edge at ±30 lands on it.
            death.transform.position = new Vector3(0f, -25f, 0f);
            // The collider is solid, not a trigger, which matches the collision-based kill named
            // in the comment above.
            death.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);

            Transform spawns = Ui.Node("SpawnPoints", world.transform).transform;
            // Team 0 has four points with yaw 0, so its players face +z; the points are named
            // Team0_0 to Team0_3 in argument order.
            SpawnPoints(spawns, 0, 0f, new Vector3(-10f, 0f, -10f), new Vector3(10f, 0f, -10f), new Vector3(-10f, 0f, 10f), new Vector3(10f, 0f, 10f));
            // At x = -24 with a yaw of 90, team 1 faces +x, toward the centre of the map.
            SpawnPoints(spawns, 1, 90f, new Vector3(-24f, 0f, -6f), new Vector3(-24f, 0f, 0f), new Vector3(-24f, 0f, 6f));
            // Mirrors team 1: x = +24 with a yaw of -90 faces -x, toward the centre.
            SpawnPoints(spawns, 2, -90f, new Vector3(24f, 0f, -6f), new Vector3(24f, 0f, 0f), new Vector3(24f, 0f, 6f));

            Transform pickups = Ui.Node("Pickups", world.transform).transform;
            // The three pickups sit 14 units from the centre on the south, north and west sides of
            // the ground.
            Pickup("Ammo", pickups, prefabs, ItemSpawner.Type.AMMO, new Vector3(0f, 0f, -14f));
            Pickup("Grenades", pickups, prefabs, ItemSpawner.Type.GRENADES, new Vector3(0f, 0f, 14f));
            Pickup("Health", pickups, prefabs, ItemSpawner.Type.HEALTH, new Vector3(-14f, 0f, 0f));
        }

        /// <summary>The map's own obstacles: centre and size of each box.</summary>
        private static (Vector3, Vector3)[] Obstacles(string map)
        {
            // Only these exact names are matched, and the comparison is case-sensitive.
            switch (map)
            {
                case "Fountain Square":
                    return new[]
                    {
                        (new Vector3(0f, 0.75f, 0f), new Vector3(6f, 1.5f, 6f)),
                        (new Vector3(-6f, 0.5f, 6f), new Vector3(3f, 1f, 1f)),
                        (new Vector3(6f, 0.5f, -6f), new Vector3(3f, 1f, 1f)),
                    };
                case "Canals":
                    return new[]
                    {
                        (new Vector3(-5f, 1f, 0f), new Vector3(1f, 2f, 20f)),
                        (new Vector3(5f, 1f, 0f), new Vector3(1f, 2f, 20f)),
                    };
                case "Sewerage":
                    return new[]
                    {
                        (new Vector3(0f, 1f, 6f), new Vector3(20f, 2f, 2f)),
                        (new Vector3(0f, 1f, -6f), new Vector3(20f, 2f, 2f)),
                    };
                case "Apartment":
                    return new[]
                    {
                        (new Vector3(-6f, 1.5f, 4f), new Vector3(8f, 3f, 0.3f)),
                        (new Vector3(6f, 1.5f, -4f), new Vector3(8f, 3f, 0.3f)),
                        (new Vector3(0f, 1.5f, 0f), new Vector3(0.3f, 3f, 6f)),
                    };
                // Any name not matched above also lands here, so an unknown or misspelled map name
                // gets the Factory obstacles.
                default: // Factory
                    return new[]
                    {
                        (new Vector3(-4f, 1f, 4f), new Vector3(2f, 2f, 2f)),
                        (new Vector3(4f, 1f, -4f), new Vector3(2f, 2f, 2f)),
                        (new Vector3(6f, 1.5f, 6f), new Vector3(6f, 3f, 2.5f)),
                    };
            }
        }

        private static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size)
        {
            GameObject go = Ui.Node(name, parent);
            // The ground, obstacles, tower and ladder all share the Ground layer.
            go.layer = Ground;
            go.transform.position = position;
            // Only the collider gets the size; the transform's scale stays at 1, so the object's
            // position is the box's centre.
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        private static void SpawnPoints(Transform parent, int team, float yaw, params Vector3[] positions)
        {
            // Points get their index within the team in argument order, so the name Team1_2 is the
            // third position passed for team 1.
            for (int i = 0; i < positions.Length; i++)
            {
                GameObject go = Ui.Node("Team" + team + "_" + i, parent);
                go.tag = "SpawnPoint";
                // Triggers lie on Ignore Raycast, so shots and the crosshair pass through them.
                go.layer = 2;
                // The point itself sits at floor height, and the yaw set here is the direction its
                // team faces.
                go.transform.SetPositionAndRotation(positions[i], Quaternion.Euler(0f, yaw, 0f));
                go.AddComponent<SpawnPoint>().team = team;
                // The trigger in which SpawnPoint counts the players standing on it.
                BoxCollider area = go.AddComponent<BoxCollider>();
                area.isTrigger = true;
                // Raising the centre by 1 with a height of 2 makes the trigger cover y 0 to 2
                // above the point and 1.5 units to each side.
                area.center = new Vector3(0f, 1f, 0f);
                area.size = new Vector3(3f, 2f, 3f);
            }
        }

        private static void Pickup(string name, Transform parent, Transform prefabs, ItemSpawner.Type type, Vector3 position)
        {
            GameObject go = Ui.Node(name, parent);
            // Layer 2 as on the spawn points, so the pickup's trigger does not catch rays either.
            go.layer = 2;
            go.transform.position = position;
            SphereCollider area = go.AddComponent<SphereCollider>();
            area.isTrigger = true;
            area.center = new Vector3(0f, 1f, 0f);
            // The sphere, centred 1 unit up with a radius of 0.8, reaches from y 0.2 to y 1.8
            // around the Hover object's height.
            area.radius = 0.8f;
            ItemSpawner spawner = go.AddComponent<ItemSpawner>();
            spawner.type = type;
            // Every pickup gets the same idle time of 20.
            spawner.idleTime = 20f;
            // Only HEALTH pickups carry a heal amount (50); ammo and grenade spawners get 0.
            spawner.healAmount = type == ItemSpawner.Type.HEALTH ? 50f : 0f;
            spawner.hoverObject = Ui.Node("Hover", go.transform);
            // Hover sits 1 unit above the pickup, at the trigger's centre.
            spawner.hoverObject.transform.localPosition = new Vector3(0f, 1f, 0f);
            // The model that ItemSpawner puts under its Hover object (no art: an empty object).
            spawner.objectPrefab = Ui.Node(name + "Model", prefabs);
        }

        // ---------------------------------------------------------------- screens

        private static OverlayScreen BuildOverlay(Transform canvas, Transform prefabs)
        {
            // Every other overlay part is parented under this one transform, and the fields set
            // here are the ones OverlayScreen reads.
            OverlayScreen overlay = Ui.Add<OverlayScreen>("OverlayScreen", canvas);
            Transform t = overlay.transform;

            overlay.scoreHeader = Ui.Object("ScoreHeader", t, false);
            Transform header = overlay.scoreHeader.transform;
            overlay.time = Ui.Text("Time", header, "00:00");
            overlay.round = Ui.Text("Round", header);
            // The round label starts hidden.
            overlay.round.gameObject.SetActive(false);
            Transform left = Ui.Object("Left", header).transform;
            overlay.leftColor = Ui.Image("Color", left, false);
            overlay.leftIconRoot = Ui.Object("IconRoot", left, false);
            overlay.leftIcon = Ui.Image("Icon", overlay.leftIconRoot.transform);
            overlay.leftScore = Ui.Text("Score", left, "0");
            Transform right = Ui.Object("Right", header).transform;
            overlay.rightColor = Ui.Image("Color", right, false);
            overlay.rightIconRoot = Ui.Object("IconRoot", right, false);
            overlay.rightIcon = Ui.Image("Icon", overlay.rightIconRoot.transform);
            overlay.rightScore = Ui.Text("Score", right, "0");

            overlay.killfeed = Ui.Object("Killfeed", t);
            // The kill-feed rows are built from a template under Prefabs; the Killfeed object
            // created above is where the rows go.
            overlay.killfeedItemPref = KillfeedItem(prefabs);

            overlay.battery = Ui.Object("Battery", t);
            overlay.batteryLevel = Ui.Slider("Level", overlay.battery.transform, 0f, 1f);

            // The pause button's GameObject is kept so the overlay can show or hide it as a whole.
            overlay.pauseButton = Ui.Button("PauseButton", t, overlay.Pause).gameObject;
            Ui.Button("ScoreboardButton", t, overlay.ToggleScoreboard);
            overlay.pauseMenu = Ui.Object("PauseMenu", t, false);
            Ui.Button("Resume", overlay.pauseMenu.transform, overlay.Resume, "@button.back");
            Ui.Button("Leave", overlay.pauseMenu.transform, () => overlay.Quit(true));

            // Clicking the low-connection warning calls HidePingIndicator.
            overlay.lowConnection = Ui.Button("LowConnection", t, overlay.HidePingIndicator, null, false).gameObject;

            overlay.roundStartCountdown = Ui.Text("Countdown", t);
            // The Animation component is added before the countdown is hidden; no clip is assigned
            // here.
            overlay.roundStartCountdown.gameObject.AddComponent<Animation>();
            overlay.roundStartCountdown.gameObject.SetActive(false);

            overlay.loseTag = Ui.Image("LoseTag", t, false).gameObject;
            overlay.winTag = Ui.Image("WinTag", t, false).gameObject;
            overlay.drawTag = Ui.Image("DrawTag", t, false).gameObject;

            // Leaving once the player has scored asks again: the second Quit leaves.
            overlay.quitWarning = Ui.Object("QuitWarning", t, false);
            Ui.Button("Quit", overlay.quitWarning.transform, () => overlay.Quit(true));
            // Cancel goes through Ui.Show with the warning and false, unlike Quit, which calls
            // overlay.Quit(true) like the other leave buttons.
            Ui.Button("Cancel", overlay.quitWarning.transform, Ui.Show(overlay.quitWarning, false), "@button.back");
            overlay.fullServer = Ui.Object("FullServer", t, false);
            Ui.Button("Leave", overlay.fullServer.transform, () => overlay.Quit(true), "@button.ok");
            overlay.tooFewPlayers = Ui.Object("TooFewPlayers", t, false);
            Ui.Button("Leave", overlay.tooFewPlayers.transform, () => overlay.Quit(true), "@button.ok");
            return overlay;
        }

        /// <summary>A kill-feed row: "player1 [icon: weapon] [headshot] player2".</summary>
        private static GameObject KillfeedItem(Transform prefabs)
        {
            // The row is built under Prefabs and its GameObject is stored as killfeedItemPref.
            KillfeedItem item = Ui.Add<KillfeedItem>("KillfeedItem", prefabs);
            item.player1 = Ui.Text("Player1", item.transform);
            item.icon = Ui.Object("Icon", item.transform);
            item.weapon = Ui.Image("Weapon", item.icon.transform);
            item.headshot = Ui.Image("Headshot", item.transform, false).gameObject;
            item.player2 = Ui.Text("Player2", item.transform);
            return item.gameObject;
        }

        private static SpawnScreen BuildSpawnScreen(Transform canvas, Transform prefabs, OverlayScreen overlay)
        {
            // The screen starts hidden, and both score headers under it are created with false as
            // well.
            SpawnScreen screen = Ui.Add<SpawnScreen>("SpawnScreen", canvas, false);
            Transform t = screen.transform;
            screen.ffaHeader = Ui.Object("FfaHeader", t, false);
            Ui.Text("Kills", screen.ffaHeader.transform, "@label.kills");
            // The Deaths header uses the key label.death, the same key the round-end Deaths row
            // uses.
            Ui.Text("Deaths", screen.ffaHeader.transform, "@label.death");
            screen.tdmHeader = Ui.Object("TdmHeader", t, false);
            screen.leftHeader = Ui.Text("LeftHeader", screen.tdmHeader.transform);
            screen.rightHeader = Ui.Text("RightHeader", screen.tdmHeader.transform);
            screen.verticalSeperator = Ui.Image("VerticalSeperator", t, false).gameObject;
            screen.leftList = Ui.Object("LeftList", t);
            screen.rightList = Ui.Object("RightList", t);
            // Separate templates for the left and right list share one layout, built by
            // ScoreboardItem.
            screen.leftItemPrefab = ScoreboardItem("ScoreboardItemLeft", prefabs);
            screen.rightItemPrefab = ScoreboardItem("ScoreboardItemRight", prefabs);

            // The Button is kept as screen.spawn and its Text child as spawnText.
            Button spawn = Ui.Button("Spawn", t, screen.Spawn);
            screen.spawn = spawn;
            // The label is created as a child of the button.
            screen.spawnText = Ui.Text("Text", spawn.transform, "@menu.spawn.spawn");
            Ui.Button("Quit", t, () => overlay.Quit(true));
            return screen;
        }

        private static GameObject ScoreboardItem(string name, Transform prefabs)
        {
            ScoreboardItem item = Ui.Add<ScoreboardItem>(name, prefabs);
            item.playerName = Ui.Text("Name", item.transform);
            item.level = Ui.Text("Level", item.transform);
            item.kills = Ui.Text("Kills", item.transform);
            item.deaths = Ui.Text("Deaths", item.transform);
            item.score = Ui.Text("Score", item.transform);
            return item.gameObject;
        }

        private static KillScreen BuildKillScreen(Transform canvas)
        {
            KillScreen screen = Ui.Add<KillScreen>("KillScreen", canvas, false);
            Transform t = screen.transform;
            screen.playername = Ui.Text("Killer", t);
            // Only the killer's weapon and the primary slot get a Level text; the secondary,
            // special and accessory slots leave level null.
            screen.weapon = Slot("Weapon", t, true);
            Transform loadout = Ui.Object("Loadout", t).transform;
            screen.primary = Slot("Primary", loadout, true);
            screen.secondary = Slot("Secondary", loadout, false);
            screen.special = Slot("Special", loadout, false);
            screen.accessory = Slot("Accessory", loadout, false);
            screen.skin = Ui.Image("Skin", t);
            Transform extensions = Ui.Object("Extensions", t).transform;
            // Each extension icon sits in its own holder object (Front, Mag, Side, Top) under
            // Extensions.
            screen.extensionFront = Ui.Image("Icon", Ui.Object("Front", extensions).transform);
            screen.extensionMag = Ui.Image("Icon", Ui.Object("Mag", extensions).transform);
            screen.extensionSide = Ui.Image("Icon", Ui.Object("Side", extensions).transform);
            screen.extensionTop = Ui.Image("Icon", Ui.Object("Top", extensions).transform);
            return screen;
        }

        /// <summary>A loadout slot: rarity, name, optional level, and the icon inside its frame (which SetWeapon hides for id 255).</summary>
        private static KillScreen.LoadoutSlot Slot(string name, Transform parent, bool withLevel)
        {
            GameObject root = Ui.Object(name, parent);
            // With withLevel false the slot's level field is null, so any code that writes a
            // slot's level must check it.
            return new KillScreen.LoadoutSlot
            {
                root = root,
                rarity = Ui.Text("Rarity", root.transform),
                name = Ui.Text("Name", root.transform),
                level = withLevel ? Ui.Text("Level", root.transform) : null,
                icon = Ui.Image("Icon", Ui.Object("Frame", root.transform).transform),
            };
        }

        private static SpectatorScreen BuildSpectatorScreen(Transform canvas)
        {
            SpectatorScreen screen = Ui.Add<SpectatorScreen>("SpectatorScreen", canvas, false);
            screen.playerName = Ui.Text("PlayerName", screen.transform);
            screen.playerName.gameObject.SetActive(false);
            screen.playerHealth = Ui.Image("PlayerHealth", screen.transform, false);
            // NextPlayer receives the direction: -1 for Previous and +1 for Next.
            Ui.Button("Previous", screen.transform, () => screen.NextPlayer(-1));
            Ui.Button("Next", screen.transform, () => screen.NextPlayer(1));
            return screen;
        }

        private static RoundEndScreen BuildRoundEndScreen(Transform canvas, GameObject camera, AudioSource music)
        {
            RoundEndScreen screen = Ui.Add<RoundEndScreen>("RoundEndScreen", canvas, false);
            Transform t = screen.transform;
            // The camera and music come from Build.
            screen.roundEndCamera = camera;
            screen.inGameMusic = music;
            screen.header = Ui.Text("Header", t);
            screen.subtitle = Ui.Text("Subtitle", t);

            // The top three stand on the podium that the round-end camera looks at: Show looks up each
            // name's medal image while the screen is still inactive, so the podium stays active in the scene.
            GameObject podium = Ui.Object("Podium", camera.transform.parent);
            // The camera at (0, 8, -24), pitched 15 degrees down, has forward ≈ (0, -0.259,
            // 0.966), so the podium lands about 10 units ahead at ≈ (0, 5.41, -14.34).
            podium.transform.position = camera.transform.position + camera.transform.forward * 10f;
            // Exactly three places, Place1 to Place3, matching index 0 to 2 of bestPlayers.
            screen.bestPlayers = new Text[3];
            for (int i = 0; i < 3; i++)
            {
                screen.bestPlayers[i] = Ui.Text("Place" + (i + 1), podium.transform);
                // The medal image under each name is created disabled.
                Ui.Image("Medal", screen.bestPlayers[i].transform).enabled = false;
            }

            // The stat rows appear one after another (RoundEndStats).
            RoundEndStats stats = Ui.Add<RoundEndStats>("Stats", t);
            screen.kills = StatRow("Kills", stats.transform, "@label.kills");
            screen.deaths = StatRow("Deaths", stats.transform, "@label.death");
            // Assists, Exp and Trophies have no label key and get only a Value text; the Assists
            // value is stored in the field named actions.
            screen.actions = StatRow("Assists", stats.transform, null);
            screen.exp = StatRow("Exp", stats.transform, null);
            screen.trohpies = StatRow("Trophies", stats.transform, null);
            Transform rewards = Ui.Object("Rewards", stats.transform, false).transform;
            screen.currency0 = Ui.Text("Currency0", rewards, "0x");
            screen.currency1 = Ui.Text("Currency1", rewards, "0x");
            var views = new List<GameObject>();
            // Enumerating the transform yields its direct children in sibling order: Kills,
            // Deaths, Assists, Exp, Trophies, then Rewards, six views in all.
            foreach (Transform row in stats.transform)
            {
                views.Add(row.gameObject);
            }
            // The array is taken once, so any child added to Stats after this line is not in
            // views.
            stats.views = views.ToArray();

            screen.bonusWindow = Ui.Object("Bonus", t, false);
            screen.bonusCurrency = Ui.Text("Currency", screen.bonusWindow.transform, "0x");

            // The reward button calls ShowVideoAd, and its Currency0 text is a child of the
            // button.
            screen.rewardButton = Ui.Button("RewardButton", t, screen.ShowVideoAd, "@button.watch").gameObject;
            screen.rewardCurrency0 = Ui.Text("Currency0", screen.rewardButton.transform, "0x");
            screen.adLoadingScreen = Ui.Object("AdLoading", t, false);
            // Cancel sits inside the AdLoading object and calls CancelVideoAd.
            Ui.Button("Cancel", screen.adLoadingScreen.transform, screen.CancelVideoAd, "@button.back");
            Ui.Button("Leave", t, screen.Leave, "@button.ok");
            return screen;
        }

        /// <summary>An inactive row with its label (where the translations have one) and value; returns the value text.</summary>
        private static Text StatRow(string name, Transform parent, string label)
        {
            GameObject row = Ui.Object(name, parent, false);
            // A null label means the row gets no Label text, only Value.
            if (label != null)
            {
                Ui.Text("Label", row.transform, label);
            }
            return Ui.Text("Value", row.transform, "0");
        }

        /// <summary>The in-game tutorial: inactive until CheckStart, one inactive scene per stage in Stage order.</summary>
        private static void BuildTutorial(Transform canvas)
        {
            IngameTutorialManager tutorial = Ui.Add<IngameTutorialManager>("Tutorial", canvas, false);
            var scenes = new List<GameObject>();
            // Enum.GetValues returns the stages sorted by their underlying values, so scenes[i] is
            // the object for the stage with the i-th smallest value, named after that stage.
            foreach (IngameTutorialManager.Stage stage in System.Enum.GetValues(typeof(IngameTutorialManager.Stage)))
            {
                scenes.Add(Ui.Image(stage.ToString(), tutorial.transform, false).gameObject);
            }
            // The array holds one entry per stage, in the order built above.
            tutorial.scenes = scenes.ToArray();
        }

        /// <summary>Shown from the load until SYNC_COMPLETED turns it off (UIManager.loadingIndicator); offers leaving after 7 s.</summary>
        private static GameObject BuildLoadingScreen(Transform canvas, string map, OverlayScreen overlay)
        {
            // The loading screen is created without the false argument the other screens get, and
            // its GameObject is what Build stores as UIManager.loadingIndicator.
            LoadingScreen loading = Ui.Add<LoadingScreen>("LoadingScreen", canvas);
            Ui.Image("Background", loading.transform);
            Ui.Text("Map", loading.transform, map);
            // The Leave button is created with null and false and leaves through
            // overlay.Quit(true).
            loading.leaveButton = Ui.Button("Leave", loading.transform, () => overlay.Quit(true), null, false).gameObject;
            return loading.gameObject;
        }
    }
}
