/*
 * Drives the running game through its menu to check the loadout shop, weapon extensions, character
 * skins, accessories and grenades end to end. Each test seeds the backend account and the player
 * prefs, opens a shop page from the menu, presses UI paths or swipes, and then asserts on labels,
 * active objects, the backend account and the prefs the client mirrors it into. Purchases are
 * asynchronous. After confirming one, a test polls with Frames.RunUntil until the backend count
 * and the local ACCOUNT_ pref agree, and only then checks the equipped keys and the currency
 * spent.
 */
using SimpleLocalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Host.Commands;

/// <summary>The loadout, the extensions of a weapon, the extra shop and the grenades, as the host joins them.</summary>
public class LoadoutTests : GameTest
{
    /// <summary>Runs the splash to the menu and opens a shop page.</summary>
    private void OpenShop(string button)
    {
        StartToMenu();
        Press("Canvas/Main/" + button);
        // Runs 0.3 s of frames so the page just opened has settled before the caller asserts on
        // it.
        Engine.RunSeconds(0.3f);
    }

    /// <summary>A finger swipe across the screen: 1 steps to the next item, -1 back (Swipe reads the touches).</summary>
    private static void SwipeTo(int dir)
    {
        // The touch begins at x 640 and ends 400 px away one frame later: at x 240 for dir 1, a
        // leftward swipe, or at x 1040 for dir -1. The touches are then cleared and 0.3 s are run
        // so the page finishes changing item.
        Input.SetTouches(new Touch { position = new Vector2(640f, 300f), phase = TouchPhase.Began });
        Engine.Step(1f / 30f);
        Input.SetTouches(new Touch { position = new Vector2(640f - dir * 400f, 300f), phase = TouchPhase.Ended });
        Engine.Step(1f / 30f);
        Input.SetTouches();
        Engine.RunSeconds(0.3f);
    }

    private static void ConfirmBuy(string price)
    {
        // The buy dialog can open a few frames after the tap, so this polls for it, then checks
        // the price it shows before confirming.
        Frames.RunUntil(() => Find("Canvas/Shop Dialogs/BuymentRequest").activeSelf);
        Assert.Equal(price, Text("Canvas/Shop Dialogs/BuymentRequest/Buy/price"));
        Press("Canvas/Shop Dialogs/BuymentRequest/Buy");
    }

    private static bool Active(string path)
    {
        // activeInHierarchy is true only when the object and all of its parents are active, unlike
        // the activeSelf checks used elsewhere.
        return Find(path).activeInHierarchy;
    }

    [Fact]
    public void TheLoadoutStepsThroughCategoriesWithStatsRarityLocksAndDetails()
    {
        OpenShop("Shops/bLoadout");

        // A fresh account starts on w16 at rarity 0. One swipe reaches w0, which is locked until
        // level 2, so the page shows the needed level and no buy button.
        Assert.Equal(ObjectNames.Get("w16"), Text("Canvas/Loadout/Info/tvName"));
        Assert.Equal(I18n.Get("menu.loadout.skin.rarity0"), Text("Canvas/Loadout/Info/tvRarity"));
        SwipeTo(1);
        Assert.Equal(ObjectNames.Get("w0"), Text("Canvas/Loadout/Info/tvName"));
        Assert.Equal("lv. 2", Text("Canvas/Loadout/locked/Text"));
        Assert.Equal(I18n.Get("menu.loadout.needed_level", 2), Text("Canvas/Loadout/Info/neededLevel"));
        Assert.False(Active("Canvas/Loadout/bBuy"));
        SwipeTo(1);
        // The expected stat texts are read from the same stats table the page uses, so they follow
        // the game data and not fixed numbers.
        WeaponStats w1 = "w1".GetStats<WeaponStats>();
        Assert.Equal(I18n.Get("menu.loadout.skin.rarity1"), Text("Canvas/Loadout/Info/tvRarity"));
        Assert.Equal((Color)MenuUtil.GetRarityColor(1), Find("Canvas/Loadout/Info/tvRarity").GetComponent<Text>().color);
        Assert.Equal(w1.damage.ToString("0.00"), Text("Canvas/Loadout/Info/tvDamage"));
        // Accuracy is shown inverted as 100 minus the stored value, so a stored 30 would read 70.
        Assert.Equal((100 - w1.accuracy).ToString(), Text("Canvas/Loadout/Info/tvAccuracy"));

        Press("Canvas/Loadout/bDetails");
        Assert.Equal(ObjectNames.Get("w1"), Text("Canvas/Shop Dialogs/WeaponDetails/header"));
        // The details dialog shows damage per second as damage divided by fireSpeed. For example,
        // fireSpeed 0.1 and damage 20 give 200.00.
        Assert.Contains((1f / w1.fireSpeed * w1.damage).ToString("0.00"), Text("Canvas/Shop Dialogs/WeaponDetails/dps"));
        Press("Canvas/Shop Dialogs/WeaponDetails/Close");
        Engine.RunSeconds(0.3f);

        // Category button 4 switches to another list that starts at w17. The category's Active
        // marker stays lit after swiping within it.
        Press("Canvas/Loadout/Categories/bType4");
        Engine.RunFrames(2);
        Assert.Equal(ObjectNames.Get("w17"), Text("Canvas/Loadout/Info/tvName"));
        SwipeTo(1);
        Assert.Equal(ObjectNames.Get("w10"), Text("Canvas/Loadout/Info/tvName"));
        Assert.True(Active("Canvas/Loadout/Categories/bType4/Active"));
    }

