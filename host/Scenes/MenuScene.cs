// The host, standing in for the engine's scene file: the "Menu" scene built in code.
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using SimpleLocalization;
using TapjoyUnity.Internal;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The "Menu" scene: the header, the main panel (play, daily mission, community, settings), the
    /// dialogs, the character preview and MainMenu with everything it reaches; MenuShops adds the
    /// shops (with the three Swipes). Layout (the paths the typed commands and MenuShops use):
    /// <code>
    /// Main Camera                      Camera, AudioListener (ChestOpening.mainCamera)
    /// Content                          MainMenu.contentParent
    ///   Character/Skin Human/s&lt;id&gt;     MainMenu.humanSkin, one inactive child per skin
    ///   Character/Skin Zombie/s&lt;id&gt;    MainMenu.zombieSkin
    /// Loadout                          MainMenu.loadoutObject (the weapon showcase)
    /// TapjoyUnity                      TapjoyUnityInit
    /// Canvas                           MainMenu, Localizer
    ///   Header                         (ChestOpening.menuHeader) userName, Level/.., Currency0/1, Trophies, ChangeVolume
    ///   Main                           (ChestOpening.mainMenu) QuickJoin, DailyMission, Community, Settings, ...
    ///   Dialogs                        Loading, LevelUp, LoadingScreen, Error, Tutorial, MissionReactivate
    /// </code>
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// Order matters: BuildDialogs adds its Reactivate button to menu.dailyMissionClose, which
        /// BuildDailyMission sets, and BuildMenuSkins searches for objects that MenuShops.Build
        /// creates.
        /// </summary>
        public static void Build()
        {
            // The menu camera is tagged MainCamera and carries the scene's AudioListener.
            GameObject camera = Ui.Node("Main Camera", null);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();

            GameObject canvas = Ui.Object("Canvas", null);
            canvas.AddComponent<CanvasScaler>();
            // MainMenu lives on the canvas, and every builder below fills its fields.
            MainMenu menu = canvas.AddComponent<MainMenu>();
            Localizer localizer = canvas.AddComponent<Localizer>();

            // TapjoyUnityInit is put on its own root object, outside the canvas.
            Ui.Node("TapjoyUnity", null).AddComponent<TapjoyUnityInit>();

            // Characters are built first, and their objects are roots, not children of the canvas.
            BuildCharacters(menu);
            BuildHeader(canvas.transform, menu);
            Transform main = Ui.Object("Main", canvas.transform).transform;
            BuildPlay(main, menu);
            BuildDailyMission(main, menu);
            BuildCommunity(main, menu);
            BuildSettings(main, menu);
            BuildExtras(main, menu);

            Transform dialogs = Ui.Object("Dialogs", canvas.transform).transform;
            BuildDialogs(dialogs, menu);

            // The shops are added under the canvas before the skins button so that its lookups can
            // find them.
            MenuShops.Build(canvas.transform, menu);
            // The skins button is added to Main.
            BuildMenuSkins(main, canvas.transform);

            // The scene file lists every text holding a @key for the Localizer.
            foreach (Text text in canvas.GetComponentsInChildren<Text>(true))
            {
                // Only texts with an @ are registered, so the level info text created as
                // "menu.header.level.info" is not in the list.
                if (text.text.Contains("@"))
                {
                    localizer.buildReferences.Add(new Localizer.TextReference { text = text });
                }
            }
        }

        /// <summary>The character preview: one inactive child per skin id, MainMenu activates the stored ones.</summary>
        private static void BuildCharacters(MainMenu menu)
        {
            // Content and Loadout are scene roots outside the canvas.
            GameObject content = Ui.Node("Content", null);
            menu.contentParent = content;
            Transform character = Ui.Node("Character", content.transform).transform;
            menu.humanSkin = Ui.Node("Skin Human", character);
            menu.zombieSkin = Ui.Node("Skin Zombie", character);
            // Each call to SkinIds rereads and reparses content.json, so the file is read once per
            // kind here.
            foreach (string id in SkinIds("human"))
            {
                // Each skin is a child named by its id, with an Animator, created with false.
                Ui.Node(id, menu.humanSkin.transform, false).AddComponent<Animator>();
            }
            foreach (string id in SkinIds("zombie"))
            {
                Ui.Node(id, menu.zombieSkin.transform, false).AddComponent<Animator>();
            }
            menu.loadoutObject = Ui.Node("Loadout", null);
        }

        private static void BuildHeader(Transform canvas, MainMenu menu)
        {
            Transform header = Ui.Object("Header", canvas).transform;
            menu.userName = Ui.Text("userName", header);

            Transform level = Ui.Object("Level", header).transform;
            menu.userLevel = Ui.Text("userLevel", level, "1");
            // The EXP slider is passed 0 and 50.
            menu.userEXP = Ui.Slider("userEXP", level, 0f, 50f);
            menu.levelLoading = Ui.Object("levelLoading", level);
            GameObject info = Ui.Object("Info", level, false);
            Ui.Text("Text", info.transform, "menu.header.level.info");
            // ShowInfo receives the Info object it should show, and HideInfo (a child of Info)
            // hides it again through Ui.Show.
            Ui.Button("ShowInfo", level, () => menu.ShowInfo(info));
            Ui.Button("HideInfo", info.transform, Ui.Show(info, false));

            Transform currency0 = Ui.Object("Currency0", header).transform;
            Ui.Image("Icon", currency0);
            menu.tvCurrency0 = Ui.Text("tvCurrency0", currency0, "0");
            Transform currency1 = Ui.Object("Currency1", header).transform;
            Ui.Image("Icon", currency1);
            menu.tvCurrency1 = Ui.Text("tvCurrency1", currency1, "0");
            menu.currencyLoading = Ui.Object("currencyLoading", header);

            Transform trophies = Ui.Object("Trophies", header).transform;
            Ui.Image("Icon", trophies);
            menu.userTrophies = Ui.Text("userTrophies", trophies, "0");
            menu.trophiesLoading = Ui.Object("trophiesLoading", trophies);

            // The volume button's own Image is the one whose sprite is swapped.
            Button volume = Ui.Button("ChangeVolume", header, menu.ChangeVolume);
            menu.volumeIcon = volume.GetComponent<Image>();
            // Index 0 is "volume off" and index 1 is "volume on".
            menu.volumeIcons = new[] { Icon("volume off"), Icon("volume on") };
        }

        /// <summary>Quick match (Team Strike, locked below level 3) and the open-server indicators.</summary>
        private static void BuildPlay(Transform main, MainMenu menu)
        {
            Transform play = Ui.Object("Play", main).transform;
            // QuickJoin carries the quick_join label, and the lock overlay sits beside it in Play.
            Ui.Button("QuickJoin", play, menu.QuickJoin, "@menu.play.quick_join");
            menu.teamstrikeLock = Ui.Object("teamstrikeLock", play);
            Ui.Text("Text", menu.teamstrikeLock.transform, "@menu.play.locked");

            // MainMenu reads the player count from child index 2 of each indicator.
            menu.openServers = Indicator("openServers", play);
            menu.openTeamStrikeServer = Indicator("openTeamStrikeServer", play);
        }

        private static GameObject Indicator(string name, Transform parent)
        {
            // The child order Icon, Label, Count must be kept, because the count is read by index,
            // and Count is index 2.
            GameObject indicator = Ui.Object(name, parent, false);
            Ui.Image("Icon", indicator.transform);
            Ui.Text("Label", indicator.transform, "@menu.play.online");
            Ui.Text("Count", indicator.transform, "0");
            return indicator;
        }

        private static void BuildDailyMission(Transform main, MainMenu menu)
        {
            Transform mission = Ui.Object("DailyMission", main).transform;
            Ui.Text("Header", mission, "@menu.header.mission.header");
            // The slider is passed 0 and 25, and the label starts at 0/25 to match.
            menu.dailyMission = Ui.Slider("dailyMission", mission, 0f, 25f);
            menu.dailyMissionLabel = Ui.Text("dailyMissionLabel", mission, "0/25");
            menu.bCollectDailyMission = Ui.Button("CollectDailyMission", mission, menu.CollectDailyMission, "@menu.header.mission.collect", false).gameObject;
            menu.dailyMissionOpen = Ui.Object("dailyMissionOpen", mission);
            Ui.Text("Text", menu.dailyMissionOpen.transform, "@menu.header.mission.open");
            // MainMenu writes the countdown into child 0 of child 0.
            menu.dailyMissionClose = Ui.Object("dailyMissionClose", mission, false);
            // Timer is the first child and Text its first child; the Reactivate button added later
            // in BuildDialogs comes after Timer, so Timer stays child 0.
            Transform timer = Ui.Object("Timer", menu.dailyMissionClose.transform).transform;
            Ui.Text("Text", timer);
            menu.missionLoading = Ui.Object("missionLoading", mission);
        }

        /// <summary>Social links, each with its "new" badge (MainMenu.newSocialMedia in the order FACEBOOK, TWITTER, INSTAGRAM, SURVEY).</summary>
        private static void BuildCommunity(Transform main, MainMenu menu)
        {
            Transform community = Ui.Object("Community", main).transform;
            menu.newCommunity = Ui.Object("newCommunity", community, false);
            menu.newYouTube = Ui.Object("newYouTube", community, false);
            // The array holds each button's "new" badge, not the button, in the fixed order
            // Facebook, Twitter, Instagram, Survey.
            menu.newSocialMedia = new[]
            {
                SocialButton("OpenFacebook", community, menu.OpenFacebook),
                SocialButton("OpenTwitter", community, menu.OpenTwitter),
                SocialButton("OpenInstagram", community, menu.OpenInstagram),
                SocialButton("OpenSurvey", community, menu.OpenSurvey),
            };
        }

        private static GameObject SocialButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            Button button = Ui.Button(name, parent, onClick);
            // The badge is returned so the caller can store it, while the button itself is not
            // kept anywhere.
            return Ui.Object("new", button.transform, false);
        }

        private static void BuildSettings(Transform main, MainMenu menu)
        {
            Transform settings = Ui.Object("Settings", main).transform;
            Ui.Button("OpenTermsOfUse", settings, menu.OpenTermsOfUse, "@menu.settings.terms");
            Ui.Button("OpenPrivacyPolicy", settings, menu.OpenPrivacyPolicy, "@menu.settings.privacy");
        }

        /// <summary>The loadout badge, the kill statistics and the recording buttons.</summary>
        private static void BuildExtras(Transform main, MainMenu menu)
        {
            menu.loadoutNewMessage = Ui.Object("loadoutNewMessage", main, false);

            UserStats stats = Ui.Add<UserStats>("UserStats", main);
            stats.userStats = Ui.Text("Text", stats.transform);

            EveryplayManager everyplay = Ui.Add<EveryplayManager>("Everyplay", main);
            everyplay.everyplay = Ui.Button("ActionRecord", everyplay.transform, everyplay.ActionRecord, null, false).gameObject;
            everyplay.recordIcon = Ui.Image("recordIcon", everyplay.everyplay.transform).gameObject;
            everyplay.recordIcon.AddComponent<Animation>().enabled = false;
            everyplay.recordText = Ui.Text("recordText", everyplay.everyplay.transform, "@dialog.everyplay.record");
            everyplay.recordState = new Sprite[2];
            everyplay.showLatestRecord = Ui.Button("ShowLastRecordind", everyplay.transform, everyplay.ShowLastRecordind, null, false).gameObject;
            Ui.Button("ShowEveryplay", everyplay.transform, everyplay.ShowEveryplay);
        }

        private static void BuildDialogs(Transform dialogs, MainMenu menu)
        {
            menu.loading = Ui.Object("Loading", dialogs, false);

            // The tutorial is built first because LevelUp keeps a reference to it.
            TutorialManager tutorial = BuildTutorial(dialogs);
            menu.tutorial = tutorial;

            GameObject levelUpWindow = Ui.Window("LevelUp", dialogs);
            LevelUp levelUp = levelUpWindow.AddComponent<LevelUp>();
            levelUp.tutorial = tutorial;
            Ui.Text("Header", levelUpWindow.transform, "@dialog.levelup.header");
            levelUp.level = Ui.Text("level", levelUpWindow.transform);
            levelUp.gold = Ui.Text("gold", levelUpWindow.transform);
            levelUp.silver = Ui.Text("silver", levelUpWindow.transform);
            levelUp.newUnlock = Ui.Object("newUnlock", levelUpWindow.transform, false);
            Ui.Text("Text", levelUp.newUnlock.transform, "@dialog.levelup.unlock");
            levelUp.newWeapon = Ui.Image("newWeapon", levelUp.newUnlock.transform);
            Ui.Button("Close", levelUpWindow.transform, levelUp.Close, "@button.collect");
            levelUp.loading = Ui.Object("loading", levelUpWindow.transform, false);
            menu.levelUp = levelUp;
            // levelUpValue and LevelUp.level are the same Text object, so a write through either
            // is seen by both.
            menu.levelUpValue = levelUp.level;

            LoadingManager loadingManager = Ui.Add<LoadingManager>("LoadingScreen", dialogs, false);
            loadingManager.background = Ui.Image("background", loadingManager.transform);
            loadingManager.header = Ui.Text("header", loadingManager.transform);
            loadingManager.subheader = Ui.Text("subheader", loadingManager.transform);
            loadingManager.tip = Ui.Text("tip", loadingManager.transform);
            // One background per map, indexed by the map id.
            loadingManager.images = new Sprite[MapManager.GetCount()];
            menu.loadingManager = loadingManager;

            ErrorHandler error = Ui.Add<ErrorHandler>("Error", dialogs, false);
            error.errorDialog = Ui.Object("errorDialog", error.transform, false);
            Ui.Text("Header", error.errorDialog.transform, "@dialog.error.header");
            error.message = Ui.Text("message", error.errorDialog.transform);
            // Both Close buttons pass the whole Error object to Ui.Show, not just the dialog they
            // sit in.
            Ui.Button("Close", error.errorDialog.transform, Ui.Show(error.gameObject, false), "@button.ok");
            error.maintenaceDialog = Ui.Object("maintenaceDialog", error.transform, false);
            Ui.Text("Header", error.maintenaceDialog.transform, "@dialog.maintenance.header");
            Ui.Text("message", error.maintenaceDialog.transform, "@dialog.maintenance.content");
            Ui.Button("Close", error.maintenaceDialog.transform, Ui.Show(error.gameObject, false), "@button.ok");
            menu.errorHandler = error;

            // The closed daily mission offers a video ad that reactivates it.
            GameObject reactivateWindow = Ui.Window("MissionReactivate", dialogs);
            DailyMissionReactivate reactivate = reactivateWindow.AddComponent<DailyMissionReactivate>();
            Ui.Text("Header", reactivateWindow.transform, "@dialog.mission.reactivate");
            reactivate.button = Ui.Button("ShowVideoAd", reactivateWindow.transform, reactivate.ShowVideoAd, "@button.watch").gameObject;
            reactivate.loading = Ui.Object("loading", reactivateWindow.transform, false);
            Ui.Button("Close", reactivateWindow.transform, reactivate.Close, "@button.back");
            // The Reactivate button is added inside the closed-mission panel, so reactivation is
            // offered from there.
            Ui.Button("Reactivate", menu.dailyMissionClose.transform, reactivate.Show);
        }

        /// <summary>One panel per level that has one (panels[level - 1]): levels 1, 3 and 5, each with a Close button.</summary>
        private static TutorialManager BuildTutorial(Transform dialogs)
        {
            TutorialManager tutorial = Ui.Add<TutorialManager>("Tutorial", dialogs, false);
            // With five slots and only levels 1, 3 and 5 filled, panels[1] and panels[3] stay
            // null, so levels 2 and 4 have no panel.
            tutorial.panels = new GameObject[5];
            foreach (int level in new[] { 1, 3, 5 })
            {
                GameObject panel = Ui.Object("Level" + level, tutorial.transform, false);
                Ui.Text("Text", panel.transform, "@tutorial.menu.level" + level);
                Ui.Button("Close", panel.transform, tutorial.Close, "@button.ok");
                // A level maps to index level - 1, so level 5 goes to panels[4].
                tutorial.panels[level - 1] = panel;
            }
            return tutorial;
        }

        /// <summary>Tapping the character opens the skins tab of the extra shop (its buttons are made by MenuShops).</summary>
        private static void BuildMenuSkins(Transform main, Transform canvas)
        {
            // The button is created with no action; its listener is added after MenuSkins exists.
            Button button = Ui.Button("GoToCharacter", main, null);
            MenuSkins skins = button.gameObject.AddComponent<MenuSkins>();
            button.onClick.AddListener(skins.GoToCharacter);
            // The true argument searches inactive objects as well; the result is null if MenuShops
            // made no ExtraShopManager.
            skins.shop = canvas.GetComponentInChildren<ExtraShopManager>(true);
            // The ?. leaves the field null when no object named bExtraShop is found, instead of
            // throwing.
            skins.bExtraShop = Ui.FindDeep(canvas, "bExtraShop")?.GetComponent<Button>();
            skins.bSkins = Ui.FindDeep(canvas, "bSkins")?.GetComponent<Button>();
        }

        /// <summary>A named stand-in for missing art, so that the sprite a script swaps in can be told apart.</summary>
        private static Sprite Icon(string name)
        {
            // Each call makes its own 1×1 texture, so every sprite is distinct and only its name
            // tells the sprites apart; the pivot is at the bottom-left corner.
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        /// <summary>The ids of the skins of one kind ("human", "zombie") in the content file.</summary>
        public static List<string> SkinIds(string kind)
        {
            var ids = new List<string>();
            // The skins node is read as an object keyed by skin id, and entries whose kind does
            // not match exactly are skipped.
            foreach (KeyValuePair<string, JSONNode> skin in Content()["skins"].AsObject)
            {
                if (skin.Value["kind"].Value == kind)
                {
                    // Dashes in the key become dots, for example a key "hero-1" gives the id
                    // "hero.1".
                    ids.Add(skin.Key.Replace("-", "."));
                }
            }
            return ids;
        }

        /// <summary>The backend's content file (weapons, skins, chests, accessories, extensions), linked into the host's output.</summary>
        public static JSONNode Content()
        {
            // The file is read from the application's base directory on every call; a missing file
            // makes File.ReadAllText throw.
            return JSON.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "content.json")));
        }
    }
}
