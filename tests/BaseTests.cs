using System.Linq;
using UnityEngine;
using Xunit;

public class BaseTests
{
    const string Toaster = "UI Root/screenMain/bottomMid/sharedToaster";
    const string Upgrade = "UI Root/modalPanel/modalUpgradeModule/";

    [Fact]
    public void ThePlayerCollectsAndUpgradesAModuleOfTheBase()
    {
        HeadlessPlayer player = InBase();
        Assert.Equal(new[] { "commandCenter", "carbonExtractor", "carbonStorage" }, Modules().Select(m => m.name.Replace("(Clone)", "")));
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
        Assert.True(TestGame.RunUntil(() => Label(Toaster) == "Carbon Extractor (level 2)" && Buttons().Length == 2, 2));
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
        Assert.Equal(10, cells.Length);
        Assert.Contains(new Vector2(0, 2), cells);
        Assert.DoesNotContain(new Vector2(1, 1), cells);
        UICamera.Tap(ghosts[System.Array.IndexOf(cells, new Vector2(0, 2))]);
        Assert.True(TestGame.RunUntil(() => Game.ME["modules"].count == 4, 5));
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
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenVisit/topRight/background/textScreenVisiting") == "Visiting Vega  Base power 640", 5));
        Assert.Equal(Context.CONTEXT_MODE.VISIT, Game.CONTROLLER.context.mode);
        Assert.All(Modules(), m => Assert.Equal("2", m.row.rowSet.paradigmObject.id));
        Assert.Equal(3, Modules().Length);

        // A visitor's tap names the module and its level.
        player.Execute("tap BaseArea/Players/2/carbonExtractor");
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenVisit/bottomMid/toasterText") == "Carbon Extractor (level 3)", 2));

        player.Execute("tap UI Root/screenVisit/topLeft/homeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5));
    }

    static HeadlessPlayer InBase()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/bottomLeft/baseButton/background");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && Modules().Length == 3, 5));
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

    static string Label(string path) => Label(HeadlessPlayer.Existing(path));
}