    [Fact]
    public void BuyingAWeaponPaysForItLocallyAndOnTheBackendThenEquipsIt()
    {
        // Exp 50 with a saved level 2 unlocks w0, and 2000 of currency 0 covers its price of 1500,
        // leaving 500.
        Account.Exp = 50;
        PlayerPrefs.SetInt("PLAYER_LEVEL", 2);
        Account.Currencies[0] = 2000;
        OpenShop("Shops/bLoadout");
        SwipeTo(1);
        Assert.False(Active("Canvas/Loadout/locked"));

        Press("Canvas/Loadout/bBuy");
        ConfirmBuy("1500");

        // MAIN_WEAPON becomes w0 only once the purchase has completed, so the test waits for that.
        // After it, the backend, the menu's field, the local pref and the header must all show the
        // new values.
        Frames.RunUntil(() => PlayerPrefs.GetString("MAIN_WEAPON") == "w0");
        Assert.Equal(1, Account.Count("w0"));
        Assert.Equal(500, Account.Currencies[0]);
        Assert.Equal(500, MainMenu.currency0);
        Assert.Equal(1, PlayerPrefs.GetInt("ACCOUNT_w0"));
        Assert.True(Active("Canvas/Loadout/bEquip"));
        Assert.False(Active("Canvas/Loadout/bBuy"));
        Frames.RunUntil(() => Text("Canvas/Header/Currency0/tvCurrency0") == "500");
    }

    [Fact]
    public void ScrollingOnBeforeThePurchaseIsConfirmedEquipsNoOtherWeapon()
    {
        Account.Exp = 50;
        PlayerPrefs.SetInt("PLAYER_LEVEL", 2);
        Account.Currencies[0] = 2000;
        Account.Items["w1"] = 1;
        OpenShop("Shops/bLoadout");
        SwipeTo(1);
        Press("Canvas/Loadout/bBuy");
        ConfirmBuy("1500");
        // The next item, in the same frame: the server has not answered yet.
        Host.Commands.Call("Canvas/Loadout", "ChangeObject", "1");
        // The page already shows w1 although no frame has run since the purchase was confirmed.
        Assert.Equal(ObjectNames.Get("w1"), Text("Canvas/Loadout/Info/tvName"));

        // Once the w0 purchase lands, w1, which was already owned, keeps its count of 1 and the
        // main weapon stays w16. The late answer therefore equips neither the bought weapon nor
        // the one now shown.
        Frames.RunUntil(() => Account.Count("w0") == 1 && PlayerPrefs.GetInt("ACCOUNT_w0") == 1);
        // Five extra frames give any delayed equip a chance to happen before the keys are read.
        Engine.RunFrames(5);
        Assert.Equal(1, PlayerPrefs.GetInt("ACCOUNT_w1"));
        Assert.Equal("w16", PlayerPrefs.GetString("MAIN_WEAPON"));
    }

