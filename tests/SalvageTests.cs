/*
 * Drives the hub's alliance transmuter, the chests of the social modal, buying item slots for a
 * shop pack and the rift lock through a headless player. Each test starts from the fleet hub, taps
 * UI paths and asserts labels and currency counts, letting the engine run between taps so screens
 * and server replies settle before the next check. Reload and the rift test first put a row on the
 * test server and reload the player, so the state under test is in place before any screen is
 * opened.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static TestGame;

public class SalvageTests
{
    const string Panel = "UI Root/modalPanel/";
    const string Received = Panel + "modalItemsReceived/";
    const string General = Panel + "modalGeneral/";

    /// <summary>
    /// Forwards to the shared helper, giving half a second of engine time after the tap unless a
    /// test passes a longer time.
    /// </summary>
    static void Tap(HeadlessPlayer player, string path, float seconds = 0.5f) => TestGame.Tap(player, path, seconds);

    /// <summary>
    /// Taps a given object, such as a button under one chest chicklet, then lets the engine run
    /// half a second as the path tap does.
    /// </summary>
    static void Tap(GameObject o)
    {
        UICamera.Tap(o);
        EngineLoop.RunSeconds(0.5f);
    }

    static string Label(string path) => TestGame.Label(path);

    /// <summary>
    /// Reads the label under the given object; transform.Find returns null on a wrong path, so a
    /// missing label fails with an exception rather than an assertion.
    /// </summary>
    static string Label(GameObject o, string path) => o.transform.Find(path).GetComponent<UILabel>().text;

    // The chests tab of the social modal, one chicklet a chest currency (common, rare, epic).
    static GameObject[] Chests(HeadlessPlayer player)
    {
        Tap(player, "UI Root/screenMain/topRight/social/icon");
        Tap(player, Panel + "modalSocial/tab_chests");
        // Chicklets are found by their instantiated clone name across the whole scene, so the
        // indexes 0, 1 and 2 that the tests use rest on the order AllSceneObjects returns them in.
        return EngineLoop.AllSceneObjects().Where(o => o.name == "chickletSocialChests(Clone)").ToArray();
    }

    // The hub once the player's row has changed on the server (as by another device) and the game has loaded it again.
    static HeadlessPlayer Reload(string set, string key, JsonObject columns)
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // The row changes only on the server; the client model sees it after GetMe, whose callback
        // sets the flag that the wait polls for up to 5.
        GameServer.TestPut(Game.ME.id, set, key, columns);
        bool reloaded = false;
        Game.CONTROLLER.server.GetMe(s => reloaded = true, false);
        Assert.True(TestGame.RunUntil(() => reloaded, 5));
        return player;
    }

    [Fact]
    public void TheAllianceTransmuterTurnsRemnantsIntoARarerOneWhileTheyLast()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        Tap(player, "UI Root/screenMain/bottomLeft/allianceButton/background", 3);
        Tap(player, Panel + "modalAllianceJoin/join/sharedTrayV/grid/chickletAllianceJoin(Clone)/joinButton", 1);
        Tap(player, Panel + "modalAllianceManageNew/sharedBackgroundLarge/background/info/buttonJoin/button");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Panel + "modalOohLala/hit") != null, 5));
        Tap(player, Panel + "modalOohLala/hit");
        Tap(player, General + "buttons/sharedGreyButton/button");
        // The transmuter sits under the player's own node in the base area, so its path is built
        // from the player's id.
        Tap(player, "BaseArea/Players/" + Game.ME.id + "/aTransmuter");
        Assert.Equal("Transmuter (level 1)", Label("UI Root/screenAlliance/bottomMid/sharedToaster"));
        Tap(player, "UI Root/screenAlliance/bottomMid/sharedToaster/buttonContainer/sharedScreenButton/background");

        // Ten common remnants make a rare one; ten rare ones an epic, which the player cannot afford.
        string tray = Panel + "modalRemnantTransmute/trayRemnantTransmute/grid/chickletRemnantTransmute(Clone)/";
        // One conversion spends the ten common remnants shown: currency 37 falls to 15, so it held
        // 25, and currency 38 gains one rare remnant.
        Assert.Equal("x10", Label(tray + "top1Amount"));
        Tap(player, tray + "convert1");
        Assert.Equal(15, Game.ME.currency(37));
        Assert.Equal(1, Game.ME.currency(38));
        Assert.Equal("x1", Label("UI Root/sharedItemToast/background/body"));
        // The second convert button is the rare row; with a single rare remnant the tap changes
        // neither the rare nor the epic count.
        Tap(player, tray + "convert1#2");
        Assert.Equal(1, Game.ME.currency(38));
        Assert.Equal(0, Game.ME.currency(39));
    }

    [Fact]
    public void AChestWhoseTimerHasRunOutIsCollectedFromTheSocialTabForItsItems()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        int credits = Game.ME.currency(1), ships = Game.ME["ships"].count;
        // Index 1 is the rare chest, already ready, one of the three chests counted by the tab's
        // counter.
        GameObject rare = Chests(player)[1];
        Assert.Equal("3", Label(Panel + "modalSocial/tab_chests/sharedCounter"));
        Assert.Equal("Ready", Label(rare, "main/textChickletChestValue"));
        Tap(rare.transform.Find("main/openButton").gameObject);

        Assert.Equal("2 items received", Label(Received + "textModalRecieved"));
        // The first tap leaves the modal open with its button reading Collect all; the second
        // closes it, and only then are the credits and the new ship checked.
        Tap(player, Received + "sharedOrangeButton/button");
        Assert.Equal("Collect all", Label(Received + "sharedOrangeButton/textButtonCollect"));
        Tap(player, Received + "sharedOrangeButton/button");
        Assert.Null(Modal.GetModal<ModalItemsReceived>());
        Assert.Equal(credits + 25, Game.ME.currency(1));
        Assert.Equal(ships + 1, Game.ME["ships"].count);
        // global:: reaches the Chests type, which this class's static Chests method would
        // otherwise hide; once collected, chest 20 is no longer opening and the counter drops from
        // 3 to 2.
        Assert.False(global::Chests.SINGLETON.isOpening(20));
        Assert.Equal("You have", Label(rare, "main/textChickletChest"));
        Assert.Equal("2", Label(Panel + "modalSocial/tab_chests/sharedCounter"));
    }

    [Fact]
    public void AChestOpensOnItsTimerOrForKeysAndNotForTooFewKeys()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        GameObject[] chests = Chests(player);
        int carbon = Game.ME.currency(2);

        // The free opening starts the common chest's hour; skipping it at once costs its one key in full.
        Tap(chests[0].transform.Find("main/openButton").gameObject);
        Assert.Equal("1 hour", Label(chests[0], "open/freeDuration/textChickletDuration"));
        Tap(chests[0].transform.Find("open/buttonOpenFree").gameObject);
        Assert.Equal(0, Game.ME.currency(19));
        Assert.Equal("Time left", Label(chests[0], "main/textChickletChest"));
        // The pattern takes either text because the countdown may have ticked below a full hour
        // during the engine time run after the tap.
        Assert.Matches("^(1 hour|59 minutes)", Label(chests[0], "main/textChickletChestValue"));
        Assert.True(chests[0].transform.Find("main/skipButton").gameObject.activeInHierarchy);
        // Skipping opens the chest at once, adding 200 carbon and leaving currency 37 at 30.
        Tap(chests[0].transform.Find("main/skipButton").gameObject);
        Assert.Equal(1, Game.ME.currency(24));
        Assert.Equal(carbon + 200, Game.ME.currency(2));
        Assert.Equal(30, Game.ME.currency(37));
        // Closes the items modal with 1.5 s of engine time before the epic chest is tapped.
        Tap(player, Received + "sharedBackgroundLarge/sharedCloseButton/background", 1.5f);

        // The epic chest opens at once for five keys: with one it stays shut.
        Tap(chests[2].transform.Find("main/openButton").gameObject);
        Tap(chests[2].transform.Find("open/buttonOpenInstant").gameObject);
        // Zero items received, with currencies 21 and 24 both still at 1, shows the instant
        // opening was refused and nothing was taken.
        Assert.Equal("0 items received", Label(Received + "textModalRecieved"));
        Assert.Equal(1, Game.ME.currency(21));
        Assert.Equal(1, Game.ME.currency(24));
    }

    [Fact]
    public void AFullInventoryTakesNoPackUntilSlotsAreBought()
    {
        // With 46 XP cards loaded, itemSlotsOpen reads 0.
        HeadlessPlayer player = Reload("xp_cards", "1", new JsonObject { ["amount"] = 46 });
        Assert.Equal(0, Game.ME.itemSlotsOpen);

        Tap(player, "UI Root/screenMain/topRight/shop/icon");
        Tap(player, Panel + "modalShop/mainScreen/topLeftBox");
        Tap(player, General + "buttons/sharedGreyButton/button");
        Tap(player, Panel + "modalShop/categoryScreen/sharedTrayH/grid/0001/buyButton", 1);
        Tap(player, General + "buttons/sharedOrangeButton/button");
        // Opening takes three free slots: none is opened until they are bought (100, 150 and 200 credits).
        Assert.Equal("3 slots needed", Label(General + "sharedBackgroundSmall/background/highTitleUnderlined/textModalTitle"));
        // The price is the three slot costs summed: 100 + 150 + 200 = 450.
        Assert.Equal("x450", Label(General + "sharedBackgroundSmall/background/upgradeDescriptionBox/cost/iconText"));
        // The bought pack is held as one of currency 13, and no items modal appears while slots
        // are missing.
        Assert.Equal(1, Game.ME.currency(13));
        Assert.Null(Modal.GetModal<ModalItemsReceived>());
        // Two confirmations buy the slots and open the pack: credits end at 50, three extra slots
        // are held and currency 13 is spent.
        Tap(player, General + "buttons/sharedOrangeButton/button");
        Tap(player, General + "buttons/sharedOrangeButton/button", 1);
        Assert.Equal(50, Game.ME.currency(1));
        Assert.Equal(3, Game.ME.itemExtraSlots);
        Assert.Equal(0, Game.ME.currency(13));
        Assert.Equal("2 items received", Label(Received + "textModalRecieved"));
    }

    [Fact]
    public void RiftsStayLockedBelowTheirFleetPower()
    {
        // Neither fleet has the 100 power that the rifts ask.
        HeadlessPlayer player = Reload("fleets", "1", new JsonObject { ["power"] = 40 });
        // Reload put only fleet 1, so fleet 2 is put here and the player is reloaded a second
        // time.
        GameServer.TestPut(Game.ME.id, "fleets", "2", new JsonObject { ["power"] = 0 });
        bool reloaded = false;
        Game.CONTROLLER.server.GetMe(s => reloaded = true, false);
        Assert.True(TestGame.RunUntil(() => reloaded, 5));
        Tap(player, "UI Root/screenMain/bottomRight/riftButton/button");
        Assert.Equal("Rifts locked", Label(Panel + "modalUnlock/textModalTitle"));
        Assert.Equal("40/100", Label(Panel + "modalUnlock/progressBarBackground/textProgressBarFleetPower"));
        // 40 of 100 gives a slider value of 0.4, compared to three decimal places.
        Assert.Equal(0.4f, HeadlessPlayer.Existing(Panel + "modalUnlock/progressBarBackground").GetComponent<UISlider>().value, 3);
        // Continue closes the lock modal and no rift modal opens in its place.
        Tap(player, Panel + "modalUnlock/continueButton");
        Assert.Null(Modal.GetModal<ModalUnlock>());
        Assert.Null(Modal.GetModal<ModalRift>());
    }
}
