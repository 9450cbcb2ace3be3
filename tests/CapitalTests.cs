/*
 * Drives a headless game through the capital-ship features: building, rushing and boosting builds
 * in the alliance shipyard, prestiging ships, and equipping and upgrading a capital ship's weapon
 * and hull. Two helpers set the starting state. InShipyard starts from an optional template, joins
 * the alliance and opens the shipyard. CapitalInBay starts from the capital template and seats the
 * Corvette in a fleet bay. Each test then taps UI paths built from the path constants and checks
 * model rows, currencies and labels after each step.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

public class CapitalTests
{
    private const string Panel = "UI Root/modalPanel/";
    /// <summary>
    /// The general modal's orange button, tapped to confirm each action that asks first.
    /// </summary>
    private const string Yes = Panel + "modalGeneral/buttons/sharedOrangeButton/button";
    /// <summary>
    /// The first source chicklet on the capital ship page; its new child holds the begin controls
    /// and its inProgress child holds the progress, rush and boost controls.
    /// </summary>
    private const string Line = Panel + "modalShipyard/pageCapitalShip/traySources/grid/chickletShipyard/";
    private const string Prestige = Panel + "modalShipyard/pagePrestige/";
    /// <summary>
    /// The inventory grid; "0/full" is its first filled cell, which the tests tap to pick an item.
    /// </summary>
    private const string Picker = Panel + "modalInventory/sharedBackgroundLarge/gridBackground/gridArmoryPanel/gridArmory/";
    private const string Side = Panel + "modalSidePanelCs/background/trayMaster/container/";
    /// <summary>
    /// The item chicklet on the side panel's second page, with an empty state that holds an add
    /// button and a full state that shows the weapon's damage.
    /// </summary>
    private const string Part = Side + "page2/tray/grid/chickletSidePanelCsItem/";

    /// <summary>
    /// The user's cs_start value as an int; the tests read 0 as no build running and anything above
    /// 0 as a build started.
    /// </summary>
    private static int CsStart => System.Convert.ToInt32(Game.ME.val("cs_start"));

    /// <summary>
    /// The general modal's subtitle, where it puts its question.
    /// </summary>
    private static string Description()
    {
        return Label(Panel + "modalGeneral/sharedBackgroundSmall/background/highTitleUnderlined/textModalSubTitle");
    }

    // The player joins Star Wardens from the hub (one with no capital ship claims its first on the way in) and opens
    // the shipyard from its module's toaster button.
    private static HeadlessPlayer InShipyard(string template = null)
    {
        HeadlessPlayer player = TestGame.Start(template);
        // Waits until a controller exists and its context is the fleet hub.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER != null && Game.CONTROLLER.context is ContextFleet));
        // The chat, which a join announces to, is up three seconds after the start.
        EngineLoop.RunSeconds(3);
        Tap(player, "UI Root/screenMain/bottomLeft/allianceButton/background", 1);
        Tap(player, Panel + "modalAllianceJoin/join/sharedTrayV/grid/chickletAllianceJoin/joinButton", 1);
        Tap(player, Panel + "modalAllianceManageNew/sharedBackgroundLarge/background/info/buttonJoin/button");
        // After the join, waits up to 5 seconds for the base context with a general modal shown.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && HeadlessPlayer.Existing(Panel + "modalGeneral") != null, 5));
        // This modal shows only on some starts, so it is closed only when present; that lets both
        // templates pass through this helper.
        if (HeadlessPlayer.Existing(Panel + "modalOohLala/hit") != null)
        {
            Tap(player, Panel + "modalOohLala/hit");
        }
        Tap(player, Panel + "modalGeneral/buttons/sharedGreyButton/button");
        // The shipyard object is found under this player's id in the base area.
        Tap(player, "BaseArea/Players/" + Game.ME.id + "/aShipyard");
        Tap(player, "UI Root/screenAlliance/bottomMid/sharedToaster/buttonContainer/sharedScreenButton/background#2", 1);
        return player;
    }

    // The hub of a player who holds a capital ship, not in a fleet, with a free weapon; the Corvette goes into bay 2's
    // host slot from the slot's picker, and its side panel opens.
    private static HeadlessPlayer CapitalInBay()
    {
        HeadlessPlayer player = TestGame.Start("template-capital");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER != null && Game.CONTROLLER.context is ContextFleet));
        // Bay 2's host slot, under this player's id.
        string bay = "BaseArea/Players/" + Game.ME.id + "/fleetHub/fleetBays/bay2/fleetHubBay/hostSlot";
        // The bays take taps once their slots' first requests are answered.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(bay) != null));
        // Five fleet slot rows mean the slots' requests have been answered.
        Assert.True(TestGame.RunUntil(() => Game.ME["fleet_slots"].count == 5));
        Tap(player, bay, 1);
        // The picker's first cell shows Lv.1, so the capital ship is the item about to be picked.
        Assert.Equal("Lv.1", Label(Picker + "0/full/count/textCount"));
        Tap(player, Picker + "0/full", 1);
        return player;
    }

    [Fact]
    public void BuildsACapitalShipInTheAllianceShipyardAndRushesIt()
    {
        HeadlessPlayer player = InShipyard();
        // Starts with one capital ship, the one claimed on the way in.
        Assert.Equal(1, Game.ME["capital_ships"].count);
        Assert.Equal("x100", Label(Line + "new/costTray/grid/chickletShipyardCost/textChickletIconValue"));
        Tap(player, Line + "new/buttonBegin");
        Tap(player, Yes);
        Assert.True(CsStart > 0);
        // The build costs 100 platinum, so 50 left means the player began with 150.
        Assert.Equal(50, Game.ME.currency(Currency.PLATINUM));
        // Four hours is 14400 seconds; the range allows up to 10 seconds to pass since the begin.
        Assert.InRange(ModalShipyard.capTimeLeft(Game.ME), 14390, 14400);
        Assert.Equal("Delivering materials", Label(Line + "inProgress/textProgress"));
        // The bar over the shipyard shows the time left, and goes once the ship is out.
        BillboardObject bar = EngineLoop.AllSceneObjects().Single(o => o.name == "shipyardBar").GetComponent<BillboardObject>();
        Assert.True(TestGame.RunUntil(() => bar.gameObject.activeSelf, 5));
        // Either text is accepted, depending on whether a second has ticked since the build began.
        Assert.Contains(bar.GetComponentInChildren<UnityEngine.UI.Text>().text, new[] { "4h", "3h 59m" });

        // Rushing costs the skip of the 4 hours left: 240 credits.
        Tap(player, Line + "inProgress/buttonRush");
        Tap(player, Yes);
        Assert.Equal(2, Game.ME["capital_ships"].count);
        Assert.Equal(1, Game.ME["capital_ships"][2].getInt("rarity"));
        // 240 credits for the rush leaving 260 means 500 before it.
        Assert.Equal(260, Game.ME.currency(Currency.CREDITS));
        // The finished build clears cs_start, and the begin button shows again.
        Assert.Equal(0, CsStart);
        Assert.Equal("Corvette", Label(Panel + "modalOohLala/textModalCaption"));
        Assert.NotNull(HeadlessPlayer.Existing(Line + "new/buttonBegin"));
        Assert.True(TestGame.RunUntil(() => !bar.gameObject.activeSelf, 5));
    }

    [Fact]
    public void ABoostTakesTheLevelFunctionsSecondsOffATeammatesBuildOnceAndABuildNeedsPlatinum()
    {
        HeadlessPlayer player = InShipyard("template-capital");
        // User 2 is the teammate whose build gets boosted.
        User vega = (User)Game.MODEL.get("2", "user");
        int left = ModalShipyard.capTimeLeft(vega);
        Assert.Equal(1, ModalShipyard.boostsAvailable);
        Tap(player, Line + "inProgress/buttonBoost");

        // The boost records the booster's id on the teammate's row.
        Assert.Equal(Game.ME.id, vega.val("cs_boosts").ToString());
        // 1800 seconds (30 minutes) come off; the extra 2 seconds allow for time passing between
        // the two reads.
        Assert.InRange(left - ModalShipyard.capTimeLeft(vega), 1800, 1802);
        Assert.EndsWith(" left, 1 boosts", Label(Line + "inProgress/timeLeft"));
        Assert.Equal(0, ModalShipyard.boostsAvailable);
        // Once the only boost is spent, the boost button is hidden by an alpha of 0 rather than
        // removed.
        Assert.Equal(0f, HeadlessPlayer.Existing(Line + "inProgress/buttonBoost").GetComponent<UIPanel>().alpha);

        // Without the 100 platinum the build does not begin: the player is offered the platinum for credits instead.
        Tap(player, Line + "new/buttonBegin");
        Tap(player, Yes);
        // This template has less than the 100 platinum, so the confirm leads to an offer to buy
        // platinum, and cs_start stays 0.
        Assert.Equal("Buy Platinum for 100 credits?", Description());
        Assert.Equal(0, CsStart);
    }

    [Fact]
    public void PrestigesTwoMaxedImmortalsForATokenAndRushesTheWait()
    {
        HeadlessPlayer player = InShipyard("template-capital");
        Tap(player, Panel + "modalShipyard/tabPrestige");
        // Each input slot is filled from the picker's first filled cell.
        Tap(player, Prestige + "inputOneButton");
        Tap(player, Picker + "0/full");
        Tap(player, Prestige + "inputTwoButton");
        Tap(player, Picker + "0/full");
        Assert.Equal("Prestige 1", Label(Prestige + "outputOneButton/textPrestigeLevel"));
        Assert.Equal("+ 5% base stats", Label(Prestige + "outputOneButton/textBonusStats"));

        Tap(player, Prestige + "combineButton/button");
        Tap(player, Yes);
        ParadigmRow ship = ModalShipyard.prestigingShip;
        // After the combine, a single ship row of type 5 is left.
        Assert.Equal(1, Game.ME["ships"].where("type", 5, "=").count);
        Assert.Equal(0, Game.ME.currency(Currency.PRESTIGE_TOKEN));
        Assert.InRange(ModalShipyard.presTimeLeft(), 14390, 14400);

        Tap(player, Prestige + "rushButton/button");
        Tap(player, Yes, 1);
        // The rush completes the prestige at once: level 1 and a cleared prestige_time.
        Assert.Equal(1, ship.getInt("prestige_level"));
        Assert.Equal(0, ship.getInt("prestige_time"));
        Assert.Equal(260, Game.ME.currency(Currency.CREDITS));
        Assert.Equal("Prestige 1", Label(Panel + "modalOohLala/textModalCaption"));
    }

    [Fact]
    public void EquipsAWeaponOnTheCapitalShipInAFleetAndItFightsWithItInARaid()
    {
        HeadlessPlayer player = CapitalInBay();
        Assert.Equal("capital_ships", Game.ME["fleet_slots"].get("1|8").getString("contains_type"));
        // The join row puts capital ship 1 into fleet 1.
        Assert.Equal(1, Game.ME["capital_ship_joins"][1].getInt("fleet"));
        Assert.Equal("Corvette", Label(Side + "page1/ship/textShipName"));
        // 24.00 is the ship's damage readout with no weapon fitted.
        Assert.Equal("24.00", Label(Side + "page1/ship/dpsReadOut/textLabelDamageValue"));

        Tap(player, Side + "page1/modWeapon/buttonAdd");
        Tap(player, Part + "empty/buttonUpgrade", 1);
        Tap(player, Picker + "0/full");
        // The picked weapon's row now names capital ship 1 as its host.
        Assert.Equal(1, Game.ME["capital_ship_weapons"][1].getInt("host"));
        // 40 damage at upgrade 3 gains level function 100's 20%, every 2 seconds.
        Assert.Equal("24.00", Label(Part + "full/dpsReadOut/textLabelDamageValue"));
        Tap(player, Side + "page2/buttonBack");
        // The ship's readout doubles from 24.00 to 48.00: the hull's 24 plus the weapon's 48 every
        // 2 seconds, which is 24 a second.
        Assert.Equal("48.00", Label(Side + "page1/ship/dpsReadOut/textLabelDamageValue"));

        // In a raid the capital ship fires its weapon at that damage, and the fleet wins.
        Tap(player, "BaseArea/meshMaker");
        Tap(player, "UI Root/screenMain/bottomRight/battleButton/button");
        Tap(player, Panel + "modalBattle/sharedBackgroundLarge/labe1/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle && BaseItem.ENEMY_SHIPS.Count == 3, 5));
        player.Execute("tap BaseArea/Players/902/Fleet_1/corsair");
        BaseCapitalShip capital = null;
        // The capital ship object is created only once the fleet deploys, so the test waits for
        // it.
        Assert.True(TestGame.RunUntil(() => (capital = BaseItem.ALL.OfType<BaseCapitalShip>().FirstOrDefault()) != null, 5));
        AIAttackingCapShipWeapon weapon = capital.vitals.subVitals.weapons.Single();
        Assert.Equal(48f, weapon.vitals.damagePerAttack.value);
        // attackReady turning false shows that the weapon has fired.
        Assert.True(TestGame.RunUntil(() => !weapon.vitals.attackReady, 10));
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context.getModule<WinLossManager>().status == WinLossManager.Status.Win, 20));
    }

    [Fact]
    public void AWeaponUpgradeRaisesItsDamageAndSixFusesRaiseTheHullToTheNextRarity()
    {
        HeadlessPlayer player = CapitalInBay();
        Tap(player, Side + "page1/modWeapon/buttonAdd");
        Tap(player, Part + "empty/buttonUpgrade", 1);
        Tap(player, Picker + "0/full");

        // Upgrade 4 costs 200 steel and adds another 10% of the 40 damage.
        Tap(player, Part + "full/buttonUpgrade");
        Tap(player, Panel + "modalUpgradeGeneral/background/upgradeButton");
        Assert.Equal(4, Game.ME["capital_ship_weapons"][1].getInt("upgrade"));
        // The upgrade leaves steel at 0, so the player had exactly the 200 it costs.
        Assert.Equal(0, Game.ME.currency(Currency.CURRENCY_ID.STEEL));
        // 40 damage raised by 20% plus 10% is 52, every 2 seconds: 26.00 a second.
        Assert.Equal("26.00", Label(Part + "full/dpsReadOut/textLabelDamageValue"));

        // Each fuse takes the Frigate's 4 remnants; the sixth makes the Corvette a Frigate, with a second weapon slot.
        Tap(player, Side + "page2/buttonBack");
        Tap(player, Side + "page1/hull/buttonUpgrade");
        for (int i = 1; i <= 5; i++)
        {
            Tap(player, Panel + "modalCapShipRarity/label" + i + "Attach");
        }
        Assert.Equal(5, Game.ME["capital_ships"][1].getInt("fuses"));
        // Five fuses are recorded, but the rarity stays 1 until the sixth.
        Assert.Equal(1, Game.ME["capital_ships"][1].getInt("rarity"));
        Tap(player, Panel + "modalCapShipRarity/label6Attach");
        Assert.Equal(2, Game.ME["capital_ships"][1].getInt("rarity"));
        Assert.Equal(1, Game.ME.currency(37));
        Assert.Equal("Frigate", Label(Side + "page1/ship/textShipName"));
        Assert.Equal("Frigate", Label(Panel + "modalOohLala/textModalCaption"));
        Tap(player, Side + "page1/modWeapon/buttonAdd");
        // The Frigate's second weapon slot is empty, so its add button shows.
        Assert.NotNull(HeadlessPlayer.Existing(Part + "empty/buttonUpgrade"));
    }
}