    [Fact]
    public void AnUpgradeCostsHalfThePricePlusATenthPerLevelUpToLevelFive()
    {
        // Owning w16 three times puts it at level 3. With a price of 500, an upgrade costs 500 / 2
        // plus 50 per current level: from 3 to 4 that is 250 + 150 = 400, and from 4 to 5 it is
        // 250 + 200 = 450.
        Account.Items["w16"] = 3;
        Account.Currencies[0] = 2000;
        OpenShop("Shops/bLoadout");

        Press("Canvas/Loadout/bUpgrade");
        ConfirmBuy((500 / 2 + 150).ToString());
        Frames.RunUntil(() => Account.Count("w16") == 4);
        Assert.Equal("LEVEL 4", Text("Canvas/Loadout/Info/tvLevel"));
        Frames.RunUntil(() => Text("Canvas/Loadout/bUpgrade/Price/Value") == (500 / 2 + 200).ToString());

        // A new upgrade waits for the inventory sync of the last one: the player taps again.
        Frames.RunUntil(() =>
        {
            // The press sits inside the polled condition, so every frame taps once more until one
            // tap opens the dialog.
            Press("Canvas/Loadout/bUpgrade");
            return Find("Canvas/Shop Dialogs/BuymentRequest").activeSelf;
        });
        ConfirmBuy("450");
        Frames.RunUntil(() => Account.Count("w16") == 5 && PlayerPrefs.GetInt("ACCOUNT_w16") == 5);
        // Both upgrades are paid from the starting 2000: 2000 - 400 - 450 = 1150.
        Assert.Equal(2000 - 400 - 450, Account.Currencies[0]);
        Assert.Equal("LEVEL 5", Text("Canvas/Loadout/Info/tvLevel"));
        // At level 5 the upgrade button is hidden.
        Assert.False(Active("Canvas/Loadout/bUpgrade"));
    }

    [Fact]
    public void EquippingStoresTheWeaponUnderTheKeyOfItsCategory()
    {
        Account.Items["w2"] = 1;
        Account.Items["w10"] = 1;
        OpenShop("Shops/bLoadout");

        // MainTypes/bType1 selects main weapon type 1, whose shown item is w2, and that is then
        // equipped.
        Press("Canvas/Loadout/Categories/MainTypes/bType1");
        Engine.RunSeconds(0.3f);
        Press("Canvas/Loadout/bEquip");
        Assert.Equal("w2", PlayerPrefs.GetString("MAIN_WEAPON"));
        Assert.Equal(1, PlayerPrefs.GetInt("MAIN_WEAPON_TYPE"));
        // Equipping tints the equip button with this green.
        Assert.Equal((Color)new Color32(105, 190, 55, 255), Find("Canvas/Loadout/bEquip").GetComponent<Image>().color);

        Press("Canvas/Loadout/Categories/bType4");
        SwipeTo(1);
        Press("Canvas/Loadout/bEquip");
        // A weapon from category 4 is stored under SECONDARY_WEAPON and leaves the main weapon and
        // its type untouched.
        Assert.Equal("w10", PlayerPrefs.GetString("SECONDARY_WEAPON"));
        Assert.Equal("w2", PlayerPrefs.GetString("MAIN_WEAPON"));
        Assert.Equal(1, PlayerPrefs.GetInt("MAIN_WEAPON_TYPE"));
    }

    [Fact]
    public void AWeaponTrialAfterTheRewardedAdLendsAndEquipsALockedWeapon()
    {
        OpenShop("Shops/bLoadout");
        SwipeTo(1);
        Assert.True(Active("Canvas/Loadout/locked"));

        // UpdateUI keeps bTest hidden, so no tap reaches it; its handler opens the trial dialog.
        Find("Canvas/Loadout/bTest").GetComponent<Button>().onClick.Invoke();
        Press("Canvas/Shop Dialogs/WeaponTest/ShowVideoAd");

        // The trial starts after the ad. WEAPON_TEST and MAIN_WEAPON both name w0, the dialog and
        // the locked overlay close, and the page shows level 1, yet the account still owns no w0.
        Frames.RunUntil(() => PlayerPrefs.GetString("WEAPON_TEST") == "w0");
        // The last placement shown must be the weapon-trial one, which ties the trial to the
        // rewarded ad.
        Assert.Equal("AERSERV_PLACEMENT_ID_WEAPON_TEST", AerServ.SDK.ShownPlacements[AerServ.SDK.ShownPlacements.Count - 1]);
        Assert.Equal("w0", PlayerPrefs.GetString("MAIN_WEAPON"));
        Assert.False(Active("Canvas/Shop Dialogs/WeaponTest"));
        Assert.False(Active("Canvas/Loadout/locked"));
        Assert.Equal("LEVEL 1", Text("Canvas/Loadout/Info/tvLevel"));
        Assert.Equal(0, Account.Count("w0"));

        // The next trial: its ad fails to load and the tap waits for the one loaded again.
        SwipeTo(1);
        // Makes the next ad preload fail, so the second trial has to wait for a reload. It must
        // still lend w1, and by then the menu's loading overlay must be hidden.
        AerServ.SDK.FailNextPreload = true;
        Find("Canvas/Loadout/bTest").GetComponent<Button>().onClick.Invoke();
        Press("Canvas/Shop Dialogs/WeaponTest/ShowVideoAd");
        Frames.RunUntil(() => PlayerPrefs.GetString("WEAPON_TEST") == "w1");
        Assert.False(Find("Canvas").GetComponent<MainMenu>().loading.activeSelf);
    }

