using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static TestGame;

public class RaidTests
{
    const string Battle = "UI Root/modalPanel/modalBattle/sharedBackgroundLarge/";
    const string Continue = "UI Root/modalPanel/modalBattleSummary/continueButton/button";
    const string Extract = "UI Root/modalPanel/modalExtractResources";
    // The battle screen's count of the loot left to take.
    const string Loot = "UI Root/uIScreenBattleNew/topRight/trayTopRight/grid/chickletScreenBattleLoot/textChickletIconValue";

    // A base raid from the hub's battle button: the base nearest the player's is Orion's (user 3): a command center,
    // a carbon extractor holding 100 carbon, a storage holding 400 and a laser turret; a fifth of each store is exposed.
    static HeadlessPlayer StartBaseRaid()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("wait 0.5");
        player.Execute("tap UI Root/screenMain/bottomRight/battleButton/button");
        player.Execute("tap " + Battle + "label2/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle && Modules().Length == 4, 5));
        Assert.Equal("3", Game.CONTROLLER.contextBattle.host.id);
        EngineLoop.Frame();
        return player;
    }

    // A planet raid from the battle button of the player's base, which has a planetary extractor; the first planet of
    // a new game's turn is two corsairs over 60 omega and 30 prime.
    static HeadlessPlayer StartPlanetRaid()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        ContextLoader.PLANETARY_INDEX = 3;
        GameServer.TestPut(Game.ME.id, "modules", "5", new JsonObject { ["id"] = 5, ["type"] = 6, ["upgrade"] = 1, ["cons_start"] = 0, ["ex_time_start"] = 0,
            ["currency_stored"] = 0, ["c_bonus"] = 0, ["x"] = 0, ["z"] = 2 });
        player.Execute("wait 0.5");
        player.Execute("tap UI Root/screenMain/bottomLeft/baseButton/background");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && Game.ME["modules"].count == 5, 5));
        player.Execute("tap UI Root/screenMain/bottomRight/battleButton/button");
        player.Execute("tap " + Battle + "label3/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle && BaseItem.ENEMY_SHIPS.Count == 2, 5));
        return player;
    }

    static BaseModule[] Modules() => BaseItem.ALL.OfType<BaseModule>().ToArray();

    static BaseModule Module(string model) => Modules().First(m => m.name == model + "(Clone)");

    static float Hit(BaseItem item, float damage) => new DamageDealer(new DamageAmount(damage), item.gameObject, item.gameObject, false).dealt;

    static int Stars => Game.CONTROLLER.context.getModule<BattleStars>().starCount();

    static bool ContinueShown() => HeadlessPlayer.Existing(Continue)?.GetComponentsInChildren<UIEventListener>().Length > 0;

    // Deploys the fleet where the tap lands and loses it at once.
    static void LoseFleet(HeadlessPlayer player, string tap)
    {
        player.Execute("tap " + tap);
        EngineLoop.Frame();
        foreach (BaseCraft craft in BaseItem.ALL.OfType<BaseCraft>().Where(c => c.friendly).ToArray())
        {
            Hit(craft, 1000);
        }
        Assert.True(TestGame.RunUntil(ContinueShown, 5));
    }

    // The fleet deployed on the base destroys it while the turret shoots back; the summary shows the carbon stolen,
    // which the player has, and Orion's stores have lost it.
    [Fact]
    public void ABaseRaidIsFoughtFromTheHubToItsSummaryAndTheStolenCarbonReachesThePlayer()
    {
        HeadlessPlayer player = StartBaseRaid();
        Assert.Equal("Destroy Orion's base", Label("UI Root/uIScreenBattleNew/topLeft/trayBattleObjective/grid/chickletScreenBattleObjective/textBattleObjective"));
        Assert.Equal("100", Label(Loot));

        player.Execute("tap BaseArea/Players/3/carbonStorage");
        Assert.True(TestGame.RunUntil(() => Label(Loot) == "20", 30));
        Assert.True(TestGame.RunUntil(ContinueShown, 90));
        Assert.Equal("Victory", Label("UI Root/modalPanel/modalBattleSummary/textModalTitle"));
        Assert.Equal("x100", Label("UI Root/modalPanel/modalBattleSummary/higherTrayHorizontal/grid/chickletItemReceivedSmall/textChickletCurrency"));
        Assert.Contains(BaseItem.ALL.OfType<BaseCraft>(), c => c.friendly && c.vitals.platingRemaining < c.vitals.plating.value);
        Assert.Equal(2100, Game.ME.currency(2));
        Assert.Equal(80, Game.CONTROLLER.contextBattle.host["modules"][2].getInt("currency_stored"));
        Assert.Equal(320, Game.CONTROLLER.contextBattle.host["modules"][3].getInt("currency_stored"));

        player.Execute("tap " + Continue);
        player.Execute("tap " + Continue);
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5));
    }

    // Each hit takes the share of a module's hidden carbon that its damage has reached (80 of the storage's 400 are
    // hidden); a lost raid keeps what was taken, and the defender counts the raid as won.
    [Fact]
    public void AModuleYieldsItsHiddenCarbonInProportionToItsDamageAndALostRaidKeepsIt()
    {
        HeadlessPlayer player = StartBaseRaid();
        BaseModule storage = Module("carbonStorage");
        Hit(storage, 180);
        Assert.Equal("76", Label(Loot));
        Hit(storage, 120);
        Assert.Equal("60", Label(Loot));

        LoseFleet(player, "BaseArea/Players/3/laserTurret");
        Assert.Equal(0, Stars);
        Assert.Equal("Defeat", Label("UI Root/modalPanel/modalBattleSummary/textModalTitle"));
        Assert.Equal(2040, Game.ME.currency(2));
        Assert.Equal(360, Game.CONTROLLER.contextBattle.host["modules"][3].getInt("currency_stored"));
        Assert.Equal(1, Game.CONTROLLER.contextBattle.host["nanobots"][1].getInt("wins"));
    }

    // Half the modules give a star, all of them a second; the command center gives one of its own; 3 stars win.
    [Fact]
    public void BaseRaidStarsFollowTheShareOfModulesDestroyedAndTheCommandCenter()
    {
        StartBaseRaid();
        Hit(Module("carbonStorage"), 1000);
        Assert.Equal(0, Stars);
        Hit(Module("commandCenter"), 1000);
        Assert.Equal(2, Stars);
        Hit(Module("laserTurret"), 1000);
        Assert.Equal(2, Stars);
        Assert.Equal(WinLossManager.Status.Incomplete, Game.CONTROLLER.context.getModule<WinLossManager>().status);
        Hit(Module("carbonExtractor"), 1000);
        Assert.Equal(3, Stars);
        Assert.Equal(WinLossManager.Status.Win, Game.CONTROLLER.context.getModule<WinLossManager>().status);
    }

    // The planet's fleet destroyed gives 3 stars; back at the base its resources wait for an extractor, which extracts
    // them from then on (60 an hour). The next planet raid finds the extractor busy and frees it first for the skip
    // cost of its time left (90 minutes: 90 credits), which gives its resources at once.
    [Fact]
    public void APlanetRaidIsWonAndItsResourcesAreExtractedAtTheBase()
    {
        HeadlessPlayer player = StartPlanetRaid();
        Assert.Equal("60", Label(Loot));
        player.Execute("tap BaseArea/Players/-92/Fleet_1/corsair");
        Assert.True(TestGame.RunUntil(ContinueShown, 60));
        Assert.Equal("Victory", Label("UI Root/modalPanel/modalBattleSummary/textModalTitle"));
        player.Execute("tap " + Continue);

        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Extract) != null && Game.CONTROLLER.context is ContextBase, 5));
        player.Execute("wait 0.5");
        Assert.Equal("60", Label(Extract + "/topLeftBox/sharedTrayV/grid/sharedIconWidget/textChickletValue"));
        const string Chicklet = Extract + "/extractorTrayVertical/container/table/extractorTrayV/grid/chickletExtractResources/";
        Assert.Equal("Level 1 Planetary Extractor", Label(Chicklet + "background/textChickletLevel"));
        Assert.Equal("1 hour 30 minutes", Label(Chicklet + "sharedIconWidget/textChickletBusy"));
        player.Execute("tap " + Chicklet + "sharedGreyButton/button");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Extract) == null && HeadlessPlayer.Existing("extractionBar") != null, 5));
        ParadigmRow extractor = Game.ME["modules"][5];
        Assert.Equal("{\"5\":60,\"6\":30}", extractor.getString("ex_payout_ml"));
        Assert.Equal(0, Game.ME["extractor"].count);

        player.Execute("tap UI Root/screenMain/bottomRight/battleButton/button");
        player.Execute("tap " + Battle + "label3/sharedOrangeButton/button");
        Assert.Equal("x90", Label("UI Root/modalPanel/modalGeneral/sharedBackgroundSmall/background/upgradeDescriptionBox/cost/iconText"));
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle && BaseItem.ENEMY_SHIPS.Count == 3, 5));
        Assert.Equal(new[] { 60, 30, 410 }, new[] { 5, 6, 1 }.Select(Game.ME.currency));
        Assert.Equal(0, extractor.getInt("ex_time_start"));
    }

    // Without an extractor no planet raid begins; one of fewer than 3 stars leaves nothing to extract.
    [Fact]
    public void APlanetsResourcesAreExtractedOnlyWithAnExtractorAndAfterThreeStars()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("wait 0.5");
        player.Execute("tap UI Root/screenMain/bottomRight/battleButton/button");
        player.Execute("tap " + Battle + "label3/sharedOrangeButton/button");
        Assert.Equal("Build a planetary extractor to raid planets.", Label("UI Root/modalPanel/modalGeneral/sharedBackgroundSmall/background/textModalDescription"));
        TestGame.RunUntil(() => false, 0.5f);
        Assert.IsType<ContextFleet>(Game.CONTROLLER.context);

        player = StartPlanetRaid();
        Hit(BaseItem.ENEMY_SHIPS[0], 1000);
        LoseFleet(player, "BaseArea/Players/-92/Fleet_1/corsair");
        Assert.Equal(1, Stars);
        player.Execute("tap " + Continue);
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase, 5));
        TestGame.RunUntil(() => false, 0.5f);
        Assert.Null(HeadlessPlayer.Existing(Extract));
        Assert.Equal(0, Game.ME["extractor"].count);
    }
}
