/*
 * Headless UI tests that drive the game by tapping scene paths through a HeadlessPlayer, using the
 * Tap and Label helpers imported from TestGame, then check the labels shown and the player's row
 * sets in Game.ME. Every test starts from a hub whose bays are set up. They cover equipping ships,
 * upgrading with XP, ship info, the rarity limits of slots and rushing their construction,
 * removing a host ship, renaming the fleet, crew and badges, and interceptor upgrades. The
 * constants are scene paths of panels and buttons; Bay builds the path of a bay slot and Slot
 * looks up a fleet_slots row.
 */
using UnityEngine;
using Xunit;
using static TestGame;

public class InventoryTests
{
    private const string Panel = "UI Root/modalPanel/";
    private const string Picker = Panel + "modalInventory/sharedBackgroundLarge/";
    private const string Upgrade = Panel + "modalInventoryUpgrade/sharedBackgroundLarge/";
    /// <summary>
    /// This is the toaster's button; its text label is reached by replacing "background" with
    /// "label" in this path.
    /// </summary>
    private const string Toaster = "UI Root/screenMain/bottomMid/sharedToaster/buttonContainer/sharedScreenButton/background";
    private const string Yes = Panel + "modalGeneral/buttons/sharedOrangeButton/button";
    private const string Fleet = Panel + "modalSidePanelFleet/background/trayMaster/container/page1/";
    private const string Power = "UI Root/screenMain/bottomMid/sharedSelector/fleetPower";