    [Fact]
    public void ShortOfCurrencyTheShopAdviceOpensInsteadOfThePurchase()
    {
        // 299 is below w16's level-1 upgrade price of 250 + 50 = 300, and 4 of currency 1 is below
        // a grenade's price of 5. Both taps therefore open the shop advice and never the buy
        // dialog.
        Account.Currencies[0] = 299;
        Account.Currencies[1] = 4;
        OpenShop("Shops/bLoadout");

        Press("Canvas/Loadout/bUpgrade");
        Assert.True(Active("Canvas/Shop Dialogs/ShopAdvise"));
        Press("Canvas/Shop Dialogs/ShopAdvise/Close");
        Press("Canvas/Loadout/Grenades/Grenade2/Buy");
        Assert.True(Active("Canvas/Shop Dialogs/ShopAdvise"));
        Assert.False(Active("Canvas/Shop Dialogs/BuymentRequest"));

        Press("Canvas/Shop Dialogs/ShopAdvise/GoToIAP");
        Assert.True(Active("Canvas/IAP"));
        Engine.RunSeconds(0.5f);
        // Nothing was bought: currency, the w16 count and the grenades keep their starting values
        // after moving on to the store.
        Assert.Equal(299, Account.Currencies[0]);
        Assert.Equal(1, Account.Count("w16"));
        Assert.Equal(2, Account.Grenades);
    }

    [Fact]
    public void ExtensionsCostTheWeaponsFactorAndOneScopeIsEquippedAtATime()
    {
        Account.Items["w0"] = 1;
        Account.Currencies[0] = 5000;
        OpenShop("Shops/bLoadout");
        SwipeTo(1);
        Press("Canvas/Loadout/bExtension");
        // Extension prices are scaled by w0's factor of 1.1. es0 at 1000 shows 1,100 with N0
        // formatting, and es1 at 1500 costs 1650.
        Assert.Equal((1000 * 1.1f).ToString("N0"), Text("Canvas/Extensions/List/es0/Price/Value"));

        Press("Canvas/Extensions/List/es0");
        ConfirmBuy("1100");
        Frames.RunUntil(() => Account.Count("w0_es0") == 1);
        // Buying an extension also equips it. The choice is stored per weapon as EXTENSION_w0, and
        // ownership is stored as an item named w0_es0.
        Assert.Equal("es0", PlayerPrefs.GetString("EXTENSION_w0"));

        Press("Canvas/Extensions/List/es1/Details");
        Assert.Equal(ObjectNames.Get("es1"), Text("Canvas/Shop Dialogs/ExtensionDetails/header"));
        Assert.Equal((1500 * 1.1f).ToString("N0"), Text("Canvas/Shop Dialogs/ExtensionDetails/buy/Price/Value"));
        Press("Canvas/Shop Dialogs/ExtensionDetails/buy");
        ConfirmBuy("1650");
        Frames.RunUntil(() => Account.Count("w0_es1") == 1 && PlayerPrefs.GetInt("ACCOUNT_w0_es1") == 1);
        Assert.Equal("es1", PlayerPrefs.GetString("EXTENSION_w0"));
        Assert.Equal(5000 - 1100 - 1650, Account.Currencies[0]);
        // Only one scope is shown on the weapon model at a time, so es1 replaces es0.
        Assert.True(Active("Loadout/Extension Weapons/w0/es1"));
        Assert.False(Active("Loadout/Extension Weapons/w0/es0"));

        Press("Canvas/Extensions/Back");
        // Going back shows the equipped extension on the weapon model in the loadout category as
        // well.
        Assert.True(Find("Loadout/Weapons/Category0/w0/es1").activeSelf);

        Press("Canvas/Loadout/bExtension");
        Press("Canvas/Extensions/List/es1/Details");
        Assert.Equal(I18n.Get("button.unequip"), Text("Canvas/Shop Dialogs/ExtensionDetails/equip/Text"));
        // Pressing equip on the extension already equipped unequips it, which sets the pref to an
        // empty string.
        Press("Canvas/Shop Dialogs/ExtensionDetails/equip");
        Assert.Equal(string.Empty, PlayerPrefs.GetString("EXTENSION_w0"));
    }

