// The host, standing in for the engine's scene file: the shop part of the "Menu" scene built in code.
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The shop part of the "Menu" scene: the loadout with its weapon showcase, the extensions, the extra
    /// shop (accessories, human and zombie skins), the chest shop and the chest opening, the gold store,
    /// friend invites, the video space, trophies and their dialogs. Ids come from the content file.
    /// Layout (the paths the typed commands use):
    /// <code>
    /// Canvas/Main/Shops                bLoadout, chestMenu, bExtraShop, iap, bFriendInvite, bYouTubeSpace, bTrophies
    /// Canvas/Loadout                   LoadoutManager, Swipe, Categories/.., Grenades (GrenadeManager)
    /// Canvas/Extensions                ExtensionsMenu, List/&lt;extension id&gt; (tap buys or equips, Details)
    /// Canvas/Extra Shop                Swipe, Tabs/bAccessories, bSkins, bZombieSkins
    /// Canvas/Extra Shop Manager        ExtraShopManager (always on)
    /// Canvas/Main/Chest Shop           ChestShopManager, Swipe (under Main, which the chest opening hides)
    /// Canvas/IAP                       Purchaser (the gold store)
    /// Canvas/Friend Invite             FriendInvite
    /// Canvas/YouTube Space             YouTubeSpace
    /// Canvas/Trophies                  Trophies
    /// Canvas/Chest Opening             ChestOpening, Chest Reward (ChestReward)
    /// Canvas/Shop Dialogs              BuymentRequest, ShopAdvise, WeaponDetails, WeaponTest, ExtensionDetails,
    ///                                  ChestDetails, SeasonReward, IapConfirmation
    /// Loadout/Weapons/Category&lt;n&gt;/w&lt;id&gt;  the showcase (MainMenu.loadoutObject): Body/Mag and extension parts
    /// Loadout/Extension Weapons/w&lt;id&gt;   the weapons the extensions page shows
    /// Extra Shop Items/Items/..        Accessories, Human Skins, Zombie Skins
    /// Chest Shop Items/c&lt;id&gt;           the chest carousel
    /// Chest Camera                     ChestCamera, ChestCameraClips
    /// Chest Opening Scene/Chests/c&lt;n&gt;  the chest being opened, Ground Splash
    /// </code>
    /// The Swipes under the three carousel shops are made here, as the dialogs refer to them.
    /// </summary>
    public static class MenuShops
    {
        /// <summary>Step along z between the items of each carousel, as the managers move their parents.</summary>
        private const float LoadoutStep = 5f, ChestStep = 4f;
        private static readonly float[] ExtraSteps = { 3f, 4f, 4f };

        /// <summary>Referral reward slots of the friend invite page (the backend's settings list three).</summary>
        private const int ReferralRewardSlots = 3;

        /// <summary>A page of the menu: a panel and the world objects shown with it.</summary>
        private sealed class Page
        {
            public GameObject panel, world;
        }

        private sealed class Context
        {
            public JSONNode content;
            public MainMenu menu;
            public Transform canvas, dialogs, openButtons;
            public List<Page> pages = new List<Page>();
            public GameObject shopAdvise;
            public BuymentRequest buyment;
            public Button iap;
            public Swipe swipeLoadout, swipeChests, swipeExtra;
        }

        public static void Build(Transform canvas, MainMenu menu)
        {
            var c = new Context
            {
                content = MenuScene.Content() ?? new JSONObject(),
                menu = menu,
                canvas = canvas,
            };
            c.openButtons = Ui.Object("Shops", canvas.Find("Main")).transform;
            c.dialogs = Ui.Object("Shop Dialogs", canvas).transform;
            c.buyment = Ui.Window("BuymentRequest", c.dialogs).AddComponent<BuymentRequest>();
            c.shopAdvise = Ui.Window("ShopAdvise", c.dialogs);

            BuildStore(c);
            BuildLoadout(c);
            BuildExtraShop(c);
            BuildChests(c);
            BuildFriendInvite(c);
            BuildYouTubeSpace(c);
            BuildTrophies(c);
            BuildBuymentRequest(c);

            Ui.Button("GoToIAP", c.shopAdvise.transform, () =>
            {
                c.iap.onClick.Invoke();
                c.shopAdvise.SetActive(false);
            });
            Ui.Button("Close", c.shopAdvise.transform, Ui.Show(c.shopAdvise, false), "@button.back");
        }

        /// <summary>The gold store, opened by "iap".</summary>
        private static void BuildStore(Context c)
        {
            Page page = NewPage(c, "IAP", null);
            Transform panel = page.panel.transform;
            Purchaser purchaser = page.panel.AddComponent<Purchaser>();
            c.iap = Ui.Button("iap", c.openButtons, () =>
            {
                Open(c, page)();
                c.menu.TrackShopOpen("iap");
            });

            Button starter = Ui.Button("bStarterPackage", panel, () => purchaser.BuyGold("starter"));
            purchaser.bStarterPackage = starter;
            purchaser.starterPackagePrice = Ui.Text("Price", starter.transform);
            purchaser.broughtStarter = Ui.Object("broughtStarter", starter.transform, false);
            purchaser.smallGoldPrice = GoldProduct(panel, "bSmallGold", purchaser, "small");
            purchaser.mediumGoldPrice = GoldProduct(panel, "bMediumGold", purchaser, "medium");
            purchaser.bigGoldPrice = GoldProduct(panel, "bBigGold", purchaser, "big");
            purchaser.giantGoldPrice = GoldProduct(panel, "bGiantGold", purchaser, "giant");
            purchaser.royaleGoldPrice = GoldProduct(panel, "bRoyaleGold", purchaser, "royale");
            purchaser.epicGoldPrice = GoldProduct(panel, "bEpicGold", purchaser, "epic");
            Ui.Button("RestorePurchases", panel, purchaser.RestorePurchases);
            BackButton(c, page, null);

            GameObject confirmation = Ui.Window("IapConfirmation", c.dialogs);
            purchaser.iapConfirmation = confirmation;
            purchaser.iapConfirmationText = Ui.Text("Text", confirmation.transform);
            Ui.Button("Close", confirmation.transform, confirmation.GetComponent<WindowManager>().Close, "@button.ok");
        }

        private static Text GoldProduct(Transform panel, string name, Purchaser purchaser, string size)
        {
            Button button = Ui.Button(name, panel, () => purchaser.BuyGold(size));
            return Ui.Text("Price", button.transform);
        }

        /// <summary>The loadout, its weapon showcase and dialogs, the extensions page and the grenades.</summary>
        private static void BuildLoadout(Context c)
        {
            GameObject showcase = c.menu.loadoutObject;
            Page page = NewPage(c, "Loadout", showcase);
            Transform panel = page.panel.transform;
            LoadoutManager loadout = page.panel.AddComponent<LoadoutManager>();
            c.swipeLoadout = Ui.Add<Swipe>("Swipe", panel);
            c.swipeLoadout.loadoutManager = loadout;
            Ui.Button("bLoadout", c.openButtons, Open(c, page));

            // The showcase: one child per category (the loadout tab), one weapon per content weapon.
            string[] extensions = Ids(c.content["extensions"]).ToArray();
            Transform weapons = Ui.Node("Weapons", showcase.transform).transform;
            loadout.objectParent = weapons.gameObject;
            for (int category = 0; category < 6; category++)
            {
                Transform parent = Ui.Node("Category" + category, weapons, false).transform;
                List<string> ids = Ids(c.content["weapons"], w => w["category"].AsInt == category, "level");
                for (int i = 0; i < ids.Count; i++)
                {
                    GameObject weapon = Weapon(ids[i], parent, extensions);
                    weapon.transform.localPosition = new Vector3(0f, 0f, i * LoadoutStep);
                    weapon.GetComponent<Animator>().enabled = i == 0;
                }
            }
            loadout.darkMaterial = new Material(Shader.Find("Mobile/Diffuse")) { name = "Dark" };
            loadout.colorFlash = Ui.Node("Color Flash", showcase.transform, false);
            loadout.colorFlash.AddComponent<SpriteRenderer>();
            loadout.upgradeExplosion = Ui.Node("Upgrade Explosion", showcase.transform).AddComponent<ParticleSystem>();
            loadout.upgradeSound = Ui.Node("Upgrade Sound", showcase.transform).AddComponent<AudioSource>();
            loadout.currencyIcons = new Sprite[2];

            Transform info = Ui.Object("Info", panel).transform;
            loadout.tvName = Ui.Text("tvName", info);
            loadout.tvLevel = Ui.Text("tvLevel", info);
            loadout.tvLevel.gameObject.AddComponent<Animation>();
            loadout.tvRarity = Ui.Text("tvRarity", info);
            loadout.tvDamage = Ui.Text("tvDamage", info);
            loadout.tvFireRate = Ui.Text("tvFireRate", info);
            loadout.tvAccuracy = Ui.Text("tvAccuracy", info);
            loadout.neededLevel = Ui.Text("neededLevel", info);

            loadout.bEquipImage = Ui.Button("bEquip", panel, loadout.Equip, "@button.equip").GetComponent<Image>();
            loadout.bBuy = PriceButton("bBuy", panel, loadout.BuyWeapon, "@dialog.buy.header.purchase");
            loadout.bUpgrade = PriceButton("bUpgrade", panel, loadout.UpgradeWeapon, "@dialog.buy.header.upgrade");
            Ui.Text("Effect", loadout.bUpgrade.transform);
            loadout.bTest = Ui.Button("bTest", panel, loadout.TestWeapon, "@button.watch", false).gameObject;
            loadout.bGoToIAP = Ui.Button("bGoToIAP", panel, loadout.GoToIAP, null, false).gameObject;
            loadout.bExtension = Ui.Button("bExtension", panel, loadout.ShowExtensions).gameObject;
            Ui.Button("bDetails", panel, loadout.ShowWeaponDetails);
            loadout.locked = Ui.Object("locked", panel, false);
            Ui.Text("Text", loadout.locked.transform);
            loadout.iap = c.iap;

            // Tabs: buttonActives[0] is the row of the four main categories, [type + 1] marks the open tab.
            Transform categories = Ui.Object("Categories", panel).transform;
            Ui.Button("bMain", categories, () => loadout.ChangeObjectType(0));
            GameObject mainTypes = Ui.Object("MainTypes", categories);
            loadout.buttonActives = new GameObject[7];
            loadout.buttonActives[0] = mainTypes;
            for (int type = 0; type < 6; type++)
            {
                int t = type;
                Button tab = Ui.Button("bType" + t, t < 4 ? mainTypes.transform : categories, () => loadout.ChangeObjectType(t));
                loadout.buttonActives[t + 1] = Ui.Object("Active", tab.transform, false);
            }

            loadout.loading = c.menu.loading;
            loadout.shopAdvise = c.shopAdvise;
            loadout.buymentRequest = c.buyment;
            BackButton(c, page, loadout.Back);

            GameObject detailsWindow = Ui.Window("WeaponDetails", c.dialogs);
            WeaponDetails details = detailsWindow.AddComponent<WeaponDetails>();
            details.header = Ui.Text("header", detailsWindow.transform);
            details.messageLeft = Ui.Text("messageLeft", detailsWindow.transform);
            details.messageRight = Ui.Text("messageRight", detailsWindow.transform);
            details.dps = Ui.Text("dps", detailsWindow.transform);
            details.swipe = c.swipeLoadout;
            Ui.Button("Close", detailsWindow.transform, () =>
            {
                details.swipe.enabled = true;
                detailsWindow.GetComponent<WindowManager>().Close();
            }, "@button.back");
            loadout.weaponDetails = details;

            GameObject testWindow = Ui.Window("WeaponTest", c.dialogs);
            WeaponTest test = testWindow.AddComponent<WeaponTest>();
            test.icon = Ui.Image("icon", testWindow.transform);
            test.swipe = c.swipeLoadout;
            test.loading = c.menu.loading;
            Ui.Button("ShowVideoAd", testWindow.transform, test.ShowVideoAd, "@button.watch");
            Ui.Button("Close", testWindow.transform, () =>
            {
                test.Close();
                testWindow.GetComponent<WindowManager>().Close();
            }, "@button.back");
            loadout.weaponTest = test;

            loadout.extensionsMenu = BuildExtensions(c, showcase.transform, extensions);
            // Back from the extensions shows the equipped ones on the showcase weapon.
            loadout.extensionsMenu.transform.Find("Back").GetComponent<Button>().onClick.AddListener(loadout.UpdateUI);
            BuildGrenades(c, panel);
        }

        /// <summary>A showcase weapon: an Animator, the Body with its Mag, and one hidden part per extension.</summary>
        private static GameObject Weapon(string id, Transform parent, string[] extensions)
        {
            GameObject weapon = Ui.Node(id, parent);
            weapon.AddComponent<Animator>();
            GameObject body = Part("Body", weapon.transform, true);
            Part("Mag", body.transform, true);
            foreach (string extension in extensions)
            {
                Part(extension, weapon.transform, false);
            }
            return weapon;
        }

        private static GameObject Part(string name, Transform parent, bool active)
        {
            GameObject part = Ui.Node(name, parent, active);
            part.AddComponent<MeshRenderer>();
            return part;
        }

        private static ExtensionsMenu BuildExtensions(Context c, Transform showcase, string[] extensions)
        {
            GameObject panel = Ui.Object("Extensions", c.canvas, false);
            ExtensionsMenu menu = panel.AddComponent<ExtensionsMenu>();
            Transform weapons = Ui.Node("Extension Weapons", showcase).transform;
            foreach (string id in Ids(c.content["weapons"]))
            {
                Weapon(id, weapons, extensions).SetActive(false);
            }
            menu.weaponParent = weapons.gameObject;
            menu.tvNames = Ui.Text("tvNames", panel.transform);
            menu.currencyIcons = new Sprite[2];
            menu.shopAdvise = c.shopAdvise;
            menu.buymentRequest = c.buyment;

            // One slot per extension: 0 the owned/equipped badge, 1 the price tag (icon, then text).
            GameObject list = Ui.Object("List", panel.transform);
            menu.extensionParent = list;
            foreach (string id in extensions)
            {
                Button slot = Ui.Button(id, list.transform, null);
                GameObject slotObject = slot.gameObject;
                slot.onClick.AddListener(() => menu.BuyExtensions(slotObject));
                Ui.Image("Badge", slot.transform, false);
                Transform price = Ui.Object("Price", slot.transform).transform;
                Ui.Image("Currency", price);
                Ui.Text("Value", price);
                Ui.Button("Details", slot.transform, () => menu.OpenDetails(slotObject));
            }
            Ui.Button("Back", panel.transform, () =>
            {
                menu.Back();
                panel.SetActive(false);
            }, "@button.back");

            GameObject window = Ui.Window("ExtensionDetails", c.dialogs);
            ExtensionDetails details = window.AddComponent<ExtensionDetails>();
            details.extensionsMenu = menu;
            details.header = Ui.Text("header", window.transform);
            details.description = Ui.Text("description", window.transform);
            details.icon = Ui.Image("icon", window.transform);
            details.buy = PriceButton("buy", window.transform, details.Action, "@dialog.buy.header.purchase");
            details.equip = OpenButton("equip", window.transform, details.Action);
            details.currencyIcons = new Sprite[2];
            Ui.Button("Close", window.transform, window.GetComponent<WindowManager>().Close, "@button.back");
            menu.extensionDetails = details;
            return menu;
        }

        /// <summary>Three grenade slots: 0 frame, 1 icon, 2 the buy marker (shown on the first empty slot).</summary>
        private static void BuildGrenades(Context c, Transform panel)
        {
            GrenadeManager grenades = Ui.Add<GrenadeManager>("Grenades", panel);
            int price = c.content["grenade"]["price"].AsInt;
            grenades.grenades = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject slot = Ui.Image("Grenade" + i, grenades.transform).gameObject;
                Ui.Image("Frame", slot.transform);
                Ui.Image("Icon", slot.transform);
                Ui.Button("Buy", slot.transform, () => grenades.BuyGrenade(price), null, false);
                grenades.grenades[i] = slot;
            }
            grenades.loading = c.menu.loading;
            grenades.shopAdvise = c.shopAdvise;
            grenades.buymentRequest = c.buyment;
        }

        /// <summary>Accessories, human and zombie skins; bExtraShop opens it, bSkins is its skins tab.</summary>
        private static void BuildExtraShop(Context c)
        {
            GameObject world = Ui.Node("Extra Shop Items", null, false);
            Page page = NewPage(c, "Extra Shop", world);
            Transform panel = page.panel.transform;
            // The manager is on from the start, so its Start (first tab, jump to the equipped item) has run
            // before MenuSkins opens the skins tab; opening the page refreshes it in place of its OnEnable.
            ExtraShopManager shop = Ui.Add<ExtraShopManager>("Extra Shop Manager", c.canvas);
            c.swipeExtra = Ui.Add<Swipe>("Swipe", panel);
            c.swipeExtra.extraManager = shop;
            UnityAction open = Open(c, page);
            Ui.Button("bExtraShop", c.openButtons, () =>
            {
                open();
                shop.UpdateUI();
            });

            Transform items = Ui.Node("Items", world.transform).transform;
            shop.objectParent = items.gameObject;
            Carousel(Ui.Node("Accessories", items, false).transform, Ids(c.content["accessories"], null, "rarity"), ExtraSteps[0]);
            Carousel(Ui.Node("Human Skins", items, false).transform, SkinIds(c, "human"), ExtraSteps[1]);
            Carousel(Ui.Node("Zombie Skins", items, false).transform, SkinIds(c, "zombie"), ExtraSteps[2]);
            shop.colorFlash = Ui.Node("Color Flash", world.transform, false);
            shop.colorFlash.AddComponent<SpriteRenderer>();
            shop.currencyIcons = new Sprite[2];
            shop.iap = c.iap;

            Transform tabs = Ui.Object("Tabs", panel).transform;
            Ui.Button("bAccessories", tabs, () => shop.ChangeObjectType(0));
            Ui.Button("bSkins", tabs, () => shop.ChangeObjectType(1));
            Ui.Button("bZombieSkins", tabs, () => shop.ChangeObjectType(2));

            shop.tvName = Ui.Text("tvName", panel);
            shop.tvRarity = Ui.Text("tvRarity", panel);
            shop.bBuy = PriceButton("bBuy", panel, shop.BuyExtra, "@dialog.buy.header.purchase");
            shop.bEquip = Ui.Button("bEquip", panel, shop.Equip, "@button.equip").gameObject;
            shop.bGoToIAP = Ui.Button("bGoToIAP", panel, shop.GoToIAP, null, false).gameObject;
            shop.infoBox = Ui.Object("infoBox", panel);
            shop.infoBox.AddComponent<Animation>();
            shop.infoText = Ui.Text("infoText", shop.infoBox.transform);
            shop.shopAdvise = c.shopAdvise;
            shop.buymentRequest = c.buyment;
            BackButton(c, page, null);
        }

        private static List<string> SkinIds(Context c, string kind)
        {
            return Ids(c.content["skins"], s => s["kind"].Value == kind, "value").Select(id => id.Replace("-", ".")).ToList();
        }

        /// <summary>Carousel items with an Animator, one step apart along z; only the first animates.</summary>
        private static void Carousel(Transform parent, List<string> ids, float step)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                GameObject item = Ui.Node(ids[i], parent);
                item.transform.localPosition = new Vector3(0f, 0f, i * step);
                item.AddComponent<Animator>().enabled = i == 0;
            }
        }

        /// <summary>The chest shop, its details, the chest opening with its camera and reward, and the season reward.</summary>
        private static void BuildChests(Context c)
        {
            GameObject world = Ui.Node("Chest Shop Items", null, false);
            Page page = NewPage(c, "Chest Shop", world);
            // Hidden with Main while a chest opens; shown again, it counts the chests left.
            page.panel.transform.SetParent(c.canvas.Find("Main"), false);
            Transform panel = page.panel.transform;
            ChestShopManager shop = page.panel.AddComponent<ChestShopManager>();
            c.swipeChests = Ui.Add<Swipe>("Swipe", panel);
            c.swipeChests.chestManager = shop;
            Button chestMenu = Ui.Button("chestMenu", c.openButtons, Open(c, page));

            List<string> chests = Ids(c.content["chests"]);
            Carousel(world.transform, chests, ChestStep);
            shop.objectParent = world;
            shop.tvName = Ui.Text("tvName", panel);
            shop.tvRarity = Ui.Text("tvRarity", panel);
            shop.bOpen = OpenButton("bOpen", panel, shop.OpenChest);
            Ui.Button("bDetails", panel, shop.ShowChestDetails);
            BackButton(c, page, null);

            ChestOpening opening = BuildChestOpening(c, chests);
            shop.chestOpening = opening;
            c.menu.chestOpening = opening;

            GameObject window = Ui.Window("ChestDetails", c.dialogs);
            ChestDetails details = window.AddComponent<ChestDetails>();
            details.swipe = c.swipeChests;
            details.chestOpening = opening;
            details.chestShopManager = shop;
            details.header = Ui.Text("header", window.transform);
            details.chestIcon = Ui.Image("chestIcon", window.transform);
            // One preview per reward path, named by the path without its slashes.
            details.parent = Ui.Object("Rewards", window.transform);
            IEnumerable<string> paths = chests.SelectMany(id => c.content["chests"][id]["rewards"].AsObject.Children)
                .Select(reward => reward["path"].Value.Replace("/", string.Empty)).Distinct();
            foreach (string path in paths)
            {
                Ui.Image(path, details.parent.transform, false);
            }
            details.currencyIcons = new Sprite[2];
            details.bBuy = PriceButton("bBuy", window.transform, details.BuyChest, "@dialog.buy.header.purchase");
            details.bUse = OpenButton("bUse", window.transform, details.OpenChest);
            details.shopAdvise = c.shopAdvise;
            details.buymentRequest = c.buyment;
            Ui.Button("Close", window.transform, () =>
            {
                details.swipe.enabled = true;
                window.GetComponent<WindowManager>().Close();
            }, "@button.back");
            shop.chestDetails = details;

            GameObject seasonWindow = Ui.Window("SeasonReward", c.dialogs);
            SeasonReward season = seasonWindow.AddComponent<SeasonReward>();
            season.count = Ui.Text("count", seasonWindow.transform);
            season.chestMenu = chestMenu;
            season.chestOpening = opening;
            Ui.Button("OpenChests", seasonWindow.transform, () =>
            {
                season.OpenChests();
                seasonWindow.GetComponent<WindowManager>().Close();
            });
            Ui.Button("Close", seasonWindow.transform, seasonWindow.GetComponent<WindowManager>().Close, "@button.back");
            c.menu.seasonReward = season;
        }

        /// <summary>
        /// ChestOpening swaps the main camera and menu for the chest camera, whose clips call back through
        /// ChestCamera; its chests are the children c0, c1, .. by index.
        /// </summary>
        private static ChestOpening BuildChestOpening(Context c, List<string> chests)
        {
            GameObject panel = Ui.Object("Chest Opening", c.canvas, false);
            ChestOpening opening = panel.AddComponent<ChestOpening>();
            opening.mainCamera = GameObject.Find("Main Camera");
            opening.mainMenu = c.canvas.Find("Main").gameObject;
            opening.menuHeader = c.canvas.Find("Header").gameObject;

            GameObject camera = Ui.Node("Chest Camera", null, false);
            camera.AddComponent<Camera>();
            camera.AddComponent<Animator>();
            camera.AddComponent<ChestCamera>().chestOpening = opening;
            camera.AddComponent<ChestCameraClips>();
            opening.chestCamera = camera;

            Transform scene = Ui.Node("Chest Opening Scene", null).transform;
            Transform models = Ui.Node("Chests", scene).transform;
            int count = chests.Count == 0 ? 0 : chests.Max(MenuUtil.GetIndex) + 1;
            for (int i = 0; i < count; i++)
            {
                Ui.Node("c" + i, models, false).AddComponent<Animator>();
            }
            opening.parent = models.gameObject;
            opening.groundSplash = Ui.Node("Ground Splash", scene, false);

            GameObject rewardPanel = Ui.Object("Chest Reward", panel.transform, false);
            ChestReward reward = rewardPanel.AddComponent<ChestReward>();
            reward.chestOpening = opening;
            reward.icon = Ui.Image("icon", rewardPanel.transform);
            reward.value = Ui.Text("value", rewardPanel.transform);
            reward.unlockStatus = Ui.Image("unlockStatus", rewardPanel.transform);
            reward.jackpotBackground = Ui.Object("jackpotBackground", rewardPanel.transform, false);
            reward.jackpotText = Ui.Object("jackpotText", rewardPanel.transform, false);
            reward.bOpenAnother = OpenButton("bOpenAnother", rewardPanel.transform, () =>
            {
                rewardPanel.SetActive(false);
                opening.OpenAnotherChest();
            });
            reward.bGreat = Ui.Button("bGreat", rewardPanel.transform, () =>
            {
                reward.Close();
                rewardPanel.SetActive(false);
            }, "@button.ok", false).gameObject;
            opening.chestReward = reward;
            return opening;
        }

        /// <summary>Referral rewards and the invited friends (a friend row per answer, from the template).</summary>
        private static void BuildFriendInvite(Context c)
        {
            Page page = NewPage(c, "Friend Invite", null);
            Transform panel = page.panel.transform;
            FriendInvite invite = page.panel.AddComponent<FriendInvite>();
            Ui.Button("bFriendInvite", c.openButtons, Open(c, page));

            invite.description = Ui.Text("description", panel);
            Transform rewards = Ui.Object("Rewards", panel).transform;
            invite.rewards = new GameObject[ReferralRewardSlots];
            for (int i = 0; i < ReferralRewardSlots; i++)
            {
                Text level = Ui.Text("Reward" + i, rewards);
                Image icon = Ui.Image("Icon", level.transform);
                Ui.Text("Value", icon.transform);
                invite.rewards[i] = level.gameObject;
            }
            invite.list = Ui.Object("List", panel);
            invite.localLoading = Ui.Object("localLoading", panel);
            invite.loading = c.menu.loading;
            invite.recommention = Ui.Object("recommention", panel, false);
            Ui.Button("InviteFriends", panel, invite.InviteFriends);
            BackButton(c, page, null);

            // The friend row: 0 name, 1 level bar (2: its text), 2 the reward panel to collect (named by the
            // friend's id when shown; 2: the reward list with its template), 3 the top-level marker.
            GameObject friend = Ui.Object("Friend", Prefabs(panel), false);
            Ui.Text("Name", friend.transform);
            Slider bar = Ui.Slider("Level", friend.transform, 0f, 15f);
            Ui.Image("Background", bar.transform);
            Ui.Image("Fill", bar.transform);
            Ui.Text("Value", bar.transform);
            Button collect = Ui.Button("Reward", friend.transform, null, null, false);
            CallWith(collect, invite, "CollectReward", collect.gameObject);
            Ui.Text("Text", collect.transform, "@button.collect");
            Ui.Image("Icon", collect.transform);
            Transform list = Ui.Object("Rewards", collect.transform).transform;
            Ui.Text("Value", Ui.Image("Reward", list).transform);
            Ui.Object("Max", friend.transform, false);
            invite.friend = friend;
        }

        /// <summary>The video grid: one entry per video from the template (1: thumbnail holder, 2 title, 3 statistics).</summary>
        private static void BuildYouTubeSpace(Context c)
        {
            Page page = NewPage(c, "YouTube Space", null);
            Transform panel = page.panel.transform;
            YouTubeSpace space = page.panel.AddComponent<YouTubeSpace>();
            Ui.Button("bYouTubeSpace", c.openButtons, Open(c, page));

            space.gridParent = Ui.Object("Grid", panel);
            space.loading = Ui.Object("loading", panel);
            space.newCommunity = c.menu.newCommunity;
            space.newYouTube = c.menu.newYouTube;
            Ui.Button("OpenOwnYouTube", panel, space.OpenOwnYouTube);
            BackButton(c, page, null);

            GameObject video = Ui.Object("Video", Prefabs(panel), false);
            CallWith(video.AddComponent<Button>(), space, "OpenVideo", video);
            Ui.Image("Background", video.transform);
            Ui.Image("Image", Ui.Object("Thumbnail", video.transform).transform);
            Ui.Text("Title", video.transform);
            Ui.Text("Statistics", video.transform);
            space.videoPrefab = video;
        }

        /// <summary>Own trophies and the leaderboard (a row per entry from the template: 1 name, 2 value).</summary>
        private static void BuildTrophies(Context c)
        {
            Page page = NewPage(c, "Trophies", null);
            Transform panel = page.panel.transform;
            Trophies trophies = page.panel.AddComponent<Trophies>();
            Ui.Button("bTrophies", c.openButtons, Open(c, page));

            trophies.trophies = Ui.Text("trophies", panel);
            trophies.seasonHeader = Ui.Text("seasonHeader", panel);
            trophies.chestCount = Ui.Text("chestCount", panel);
            trophies.loading = Ui.Object("loading", panel);
            trophies.parent = Ui.Object("Leaderboard", panel);
            BackButton(c, page, null);

            // Trophies does not activate its copies, so the template is active under the inactive holder.
            GameObject item = Ui.Image("Item", Prefabs(panel)).gameObject;
            Ui.Image("Icon", item.transform);
            Ui.Text("Name", item.transform);
            Ui.Text("Value", item.transform);
            trophies.item = item;
        }

        private static void BuildBuymentRequest(Context c)
        {
            BuymentRequest buyment = c.buyment;
            Transform window = buyment.transform;
            buyment.header = Ui.Text("header", window);
            buyment.message = Ui.Text("message", window);
            buyment.icon = Ui.Image("icon", window);
            buyment.icons = new Sprite[2];
            Button buy = Ui.Button("Buy", window, buyment.Buy);
            buyment.currency = Ui.Image("currency", buy.transform);
            buyment.button = Ui.Text("price", buy.transform);
            buyment.buttonObject = buy.gameObject;
            Ui.Button("Back", window, () =>
            {
                buyment.Back();
                buyment.GetComponent<WindowManager>().Close();
            }, "@button.back");
            buyment.swipeLoadout = c.swipeLoadout;
            buyment.swipeChests = c.swipeChests;
            buyment.swipeExtra = c.swipeExtra;
        }

        /// <summary>A button whose child 2 holds the price: 0 its text, 1 the currency icon (0 icon, 1 label).</summary>
        private static GameObject PriceButton(string name, Transform parent, UnityAction onClick, string label)
        {
            Button button = Ui.Button(name, parent, onClick);
            Ui.Image("Icon", button.transform);
            Ui.Text("Text", button.transform, label);
            Transform price = Ui.Object("Price", button.transform).transform;
            Ui.Text("Value", price);
            Ui.Image("Currency", price);
            return button.gameObject;
        }

        /// <summary>A button with an icon (child 0) and its label text (child 1).</summary>
        private static GameObject OpenButton(string name, Transform parent, UnityAction onClick)
        {
            Button button = Ui.Button(name, parent, onClick);
            Ui.Image("Icon", button.transform);
            Ui.Text("Text", button.transform);
            return button.gameObject;
        }

        private static Page NewPage(Context c, string name, GameObject world)
        {
            var page = new Page { panel = Ui.Object(name, c.canvas, false), world = world };
            if (world != null)
            {
                world.SetActive(false);
            }
            c.pages.Add(page);
            return page;
        }

        /// <summary>Opens the page and closes the other shop pages.</summary>
        private static UnityAction Open(Context c, Page page)
        {
            return () =>
            {
                foreach (Page other in c.pages)
                {
                    if (other != page)
                    {
                        Show(other, false);
                    }
                }
                Show(page, true);
            };
        }

        private static void Show(Page page, bool active)
        {
            page.panel.SetActive(active);
            if (page.world != null)
            {
                page.world.SetActive(active);
            }
        }

        private static void BackButton(Context c, Page page, UnityAction handler)
        {
            Ui.Button("Back", page.panel.transform, () =>
            {
                handler?.Invoke();
                Show(page, false);
            }, "@button.back");
        }

        /// <summary>An inactive holder for the templates a page copies (prefabs outside the scene in the engine).</summary>
        private static Transform Prefabs(Transform panel)
        {
            Transform holder = panel.Find("Prefabs");
            return holder != null ? holder : Ui.Object("Prefabs", panel, false).transform;
        }

        private static void CallWith(Button button, MonoBehaviour target, string method, GameObject argument)
        {
            ObjectCall call = button.gameObject.AddComponent<ObjectCall>();
            call.target = target;
            call.method = method;
            call.argument = argument;
            button.onClick.AddListener(call.Call);
        }

        /// <summary>The ids of a content section (optionally filtered), ordered by a number field, then by their own number.</summary>
        private static List<string> Ids(JSONNode section, System.Func<JSONNode, bool> filter = null, string orderBy = null)
        {
            return section.AsObject.Cast<KeyValuePair<string, JSONNode>>()
                .Where(pair => filter == null || filter(pair.Value))
                .OrderBy(pair => orderBy == null ? 0 : pair.Value[orderBy].AsFloat)
                .ThenBy(pair => int.TryParse(new string(pair.Key.SkipWhile(ch => !char.IsDigit(ch)).ToArray()), out int n) ? n : 0)
                .Select(pair => pair.Key)
                .ToList();
        }
    }

    /// <summary>
    /// An onClick entry of a scene file that passes an object of the same prefab to a handler outside it:
    /// the listener is this component's method, so a copy of the prefab passes its own copy of the object.
    /// </summary>
    public class ObjectCall : MonoBehaviour
    {
        public MonoBehaviour target;
        public string method;
        public GameObject argument;

        public void Call()
        {
            target.SendMessage(method, argument);
        }
    }

    /// <summary>
    /// The chest camera's animation clips (the engine stand-in plays none): the fly-in's event calls
    /// HideMainMenu a moment after the camera turns on, and "isInactive" plays the fly-out, whose event
    /// calls ShowMainMenu. Turning the camera on starts from the default state, as the engine's Animator does.
    /// </summary>
    public class ChestCameraClips : MonoBehaviour
    {
        private const float FlyIn = 1f, FlyOut = 0.5f;

        private Animator animator;
        private float flyInEnd, flyOutEnd;

        private void OnEnable()
        {
            animator = GetComponent<Animator>();
            animator.Rebind();
            flyInEnd = Time.time + FlyIn;
            flyOutEnd = -1f;
        }

        private void Update()
        {
            if (flyInEnd > 0f && Time.time >= flyInEnd)
            {
                flyInEnd = 0f;
                SendMessage("HideMainMenu");
            }
            if (flyOutEnd < 0f && animator.GetBool("isInactive"))
            {
                flyOutEnd = Time.time + FlyOut;
            }
            if (flyOutEnd >= 0f && Time.time >= flyOutEnd)
            {
                flyOutEnd = -1f;
                SendMessage("ShowMainMenu");
            }
        }
    }
}
