using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static TestGame;

public class BaseTests
{
    const string Toaster = "UI Root/screenMain/bottomMid/sharedToaster";
    const string Upgrade = "UI Root/modalPanel/modalUpgradeModule/";

    [Fact]
    public void ThePlayerCollectsAndUpgradesAModuleOfTheBase()
    {
        HeadlessPlayer player = InBase();
        Assert.Equal(new[] { "commandCenter", "carbonExtractor", "carbonStorage", "laserTurret" }, Modules().Select(m => m.name.Replace("(Clone)", "")));
        Assert.All(Modules(), m => Assert.NotNull(m.cBar));
        Assert.Equal(2000.ToString("N0"), Label("UI Root/screenMain/topLeft/carbon/amount"));

        // The extractor has made its capacity (impact2_func at level 1): the tap collects it and focuses the module.
        BaseModule extractor = Tap(player, "carbonExtractor");
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(2) == 2300, 5));
        Assert.Contains("+300 Carbon", extractor.OneUpLog.Keys);
        Assert.Equal(new[] { "Move", "Upgrade" }, Buttons());

        TapButton("Upgrade");
        Assert.Equal("Upgrade Carbon Extractor to level 2", Label(Upgrade + "textModalTitle"));
        Assert.Equal("200", Label(Upgrade + "singleTrayPanel/sharedIconWidgetRight/iconText"));
        player.Execute("tap " + Upgrade + "singleTrayPanel/button");
        Assert.True(TestGame.RunUntil(() => extractor.row.getInt("cons_start") > 0 && Buttons().Length == 3, 5));
        Assert.Equal(2, extractor.row.getInt("upgrade"));
        Assert.Equal(2100, Game.ME.currency(2));
        Assert.Equal(new[] { "Move", "Cancel", "Rush" }, Buttons());
        Assert.NotNull(HeadlessPlayer.Existing("constructionBar"));

        // Rushing asks first, then pays the skip cost of the seconds left in credits.
        TapButton("Rush");
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => extractor.row.getInt("cons_start") == 0 && HeadlessPlayer.Existing("constructionBar") == null, 5));
        Assert.Equal(499, Game.ME.currency(1));
        Assert.True(TestGame.RunUntil(() => Label(Toaster) == "Carbon Extractor (level 2)" && Buttons().Length == 2, 5));

        // A tap on a ship of the fleet in the base takes the module's buttons away.
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/Fleet_1/raptor");
        Assert.True(TestGame.RunUntil(() => Buttons().Length == 0, 5));
    }

    [Fact]
    public void AnUpgradeIsPaidBeforeItIsBuiltAndGivenBackWhenCancelled()
    {
        HeadlessPlayer player = InBase();

        // The command center's next level costs more carbon than the player has: nothing is built.
        BaseModule center = Tap(player, "commandCenter");
        TapButton("Upgrade");
        Assert.Equal("2500", Label(Upgrade + "doubleTrayPanel/sharedIconWidgetRight/iconText"));
        player.Execute("tap " + Upgrade + "doubleTrayPanel/button");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing("UI Root/modalPanel/modalUpgradeModule") == null, 5));
        TestGame.RunUntil(() => false, 0.5f);
        Assert.Equal(1, center.row.getInt("upgrade"));
        Assert.Equal(0, center.row.getInt("cons_start"));
        Assert.Equal(2000, Game.ME.currency(2));
        Assert.Equal(new[] { "Move", "Upgrade" }, Buttons());

        // The storage's upgrade is paid when it begins; cancelling it gives the carbon back at the old level.
        BaseModule storage = Tap(player, "carbonStorage");
        TapButton("Upgrade");
        player.Execute("tap " + Upgrade + "singleTrayPanel/button");
        Assert.True(TestGame.RunUntil(() => storage.row.getInt("cons_start") > 0, 5));
        Assert.Equal(1700, Game.ME.currency(2));
        TestGame.RunUntil(() => Buttons().Length == 3, 2);
        TapButton("Cancel");
        Assert.True(TestGame.RunUntil(() => storage.row.getInt("cons_start") == 0 && Buttons().Length == 2, 5));
        Assert.Equal(1, storage.row.getInt("upgrade"));
        Assert.Equal(2000, Game.ME.currency(2));
    }

    [Fact]
    public void AModuleBoughtInTheShopIsPlacedOnAFreeCellAndBuiltByItsTimer()
    {
        HeadlessPlayer player = InBase();
        player.Execute("tap UI Root/screenMain/topRight/shop/icon");
        player.Execute("tap UI Root/modalPanel/modalShop/mainScreen/bottomLeftBox");
        const string Shop = "UI Root/modalPanel/modalShop/categoryScreen/sharedTrayH/grid/";
        // One more extractor is allowed at command center level 1, a second storage only at level 2.
        Assert.Equal("1/2", Label(Shop + "1_100100/sharedPlaceHolderImageBox/cornerText"));
        Assert.Equal("Command center level 2 needed", Label(Shop + "2_10002/sharedPlaceHolderImageBox/cornerText"));
        player.Execute("tap " + Shop + "1_100100/sharedOrangeButton/button");

        // The cells offered are the free ones next to the modules.
        BaseArea area = Game.CONTROLLER.context.getModule<BaseArea>();
        GameObject[] ghosts = EngineLoop.AllSceneObjects().Where(o => o.m_Components.OfType<BaseDummy>().Any()).ToArray();
        Vector2[] cells = ghosts.Select(o => area.spaceToGrid(o.transform.position)).Select(p => new Vector2(p.x, p.z)).ToArray();
        Assert.Equal(12, cells.Length);
        Assert.Contains(new Vector2(0, 2), cells);
        Assert.DoesNotContain(new Vector2(1, 1), cells);
        UICamera.Tap(ghosts[System.Array.IndexOf(cells, new Vector2(0, 2))]);
        Assert.True(TestGame.RunUntil(() => Game.ME["modules"].count == 5, 5));
        ParadigmRow built = Game.ME["modules"].where("x", 0).where("z", 2).first();
        Assert.Equal(3, built.getInt("type"));
        Assert.True(built.getInt("cons_start") > 0);
        Assert.Equal(200, Game.ME.currency(3));
        Assert.Equal(2, Modules().Count(m => m.name == "carbonExtractor(Clone)"));

        // Level 1 of an extractor takes a second to build (duration_func); then its bar goes.
        for (int i = 0; i < 8 && built.getInt("cons_start") > 0; i++) player.Frames(0.5f);
        Assert.Equal(0, built.getInt("cons_start"));
        Assert.Null(HeadlessPlayer.Existing("constructionBar"));
    }

    [Fact]
    public void ThePlayerVisitsAnotherBaseFromTheLeaderboard()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/topRight/leaders/icon");
        // The first board's rows offer a view of the fleet, the base board's a visit.
        Assert.True(TestGame.RunUntil(() => LabelObject("actionButton", "View") != null, 5));
        player.Execute("tap UI Root/modalPanel/modalLeaderboard/tab_base/button");
        Assert.True(TestGame.RunUntil(() => Label(LabelObject("playerName", "Vega")?.transform.parent.Find("actionButton").gameObject) == "Visit", 5));
        UICamera.Tap(LabelObject("playerName", "Vega").transform.parent.Find("actionButton").gameObject);
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenVisit/topRight/background/textScreenVisiting") == "Visiting Vega  Base power 4800", 5));
        Assert.Equal(Context.CONTEXT_MODE.VISIT, Game.CONTROLLER.context.mode);
        Assert.All(Modules(), m => Assert.Equal("2", m.row.rowSet.paradigmObject.id));
        Assert.Equal(3, Modules().Length);

        // A visitor's tap names the module and its level.
        player.Execute("tap BaseArea/Players/2/carbonExtractor");
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenVisit/bottomMid/toasterText") == "Carbon Extractor (level 3)", 5));

        player.Execute("tap UI Root/screenVisit/topLeft/homeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5));

        // A player whose fleets all have power 0 is viewed with the first fleet shown.
        GameServer.TestPut("2", "fleets", "1", new JsonObject { ["power"] = 0 });
        player.Execute("tap UI Root/screenMain/topRight/leaders/icon");
        Assert.True(TestGame.RunUntil(() => LabelObject("playerName", "Vega") != null, 5));
        UICamera.Tap(LabelObject("playerName", "Vega").transform.parent.Find("actionButton").gameObject);
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenVisit/topRight/background/textScreenVisiting") == "Visiting Vega  Fleet power 0", 5));
        Assert.Equal(1, Game.CONTROLLER.contextFleet.getModule<FleetHubFleetSelector>().current.getInt("id"));
    }

    [Fact]
    public void ThePlayerUpgradesTheCommandCenterClaimsItsBonusAndUnlocksMoreModules()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        GameServer.TestPut(Game.ME.id, "currencies", "2", new JsonObject { ["type"] = 2, ["amount"] = 3000 });
        InBase(player);
        BaseModule center = Tap(player, "commandCenter");
        TapButton("Upgrade");
        // The next level allows one more carbon storage and one more laser turret (module_maximums).
        Assert.Equal(new[] { "moduleCarbonStorage", "moduleLaserTurret" }, EngineLoop.AllSceneObjects().Where(o => o.activeInHierarchy && o.name == "icon"
            && o.transform.parent.parent.parent.parent.name == "higherDarkBox").Select(o => o.GetComponent<UISprite>().spriteName).OrderBy(n => n));
        player.Execute("tap " + Upgrade + "doubleTrayPanel/button");
        Assert.True(TestGame.RunUntil(() => center.row.getInt("cons_start") > 0 && Buttons().Length == 3, 5));
        // The upgrade is tracked user-wide too, with its bar on the module.
        Assert.Equal(1, System.Convert.ToInt32(Game.ME.val("upgrade_module_id")));
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing("BaseArea/Players/" + Game.ME.id + "/commandCenter/constructionBar") != null, 3));

        TapButton("Rush");
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => center.row.getInt("c_bonus") == 1, 5));
        // The user's tracker claims the rushed upgrade too: its bar goes.
        Assert.True(TestGame.RunUntil(() => System.Convert.ToInt32(Game.ME.val("upgrade_module_id")) == 0 && HeadlessPlayer.Existing("BaseArea/Players/" + Game.ME.id + "/commandCenter/constructionBar") == null, 3));
        // The new level's bonus waits on the module (its check icon); a tap shows the new level, and its claim the
        // bonus behind curtains.
        System.Func<int> checks = () => EngineLoop.AllSceneObjects().Count(o => o.name == "resourceIndicator(Clone)" && o.GetComponent<BillboardObject>().trackedObject == center.gameObject);
        Assert.Equal(1, checks());
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/commandCenter");
        Assert.True(TestGame.RunUntil(() => Label("UI Root/modalPanel/modalModuleUpgraded/newLevel") == "2", 5));
        TestGame.Tap(player, "UI Root/modalPanel/modalModuleUpgraded/claimButton");
        Assert.True(TestGame.RunUntil(() => Label("UI Root/modalPanel/modalItemsReceived/sharedOrangeButton/textButtonCollect") == "Reveal all", 5));
        Assert.Equal(548, Game.ME.currency(1));
        Assert.Equal(0, center.row.getInt("c_bonus"));
        TestGame.RunUntil(() => false, 0.2f);
        Assert.Equal(0, checks());

        // The shop now offers a second carbon storage.
        player.Execute("tap UI Root/modalPanel/modalItemsReceived/sharedBackgroundLarge/sharedCloseButton/background");
        player.Execute("tap UI Root/screenMain/topRight/shop/icon");
        player.Execute("tap UI Root/modalPanel/modalShop/mainScreen/bottomLeftBox");
        Assert.Equal("1/2", Label("UI Root/modalPanel/modalShop/categoryScreen/sharedTrayH/grid/1_100150/sharedPlaceHolderImageBox/cornerText"));
    }

    [Fact]
    public void AnExtractorsResourcesAreCollectedByATapWhenReadyOrAtOnceForCredits()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // Two planetary extractors hold a won planet's resources: one for two hours at 60 an hour (due), one from now.
        long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        foreach ((string id, long start, string payout, int x) in new[] { ("5", now - 7200, "{\"5\":40,\"6\":20}", 0), ("6", now, "{\"5\":60}", 2) })
            GameServer.TestPut(Game.ME.id, "modules", id, new JsonObject { ["id"] = int.Parse(id), ["type"] = 6, ["upgrade"] = 1, ["cons_start"] = 0, ["ex_time_start"] = start,
                ["ex_payout_ml"] = payout, ["currency_stored"] = 0, ["c_bonus"] = 0, ["x"] = x, ["z"] = 2 });
        InBase(player);
        string first = "BaseArea/Players/" + Game.ME.id + "/planetaryExtractor";
        System.Func<string, string> bar = path => EngineLoop.AllSceneObjects().Where(o => o.name == "extractionBar" && o.GetComponent<BillboardObject>().trackedObject == HeadlessPlayer.Existing(path))
            .Select(o => o.GetComponentInChildren<UnityEngine.UI.Text>().text).FirstOrDefault();
        Assert.True(TestGame.RunUntil(() => bar(first) == "Ready" && bar(first + "#2") != null, 5));

        // A tap collects the due one's resources.
        player.Execute("tap " + first);
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(5) == 40 && Game.ME.currency(6) == 20 && bar(first) == null, 5));

        // The other offers to finish at once, for the skip cost of its hour left (level function 2: a credit a minute).
        BaseModule busy = Tap(player, "planetaryExtractor#2");
        Assert.Equal(new[] { "Move", "Instant" }, Buttons());
        TapButton("Instant");
        Assert.Equal("x60", Label("UI Root/modalPanel/modalGeneral/sharedBackgroundSmall/background/upgradeDescriptionBox/cost/iconText"));
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(5) == 100 && busy.row.getInt("ex_time_start") == 0, 5));
        Assert.Equal(440, Game.ME.currency(1));
    }

    [Fact]
    public void NanobotsEarnedByTheDefenseAreClaimedOnEnteringTheBaseAndBuyATurretsNextLevel()
    {
        // The default player's defense fought three raids and destroyed three ships while the player was away; a
        // sector 11 star allows nanobot upgrades.
        HeadlessPlayer player = InBase();
        const string Notice = "UI Root/modalPanel/modalAttackNoticeBots/";
        Assert.True(TestGame.RunUntil(() => Label(Notice + "bigAmount") != null, 5));
        // 2 wins, 1 loss and 3 ships make 15 nanobots (level functions 34-36), of which the storage (50) takes 10.
        Assert.Equal(new[] { "2", "1", "3", "+10 Nanobots", "x50" }, new[] { "raidsWonValue", "raidsLostValue", "shipsValue", "bigAmount", "balanceValue" }.Select(n => Label(Notice + n)));
        Assert.Equal(0, Game.ME["nanobots"].first().getInt("wins"));
        // The full log shows the three raids, the lost one first with the carbon taken.
        TestGame.Tap(player, Notice + "viewLogButton/button");
        Assert.Equal(new[] { "Defeat", "Victory", "Victory" }, EngineLoop.AllSceneObjects().Where(o => o.name == "victoryTitle").Select(Label));
        Assert.Equal(new[] { "150" }, EngineLoop.AllSceneObjects().Where(o => o.name == "iconText" && o.transform.parent.name.StartsWith("chickletMessageReward")).Select(Label));
        player.Execute("tap UI Root/modalPanel/modalMessages/sharedBackgroundLarge/sharedCloseButton/background");
        // The storage's next level (level function 38) costs 100 credits.
        player.Execute("tap " + Notice + "upgradeButton/button");
        Assert.True(TestGame.RunUntil(() => Label(Notice + "textModalUpgrade") == "Nanobot storage: 100", 5));
        Assert.Equal(400, Game.ME.currency(1));
        player.Execute("tap " + Notice + "collectButton/button");

        // A turret's next level is bought at once with nanobots (level function 42), and its bonus claimed.
        BaseModule turret = Tap(player, "laserTurret");
        Assert.Equal(new[] { "Move", "Upgrade", "Nanobots" }, Buttons());
        TapButton("Nanobots");
        Assert.Equal("20", Label(Upgrade + "singleTrayPanel/sharedIconWidgetLeft/iconText"));
        player.Execute("tap " + Upgrade + "singleTrayPanel/button");
        Assert.True(TestGame.RunUntil(() => Label("UI Root/modalPanel/modalModuleUpgraded/newLevel") == "2", 5));
        Assert.Equal(30, Game.ME.currency(10));
        Assert.Equal(0, turret.row.getInt("cons_start"));
        TestGame.Tap(player, "UI Root/modalPanel/modalModuleUpgraded/claimButton");
        Assert.True(TestGame.RunUntil(() => Label("UI Root/modalPanel/modalItemsReceived/textModalRecieved") == "1 items received", 5));
        Assert.Equal(405, Game.ME.currency(1));
    }

    [Fact]
    public void TheDefenseCooldownIsRepairedForTheCreditsOfItsSecondsLeftOnlyWhenThePlayerHasThem()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        GameServer.TestPut(Game.ME.id, "users", "", new JsonObject { ["defense_cnode"] = 30, ["defense_ctime"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
        GameServer.TestPut(Game.ME.id, "currencies", "1", new JsonObject { ["type"] = 1, ["amount"] = 20 });
        bool? repaired = null;
        System.Action ask = () => Game.CONTROLLER.server.GetMe(s => new ResolveDefenseCooldown(() => repaired = true, () => repaired = false), false);
        const string Cost = "UI Root/modalPanel/modalGeneral/sharedBackgroundSmall/background/upgradeDescriptionBox/cost/iconText";
        const string Repair = "UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button";

        // 30 minutes left cost 30 credits (level function 2): with 20 the repair is refused.
        ask();
        Assert.True(TestGame.RunUntil(() => Label(Cost) == "x30", 5));
        TestGame.Tap(player, Repair);
        Assert.True(TestGame.RunUntil(() => repaired == false, 5));
        Assert.True(Game.ME.defenseCooldownLeft > 1700);

        GameServer.TestPut(Game.ME.id, "currencies", "1", new JsonObject { ["type"] = 1, ["amount"] = 100 });
        repaired = null;
        ask();
        Assert.True(TestGame.RunUntil(() => repaired == null && Label(Cost) == "x30" && Game.ME.currency(1) == 100, 5));
        TestGame.Tap(player, Repair);
        Assert.True(TestGame.RunUntil(() => repaired == true, 5));
        Assert.Equal(0, Game.ME.defenseCooldownLeft);
        Assert.Equal(70, Game.ME.currency(1));
    }

    [Fact]
    public void TheUsersConstructionTrackerFollowsOneUpgradeAtATime()
    {
        HeadlessPlayer player = InBase();
        System.Func<int> tracked = () => System.Convert.ToInt32(Game.ME.val("upgrade_module_id"));
        System.Func<string, bool> bar = module => HeadlessPlayer.Existing("BaseArea/Players/" + Game.ME.id + "/" + module + "/constructionBar") != null;
        foreach (string module in new[] { "carbonStorage", "carbonExtractor" })
        {
            Tap(player, module);
            TapButton("Upgrade");
            player.Execute("tap " + Upgrade + "singleTrayPanel/button");
            Assert.True(TestGame.RunUntil(() => Buttons().Length == 3, 5));
        }
        // The storage's upgrade, begun first, is tracked while it runs.
        Assert.Equal(3, tracked());
        Assert.True(TestGame.RunUntil(() => bar("carbonStorage"), 3));
        Assert.False(bar("carbonExtractor"));

        // Once it is cancelled the tracker claims it and moves on to the extractor's.
        Tap(player, "carbonStorage");
        TapButton("Cancel");
        Assert.True(TestGame.RunUntil(() => tracked() == 2 && !bar("carbonStorage") && bar("carbonExtractor"), 5));
        Assert.Equal(1, Game.ME["modules"][3].getInt("upgrade"));
    }

    static HeadlessPlayer InBase(HeadlessPlayer player = null)
    {
        player ??= TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/bottomLeft/baseButton/background");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && Modules().Length == Game.ME["modules"].count, 5));
        return player;
    }

    static BaseModule[] Modules() => EngineLoop.AllSceneObjects().SelectMany(o => o.m_Components.OfType<BaseModule>()).ToArray();

    // A tap on the module in the scene, as a finger gives it; the module is focused.
    static BaseModule Tap(HeadlessPlayer player, string module)
    {
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/" + module);
        BaseModule m = HeadlessPlayer.Existing("BaseArea/Players/" + Game.ME.id + "/" + module).GetComponent<BaseModule>();
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context.getModule<BaseState>().focussed == m.gameObject && Buttons().Length > 0, 5));
        return m;
    }

    // The toaster's buttons (not those fading out) share one name: the player tells them by their labels.
    static GameObject[] ButtonLabels() => EngineLoop.AllSceneObjects().Where(o => o.activeInHierarchy && o.name == "label" && o.transform.parent.parent.name == "buttonContainer"
        && o.transform.parent.gameObject.m_Components.OfType<BoxCollider>().All(c => c.enabled)).ToArray();

    static string[] Buttons() => ButtonLabels().Select(Label).ToArray();

    static void TapButton(string label)
    {
        UICamera.Tap(ButtonLabels().First(o => Label(o) == label).transform.parent.Find("background").gameObject);
        TestGame.RunUntil(() => false, 0.2f);
    }

    static GameObject LabelObject(string name, string text) => EngineLoop.AllSceneObjects()
        .FirstOrDefault(o => o.activeInHierarchy && o.name == name && Label(o) != null && Label(o).EndsWith(text));

    static string Label(GameObject o) => o?.m_Components.OfType<UILabel>().FirstOrDefault()?.text;

    static string Label(string path) => TestGame.Label(path);
}