    [Fact]
    public void SkinsAreBoughtAndEquippedPerKindAndTheMenuCharacterWearsThem()
    {
        Account.Currencies[0] = 3000;
        Account.Items["s13"] = 1;
        // GoToCharacter opens the extra shop on human skins at s8. One swipe reaches s7, priced
        // 2500, and 3000 - 2500 leaves 500.
        OpenShop("GoToCharacter");
        Assert.Equal(ObjectNames.Get("s8"), Text("Canvas/Extra Shop/tvName"));
        SwipeTo(1);

        Press("Canvas/Extra Shop/bBuy");
        ConfirmBuy("2500");
        Frames.RunUntil(() => Account.Count("s7") == 1 && PlayerPrefs.GetInt("ACCOUNT_s7") == 1);
        Assert.Equal(500, Account.Currencies[0]);
        // The bought skin is equipped at once, and the menu character shows only that skin's
        // model.
        Assert.Equal("s7", PlayerPrefs.GetString("PLAYER_HUMAN_SKIN"));
        Assert.True(Active("Content/Character/Skin Human/s7"));
        Assert.False(Active("Content/Character/Skin Human/s8"));

        Press("Canvas/Extra Shop/Tabs/bZombieSkins");
        SwipeTo(1);
        Press("Canvas/Extra Shop/bEquip");
        // Zombie skins are kept under their own key, so equipping the owned s13 leaves the human
        // skin s7 in place.
        Assert.Equal("s13", PlayerPrefs.GetString("PLAYER_ZOMBIE_SKIN"));
        Assert.Equal("s7", PlayerPrefs.GetString("PLAYER_HUMAN_SKIN"));
        Assert.True(Active("Content/Character/Skin Zombie/s13"));
        Assert.False(Active("Content/Character/Skin Zombie/s12"));
    }

    [Fact]
    public void AccessoriesAreBoughtAndEquippedWhileTheTopRarityGoesToTheStore()
    {
        Account.Currencies[0] = 3000;
        OpenShop("Shops/bExtraShop");
        // The info text gives the accessory's stat value times 100, so a value of 0.05 would print
        // as 5.
        Assert.Equal(I18n.Get("infobox.a0", "a0".GetStats<AccessoryStats>().value * 100f), Text("Canvas/Extra Shop/infoBox/infoText"));

        Press("Canvas/Extra Shop/bBuy");
        // The 3000 price takes the whole balance, leaving 0, and the accessory is equipped as soon
        // as it is bought.
        ConfirmBuy("3000");
        Frames.RunUntil(() => Account.Count("a0") == 1 && PlayerPrefs.GetInt("ACCOUNT_a0") == 1);
        Assert.Equal(0, Account.Currencies[0]);
        Assert.Equal("a0", PlayerPrefs.GetString("ACCESSORY"));
        Assert.True(Active("Canvas/Extra Shop/bEquip"));

        SwipeTo(1);
        SwipeTo(1);
        SwipeTo(1);
        // Three swipes reach a4. For that item the page offers a store button, which swaps the
        // extra shop for the IAP page.
        Assert.Equal(ObjectNames.Get("a4"), Text("Canvas/Extra Shop/tvName"));
        Press("Canvas/Extra Shop/bGoToIAP");
        Assert.True(Active("Canvas/IAP"));
        Assert.False(Active("Canvas/Extra Shop"));
    }

    [Fact]
    public void GrenadesShowTheOwnedCountAndOneIsBoughtWithCurrency1()
    {
        // With one grenade owned, slot 0 shows no buy button and slot 1 offers one. Buying costs 5
        // of currency 1, so 7 - 5 = 2, and the offer moves to slot 2.
        Account.Grenades = 1;
        Account.Currencies[1] = 7;
        OpenShop("Shops/bLoadout");
        Frames.RunUntil(() => Active("Canvas/Loadout/Grenades/Grenade1/Buy"));
        Assert.False(Active("Canvas/Loadout/Grenades/Grenade0/Buy"));

        Press("Canvas/Loadout/Grenades/Grenade1/Buy");
        ConfirmBuy("5");

        // Polls until the backend count, the next slot's buy button and the local GRENADE_COUNT
        // all reflect the second grenade.
        Frames.RunUntil(() => Account.Grenades == 2 && Active("Canvas/Loadout/Grenades/Grenade2/Buy") && PlayerPrefs.GetInt("GRENADE_COUNT") == 2);
        Assert.Equal(2, Account.Currencies[1]);
        Assert.False(Active("Canvas/Loadout/Grenades/Grenade1/Buy"));
    }
}
