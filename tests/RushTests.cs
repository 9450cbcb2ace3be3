using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TestGame;

public class RushTests
{
    const string Drop = "BaseArea/New Game Object/";
    const string Summary = "UI Root/modalPanel/modalBattleSummaryNew/";
    const string Sector = "UI Root/modalPanel/modalSector/sharedBackgroundLarge/background/sharedTrayV/grid/chickletSectorLarge/background/sharedOrangeButton/button";
    const string Repair = "UI Root/modalPanel/modalRepairFleet/";

    static void SetMine(string set, string key, Dictionary<string, object> data)
    {
        Game.MODEL.apply(new List<object> { new Dictionary<string, object> { { "object", "user" }, { "object_id", Game.ME.id }, { "row_set", set }, { "key", key }, { "data", data } } });
    }

    static int Xp => Game.ME["ships"][1].getInt("xp") + Game.ME["ships"][2].getInt("xp");

    static BattleState.STATE State => Game.CONTROLLER.context.getModule<BattleState>().state;

    // The rush of sector 6 from the hub, its fleet deployed.
    static HeadlessPlayer InRush()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        SetMine("sectors", "5", new Dictionary<string, object> { { "type", 5 }, { "most_stars", 3 } });
        player.Execute("wait 0.5");
        player.Execute("tap UI Root/screenMain/bottomRight/sectorButton/button");
        player.Execute("tap " + Sector);
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextRush, 5));
        Assert.Equal(BattleState.STATE.PRE_BATTLE, State);
        player.Execute("tap BaseArea/meshMaker");
        Assert.True(TestGame.RunUntil(() => State == BattleState.STATE.BATTLE, 1));
        return player;
    }

    static string LootRow(string trigger, int enemies, string type, int count, int value, string subtype) =>
        "{\"drop_trigger\":\"" + trigger + "\",\"enemy_count\":" + enemies + ",\"drop_type\":\"" + type + "\",\"drop_count\":" + count
        + ",\"drop_value\":" + value + ",\"drop_subtype\":\"" + subtype + "\"}";

    // Sector 6, the next after sector 5, is a rush: from a portal come two waves of two corsairs and a boss, against a
    // pylon to defend. Each kill may drop loot of the sector's table and the last drops what is left and the chest; the
    // player taps the chest and every drop, one after another, and once all are picked the summary comes, before the
    // drops would be picked by themselves (6 s after the win).
    [Fact]
    public void ARushIsFoughtFromTheSectorModalToItsLootAndBack()
    {
        HeadlessPlayer player = InRush();
        Assert.Equal(6, Game.CONTROLLER.contextRush.sectorId);
        int prime = Game.ME.currency(6), omega = Game.ME.currency(5), xp = Xp;

        // The bar at the top shows how far the waves have come.
        player.Execute("wait 3");
        UIProgressBar bar = HeadlessPlayer.Existing("UI Root/uIScreenBattleNew/top/ProgressBar").GetComponent<UIProgressBar>();
        Assert.InRange(bar.value, 0.01f, 0.99f);

        // Deploying the fleet started the waves; when all are sent and destroyed the pylon stands: a win.
        Assert.True(TestGame.RunUntil(() => State == BattleState.STATE.COLLECT, 20));
        Assert.Equal(WinLossManager.Status.Win, Game.CONTROLLER.context.getModule<WinLossManager>().status);
        player.Execute("tap " + Drop + "dropChest");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Drop + "dropItemCommon") != null, 1));
        foreach (string name in new[] { "dropCurrencyMatterOmega", "dropXp", "dropCurrencyMatterPrime", "dropItemCommon" })
        {
            int n = 0;
            while (HeadlessPlayer.Existing(Drop + name + "#" + (n + 1)) != null) n++;
            for (; n > 0; n--) player.Execute("tap " + Drop + name + "#" + n);
        }
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Summary + "bottom/collectButton/button") != null, 3));
        Assert.NotNull(HeadlessPlayer.Existing(Summary + "top/textVictoryContainer"));
        Assert.Null(HeadlessPlayer.Existing(Summary + "top/textDefeatedContainer"));
        // Three XP drops of 30, whichever kill drops them.
        int dropped = Game.CONTROLLER.context.getModule<Droppables>().xp.getXPLog().Values.Sum();
        Assert.Equal(90, dropped);

        // The loot is the player's once collected: 20 of currency 6 and an XP card from the chest, the 10 of currency 5
        // and the XP that the corsairs dropped; the sector is won and its chest claimed.
        Tap(player, Summary + "bottom/collectButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5));
        Assert.Equal(prime + 20, Game.ME.currency(6));
        Assert.Equal(omega + 10, Game.ME.currency(5));
        Assert.Equal(4, Game.ME["xp_cards"][1].getInt("amount"));
        Assert.Equal(xp + dropped, Xp);
        Assert.Equal(3, Game.ME.sectorStars(6));
        Assert.Equal(1, Game.ME["sectors"][6].getInt("first_time_prize"));
    }

    // The fleet's only host ship was lost: before its next battle the fleet waits for the repair (60 s a level, 180 s
    // for level 3) or pays its skip cost, a credit a minute begun.
    [Fact]
    public void AFleetWhoseShipWasLostIsRepairedForCreditsBeforeItsNextBattle()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("wait 0.5");
        Game.CONTROLLER.server.ShipDestroyed(Game.ME["ships"][1], null);
        Assert.True(TestGame.RunUntil(() => Game.ME["ships"][1].getInt("destroy_time") > 0, 5));
        int credits = Game.ME.currency(1);
        player.Execute("tap UI Root/screenMain/bottomRight/sectorButton/button");
        player.Execute("tap " + Sector);
        Assert.Equal("Your fleet is heavily damaged.", Label(Repair + "textModalDescription"));
        Assert.Equal(" x3", Label(Repair + "sharedGreyButtonDamaged/iconTextDamaged"));
        Assert.StartsWith("Repairing: ", Label(Repair + "sharedTrayH/grid/chickletRepairFleet/textChickletTime"));

        // Going back starts no battle; paying does, once the server has repaired the ship.
        Tap(player, Repair + "sharedGreyButtonR/button");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalRepairFleet>() == null, 1));
        Assert.True(Game.CONTROLLER.context is ContextFleet);
        player.Execute("tap " + Sector);
        player.Execute("tap " + Repair + "sharedGreyButtonDamaged/button");
        Assert.Equal("x3", Label("UI Root/modalPanel/modalGeneral/sharedBackgroundSmall/background/upgradeDescriptionBox/cost/iconText"));
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle, 5));
        Assert.Equal(credits - 3, Game.ME.currency(1));
        Assert.Equal(0, Game.ME["ships"][1].getInt("destroy_time"));
    }

    // The pylon's fall fails the defence at once: the rush is lost, with nothing won.
    [Fact]
    public void ARushIsLostWhenThePylonFalls()
    {
        HeadlessPlayer player = InRush();
        BasePylon pylon = BaseItem.ALL.OfType<BasePylon>().Single();
        new DamageDealer(new DamageAmount(1000), pylon.gameObject, pylon.gameObject, false);
        Assert.Equal(WinLossManager.Status.Loss, Game.CONTROLLER.context.getModule<WinLossManager>().status);
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Summary + "bottom/collectButton/button") != null, 5));
        Assert.NotNull(HeadlessPlayer.Existing(Summary + "top/textDefeatedContainer"));
        Tap(player, Summary + "bottom/collectButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5));
        Assert.Equal(0, Game.ME.sectorStars(6));
    }

    // A kill drops loot with the chance of the group's loot left over its enemies (3 over 3: always), one of the drops
    // still left, each as often as its count; the last kill drops what is left but the chest's, which drops by itself,
    // once. A group without loot never drops, nor one whose loot the last kill has dropped.
    [Fact]
    public void KillsDropTheLootOfTheirGroupByItsCountsAndTheChestItsOwn()
    {
        DroppableLootTable table = new DroppableLootTable("[" + LootRow("ships", 3, "currency", 2, 5, "5") + "," + LootRow("ships", 3, "xp", 1, 30, "0")
            + "," + LootRow("interceptors", 5, "xp", 0, 30, "0") + "," + LootRow("chest", 0, "currency", 1, 20, "6") + "]");
        DroppableLootTableRoller roller = new DroppableLootTableRoller(table);
        List<LootDrop> drops = Enumerable.Range(0, 3).Select(i => roller.drop("ships")).ToList();
        Assert.Equal(new[] { "currency", "currency", "xp" }, drops.Select(d => d.dropType).OrderBy(t => t));
        Assert.Null(roller.drop("ships"));
        Assert.Null(roller.drop("interceptors"));
        Assert.Empty(table.dropAllRemainingLoot());
        LootDrop chest = Assert.Single(table.dropChest());
        Assert.Equal((20, "6"), (chest.value, chest.subtype));
        Assert.Empty(table.dropChest());

        table = new DroppableLootTable("[" + LootRow("ships", 3, "currency", 2, 5, "5") + "," + LootRow("chest", 0, "currency", 1, 20, "6") + "]");
        Assert.Equal(2, table.dropAllRemainingLoot().Count);
        Assert.Null(table.drop("ships"));
        Assert.Empty(table.dropAllRemainingLoot());
        Assert.Single(table.dropChest());
    }

    // A fleet is ready when its slowest ship is: a ship's repair takes 60 s a level from its loss. Its skip cost is a
    // credit a minute begun, free while the VIP lasts within its free time (60 s a VIP level); with a ship ready the
    // fleet may go without the others.
    [Fact]
    public void AFleetsRepairTakesItsSlowestShipAndItsSkipIsFreeWithinTheVipTime()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        int now = ServerTime.get();
        SetMine("ships", "1", new Dictionary<string, object> { { "destroy_time", now - 60 } });
        SetMine("ships", "3", new Dictionary<string, object> { { "fleet", 1 }, { "destroy_time", now - 30 } });
        ParadigmRow fleet = Game.ME["fleets"][1];
        Assert.InRange(Repairs.timeLeft(fleet), 119, 120);
        Assert.InRange(Repairs.shipTimeLeft(Game.ME["ships"][3]), 29, 30);
        Repairs repairs = new Repairs();
        Assert.False(repairs.readyForSync);
        SetMine("ships", "3", new Dictionary<string, object> { { "destroy_time", now - 61 } });
        Assert.True(repairs.readyForSync);

        Game.CONTROLLER.modalLauncher.repairFleet(fleet, e => { });
        Assert.Equal("Your fleet is damaged.", Label(Repair + "textModalDescription"));
        Assert.Equal(" x2", Label(Repair + "sharedGreyButtonL/iconText"));
        Tap(player, Repair + "sharedGreyButtonR/button");
        SetMine("users", "", new Dictionary<string, object> { { "vip", 2 }, { "vip_until", now + 100 } });
        bool engaged = false;
        Game.CONTROLLER.modalLauncher.repairFleet(fleet, e => engaged = e);
        Assert.Equal(" Free", Label(Repair + "sharedGreyButtonL/iconText"));
        Tap(player, Repair + "sharedGreyButtonM/button");
        Assert.True(engaged);
    }

    // From the settings the player picks the ship that the items burned go into, among those under their max level,
    // and clears it again: the inventory then picks one itself.
    [Fact]
    public void TheAutoBurnShipIsPickedFromTheInventoryAndCleared()
    {
        const string AutoBurn = "UI Root/modalPanel/modalAutoBurn/";
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/topRight/settings/icon");
        player.Execute("tap UI Root/modalPanel/modalSettings/autoBurnButton");
        player.Execute("tap " + AutoBurn + "shipChange");
        player.Execute("tap UI Root/modalPanel/modalInventory/sharedBackgroundLarge/gridBackground/gridArmoryPanel/gridArmory/0/full");
        Assert.True(TestGame.RunUntil(() => Game.ME["ships"].where("ab", 1).count == 1, 5));
        Assert.StartsWith("Burning into " + Game.ME["ships"].where("ab", 1).first().getString("name"), Label(AutoBurn + "textModalShipDetails"));
        Assert.Null(Modal.GetModal<ModalInventory>());

        player.Execute("tap " + AutoBurn + "shipClear");
        Assert.True(TestGame.RunUntil(() => Game.ME["ships"].where("ab", 1).count == 0, 5));
        Assert.StartsWith("None chosen", Label(AutoBurn + "textModalShipDetails"));
    }
}