    // The hub once its bays are set up (bay 2's host slot is unlocked on the first visit).
    private static HeadlessPlayer Hub()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // Waits until fleet slot 8 has a row, which marks the hub as ready.
        Assert.True(TestGame.RunUntil(() => Slot(8) != null));
        return player;
    }

    private static string Bay(int bay, string slot = "hostSlot")
    {
        // Scene path of a slot object in one of the current player's bays, under BaseArea.
        return "BaseArea/Players/" + Game.ME.id + "/fleetHub/fleetBays/bay" + bay + "/fleetHubBay/" + slot;
    }

    private static ParadigmRow Slot(int type)
    {
        // fleet_slots rows are keyed as "1|" followed by the slot type.
        return Game.ME["fleet_slots"].get("1|" + type);
    }

    [Fact]
    public void EquipsAShipIntoAnEmptyBaySlotFromTheHub()
    {
        HeadlessPlayer player = Hub();
        // The fleet's power starts at 440.
        Assert.Equal("440", Label(Power));
        Tap(player, Bay(2));
        Assert.Equal("Lv.1", Label(Picker + "gridBackground/gridArmoryPanel/gridArmory/1/full/count/textCount"));
        Tap(player, Picker + "gridBackground/gridArmoryPanel/gridArmory/1/full");

        // The fleet's power rises by the Raptor's: its plating and damage per second at level 1.
        Assert.Equal(132, Game.ME["ships"][3].getInt("power"));
        Assert.Equal("572", Label(Power));

        // Bay 2's host slot now holds ship 3, and ship 3 belongs to fleet 1.
        Assert.Equal(3, Slot(8).getInt("contains"));
        Assert.Equal(1, Game.ME["ships"][3].getInt("fleet"));
        Assert.Equal("Raptor", Label(Panel + "modalSidePanelShip/background/ship/textShipName"));
        Assert.Equal("Raptor level 1", Label("UI Root/screenMain/bottomMid/sharedToaster"));
        // An escort slot appears in the bay once it has a host ship.
        Assert.NotNull(HeadlessPlayer.Existing(Bay(2, "escortSlot0")));
    }

    [Fact]
    public void UpgradesAShipWithXpFromTheInventory()
    {
        HeadlessPlayer player = Hub();
        Tap(player, "UI Root/screenMain/topRight/myItems/icon");
        Tap(player, Picker + "gridBackground/gridArmoryPanel/gridArmory/1/full");
        // Grid item 1 is the Raptor; the upgrade button opens the upgrade modal for it.
        Tap(player, Picker + "buttonUpgrade/button");

        // The spare Warden gives its rarity's 150 XP, an XP card 50 times its mult of 4; a second tap takes a pick back.
        Tap(player, Upgrade + "upgrade/gridItem/0/full");
        Assert.Equal("+150 XP", Label(Upgrade + "ship/textXP"));
        Tap(player, Upgrade + "upgrade/gridItem/1/full");
        Tap(player, Upgrade + "upgrade/gridItem/2/full");
        // 150 from the Warden plus two XP cards at 200 each gives 550, which previews Lv.3.
        Assert.Equal("+550 XP", Label(Upgrade + "ship/textXP"));
        Assert.Equal("Raptor Lv.3/20", Label(Upgrade + "textItemName"));
        Tap(player, Upgrade + "upgrade/gridItem/2/full");
        // Taking back the second card leaves 150 + 200 = 350, and the preview drops to Lv.2.
        Assert.Equal("+350 XP", Label(Upgrade + "ship/textXP"));
        Assert.Equal("Raptor Lv.2/20", Label(Upgrade + "textItemName"));
        // Burning commits the picks: the Raptor keeps 350 XP at level 2, the Warden (ship 4) is
        // consumed, two XP cards are left, and the modal closes.
        Tap(player, Upgrade + "upgrade/buttonBurn/button");

        ParadigmRow ship = Game.ME["ships"][3];
        Assert.Equal(350, ship.getInt("xp"));
        Assert.Equal(2, ship.getInt("level"));
        Assert.Null(Game.ME["ships"][4]);
        Assert.Equal(2, Game.ME["xp_cards"][1].getInt("amount"));
        Assert.Null(Modal.GetModal<ModalInventoryUpgrade>());
        // With the Warden gone, the Raptor is now the first grid item.
        Assert.Equal("Lv.2", Label(Picker + "gridBackground/gridArmoryPanel/gridArmory/0/full/count/textCount"));
    }

    [Fact]
    public void AShipsInfoShowsItsLevelAndItsStatsAtThatLevel()
    {
        HeadlessPlayer player = Hub();
        Tap(player, "UI Root/screenMain/topRight/myItems/icon");
        Tap(player, Picker + "gridBackground/gridArmoryPanel/gridArmory/1/full");
        Tap(player, Picker + "buttonInfo/button");

        const string Ship = Panel + "modalInventoryDetail/ship/";
        Assert.Equal("Raptor (1/20)", Label(Ship + "textItemName"));
        // These are the same level-1 numbers whose sum, 132, is the Raptor's power in the
        // equipping test.
        Assert.Equal("12", Label(Ship + "textDamage/textValue"));
        Assert.Equal("120", Label(Ship + "textPlating/textValue"));
        Assert.Equal("Salvo (0/10):", Label(Ship + "Active/textTitle"));
        // A ship's detail has no crew section.
        Assert.Null(HeadlessPlayer.Existing(Panel + "modalInventoryDetail/crew"));
    }

    [Fact]
    public void ASlotTakesNoCraftRarerThanItsUpgradeUntilItsConstructionIsRushed()
    {
        HeadlessPlayer player = Hub();
        Tap(player, Bay(2));
        string warden = Picker + "gridBackground/gridArmoryPanel/gridArmory/0";
        // In bay 2's picker the Warden is dimmed to half alpha, and tapping it changes nothing:
        // the slot stays empty and ship 4 joins no fleet.
        Assert.Equal(0.5f, HeadlessPlayer.Existing(warden).GetComponent<UIWidget>().alpha);
        Tap(player, warden + "/full");
        Assert.Equal(0, Slot(8).getInt("contains"));
        Assert.Equal(0, Game.ME["ships"][4].getInt("fleet"));

        // Bay 3's host slot is being built up to rare: rushing it costs the skip of its 20 minutes left, 20 credits, and
        // is refused with its reason when the player has less; then it finishes the upgrade, and the rare Warden fits.
        GameServer.TestPut(Game.ME.id, "currencies", "1", new System.Text.Json.Nodes.JsonObject { ["type"] = 1, ["amount"] = 19 });
        Tap(player, Bay(3));
        // For a slot under construction the toaster offers Rush.
        Assert.Equal("Rush", Label(Toaster.Replace("background", "label")));
        Tap(player, Toaster);
        Tap(player, Yes);
        // The refused rush leaves bay 3's host slot at upgrade 1.
        Assert.Equal(1, Slot(15).getInt("upgrade"));
        Assert.Equal("not enough currency", Label(Panel + "modalGeneral/sharedBackgroundSmall/background/textModalDescription"));
        Tap(player, Panel + "modalGeneral/buttons/sharedGreyButton/button");
        // With 500 credits the rush succeeds: the slot reaches upgrade 2, 480 credits are left,
        // and the Warden is no longer dimmed.
        GameServer.TestPut(Game.ME.id, "currencies", "1", new System.Text.Json.Nodes.JsonObject { ["type"] = 1, ["amount"] = 500 });
        Tap(player, Toaster);
        Tap(player, Yes);
        Assert.Equal(2, Slot(15).getInt("upgrade"));
        Assert.Equal(480, Game.ME.currency(Currency.CREDITS));
        Assert.Equal(1f, HeadlessPlayer.Existing(warden).GetComponent<UIWidget>().alpha);
        Tap(player, warden + "/full");
        // Slot 15, bay 3's host slot, now holds the Warden, ship 4.
        Assert.Equal(4, Slot(15).getInt("contains"));
    }

    [Fact]
    public void RemovingAHostShipEmptiesItsBay()
    {
        HeadlessPlayer player = Hub();
        Assert.NotNull(HeadlessPlayer.Existing(Bay(1, "escortSlot0")));
        Tap(player, Bay(1));
        // On a bay that has a host the toaster offers Remove instead.
        Assert.Equal("Remove", Label(Toaster.Replace("background", "label")));
        Tap(player, Toaster);

        // Removing the host clears slots 1, 2 and 5, takes ship 1 out of the fleet and unhooks the
        // escort ship and the interceptor from it.
        Assert.Equal(0, Slot(1).getInt("contains"));
        Assert.Equal(0, Slot(2).getInt("contains"));
        Assert.Equal(0, Slot(5).getInt("contains"));
        Assert.Equal(0, Game.ME["ships"][1].getInt("fleet"));
        Assert.Equal(0, Game.ME["ships"][2].getInt("host_ship"));
        Assert.Equal(0, Game.ME["interceptors"][1].getInt("host_ship"));
        Assert.Null(HeadlessPlayer.Existing(Bay(1, "escortSlot0")));
        Assert.Null(HeadlessPlayer.Existing(Bay(1, "interSlot0")));
        // The fleet's power falls from 440 to 0, and the bay's escort and interceptor slot objects
        // are gone.
        Assert.Equal("0", Label(Power));
    }
    [Fact]
    public void RenamesTheFleetFromTheHub()
    {
        HeadlessPlayer player = Hub();
        // Tapping the hub's collider opens the fleet side panel.
        Tap(player, "BaseArea/Players/" + Game.ME.id + "/fleetHub/Hub/hubCollider");
        Tap(player, Fleet + "buttonEditName");
        string name = Panel + "modalSidePanelFleetName/sharedBackgroundLarge/background/";
        Assert.Equal("Fleet 1", Label(name + "textNameInput"));
        // The "type" command sets the text of the input at the given path.
        player.Execute("type " + name + "textNameInput Armada");
        Tap(player, name + "confirmButton/button");

        Assert.Equal("Armada", Game.ME["fleets"][1].getString("name"));
        Assert.Equal("Armada", Label(Fleet + "fleet/textShipName"));
        Assert.Null(Modal.GetModal<ModalSidePanelFleetName>());
    }

    [Fact]
    public void TakesCrewIntoTheFleetAndRecruitsCrewWithABadge()
    {
        HeadlessPlayer player = Hub();
        Tap(player, "BaseArea/Players/" + Game.ME.id + "/fleetHub/Hub/hubCollider");
        // An empty crew chicklet opens the picker; picking crew 2 adds it to fleet 1 without
        // making it captain.
        Tap(player, Fleet + "trayCrew/grid/chickletSidePanelFleet/empty/buttonUpgrade");
        Tap(player, Picker + "gridBackground/gridArmoryPanel/gridArmory/0/full");
        Assert.Equal(1, Game.ME["crew"][2].getInt("fleet"));
        Assert.Equal(0, Game.ME["crew"][2].getInt("is_captain"));

        // The level button opens the recruit modal, which shows one badge.
        Tap(player, Fleet + "buttonUpgradeLevel");
        string badge = Panel + "modalRecruitCrewMember/sharedTrayH/grid/chickletRecruitCrewMember(Clone)/";
        Assert.Equal("Badges: 1", Label(badge + "textChickletAmount"));
        Tap(player, badge + "sharedOrangeButton");
        // The recruit is crew 3: rarity 2, level 1, in no fleet, and the type 2 badge count drops
        // to 0.
        ParadigmRow recruit = Game.ME["crew"][3];
        Assert.Equal(2, recruit.getInt("rarity"));
        Assert.Equal(1, recruit.getInt("level"));
        Assert.Equal(0, recruit.getInt("fleet"));
        Assert.Equal(0, Game.ME["captain_badges"][2].getInt("amount"));
        Assert.NotNull(Modal.GetModal<ModalNewCrew>());

        // The recruit allows a crew of one at level 1, so it cannot captain the fleet with Orion aboard; and the captain
        // cannot leave a fleet that has ships (code -5).
        Tap(player, Panel + "modalNewCrew/sharedBackgroundLarge/sharedCloseButton/background");
        Tap(player, Fleet + "trayCrew/grid/chickletSidePanelFleet/full/buttonSwap");
        Tap(player, Picker + "gridBackground/gridArmoryPanel/gridArmory/0/full");
        // The swap is refused: crew 1 is still captain and the recruit stays out of the fleet.
        Assert.Equal(1, Game.ME["crew"][1].getInt("is_captain"));
        Assert.Equal(0, Game.ME["crew"][3].getInt("fleet"));
        ServerRequest removal = null;
        // The removal goes straight to the server, bypassing the UI, so that its error code can be
        // checked.
        Game.CONTROLLER.server.FleetCrewRemove(Game.ME["crew"][1], s => removal = s);
        Assert.True(TestGame.RunUntil(() => removal != null, 5));
        Assert.Equal("-5", removal.parsed["code"].ToString());
        Assert.Equal(1, Game.ME["crew"][1].getInt("fleet"));
    }

    [Fact]
    public void InterceptorLevelsCostTheSumOfEachLevelsPriceAndNeedTheCurrency()
    {
        HeadlessPlayer player = Hub();
        string inter = Panel + "modalSidePanelInter/background/ship/", buy = Panel + "modalUpgradeGeneral/";
        Tap(player, Bay(1, "interSlot0"));
        Tap(player, inter + "buttonUpgrade");
        // The plus button buys two levels at once, and the price shown, 500, is the sum of both
        // levels' prices.
        Tap(player, buy + "background/upgradePlus");
        Assert.Equal("x500", Label(buy + "background/cost/iconTextCost"));
        Tap(player, buy + "background/upgradeButton");
        Assert.Equal(3, Game.ME["interceptors"][1].getInt("upgrade"));
        // The upgrade reaches 3 and the Research Program balance falls to 0.
        Assert.Equal(0, Game.ME.currency(Currency.CURRENCY_ID.RESEARCH_PROGRAM));
        // The Dart's power at upgrade 3 (176 for 132) raises its fleet's.
        Assert.Equal(484, Game.ME["fleets"][1].getInt("power"));
        Assert.Equal("Lv. 3/10", Label(inter + "textShipLevel"));

        Tap(player, inter + "buttonUpgrade");
        // A further upgrade is refused for lack of currency and the interceptor stays at upgrade
        // 3.
        Tap(player, buy + "background/upgradeButton");
        Assert.Equal("Not enough Research Program.", Label(Panel + "modalGeneral/sharedBackgroundSmall/background/textModalDescription"));
        Assert.Equal(3, Game.ME["interceptors"][1].getInt("upgrade"));
    }
}
