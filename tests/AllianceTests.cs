using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class AllianceTests
{
    const string Join = "UI Root/modalPanel/modalAllianceJoin/";
    const string Manage = "UI Root/modalPanel/modalAllianceManageNew/sharedBackgroundLarge/background/";
    const string Operations = "UI Root/modalPanel/modalAllianceOperations/sharedBackgroundLarge/";
    const string Contribute = "UI Root/modalPanel/modalContributeAPGeneral/sharedBackgroundSmall/";

    [Fact]
    public void APlayerFoundsAnAllianceFromTheHubAndReachesItsBase()
    {
        HeadlessPlayer player = OpenAllianceButton();
        player.Execute("tap " + Join + "sharedBackgroundLarge/tabCreate");
        player.Execute("type " + Join + "create/nameInput Nova Guard");
        player.Execute("tap " + Join + "create/fpRightButton");
        player.Execute("tap " + Join + "create/createButton");

        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ALLIANCE, 5));
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenAlliance/bottomMid/sharedAllianceInfo/textScreenAllianceName") == "Nova Guard", 2));
        Assert.Equal(2, Game.ME.alliance["members"][Game.ME.id].getInt("rank"));
        Assert.Equal(1000, Game.ME.currency(2));
        Assert.Equal(1, Game.ME["capital_ships"].count);
        Assert.NotNull(HeadlessPlayer.Existing("BaseArea/Players/" + Game.ME.id + "/aHeadquarters"));
    }

    [Fact]
    public void AFullAllianceIsNotOfferedAndAnInviteOnlyOneRefusesTheJoin()
    {
        HeadlessPlayer player = OpenAllianceButton();
        Assert.Equal(new[] { "Star Wardens", "Iron Veil" }, Labels("textChickletName"));

        player.Execute("type " + Join + "join/searchInput iron");
        Assert.True(TestGame.RunUntil(() => Labels("textChickletName").SequenceEqual(new[] { "Iron Veil" }), 2));
        player.Execute("tap " + Join + "join/sharedTrayV/grid/chickletAllianceJoin(Clone)/joinButton");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "info/buttonJoin/button") != null, 2));
        player.Execute("tap " + Manage + "info/buttonJoin/button");

        Assert.True(TestGame.RunUntil(() => Labels("textModalDescription").Contains("This alliance cannot take you in: it is full or invite only."), 2));
        Assert.Null(Game.ME.alliance);
        Assert.Equal(1, Game.MODEL.get("2", "alliance")["members"].count);
    }

    [Fact]
    public void AMemberWhoLeavesIsBackInTheFleetHubOutsideTheAlliance()
    {
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap UI Root/screenAlliance/bottomMid/sharedAllianceInfo/button");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "info/buttonLeave/button") != null, 2));
        player.Execute("tap " + Manage + "info/buttonLeave/button");
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");

        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 3));
        Assert.Null(Game.ME.alliance);
        Assert.Null(Game.MODEL.get("1", "alliance")["members"][Game.ME.id]);
    }

    [Fact]
    public void InfusingOreIntoAModuleSpendsItAndPassingTheCostRaisesItsLevel()
    {
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/aRefinery");
        TestGame.RunUntil(() => false, 0.2f);
        player.Execute("tap UI Root/screenAlliance/bottomMid/sharedToaster/buttonContainer/sharedScreenButton/background");
        player.Execute("tap UI Root/modalPanel/modalAllianceUpgradeModule/sharedBackgroundLarge/allAM/button");

        ParadigmRow refinery = Game.ME.alliance["alliance_module_placements"][2];
        Assert.True(TestGame.RunUntil(() => refinery.getInt("upgrade") == 2, 2));
        Assert.Equal(300, refinery.getInt("total_infusion"));
        Assert.Equal(0, Game.ME.currency(18));
        Assert.Equal(300, Game.ME.alliance["alliance_module_infusions"][Game.ME.id + "|2"].getInt("amount"));
    }

    [Fact]
    public void ContributingAlliancePointsMovesThemToTheTierAndMoreThanHeldIsRefused()
    {
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap UI Root/screenAlliance/bottomRight/operationsButton/button");
        player.Execute("tap " + Operations + "tab_upgrades");
        string add = Operations + "cont_upgrades/tierActivatedTray/grid/chickletAllianceOperationTierActivation/addButton";
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(add) != null, 2));

        // Rare operations need 1000 points: each step is 200 and the player holds 500.
        player.Execute("tap " + add);
        for (int i = 0; i < 3; i++) player.Execute("tap " + Contribute + "contributePlus");
        player.Execute("tap " + Contribute + "contributeButton");
        Assert.Contains("Not enough Alliance Points.", Labels("textModalDescription"));
        Assert.Equal(500, Game.ME.currency(25));

        player.Execute("tap " + Contribute + "contributeMinus");
        player.Execute("tap " + Contribute + "contributeButton");
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(25) == 100, 2));
        Assert.Equal(400, Game.ME.alliance.tierContributions(2));
        Assert.False(Game.ME.alliance.allowsOperationRarity(2));
    }

    static HeadlessPlayer OpenAllianceButton()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/bottomLeft/allianceButton/background");
        Assert.True(TestGame.RunUntil(() => Labels("textChickletName").Length > 0, 2));
        return player;
    }

    static HeadlessPlayer JoinStarWardens()
    {
        HeadlessPlayer player = OpenAllianceButton();
        // The chat, which a join announces to, is up three seconds after the start.
        TestGame.RunUntil(() => false, 3);
        player.Execute("tap " + Join + "join/sharedTrayV/grid/chickletAllianceJoin(Clone)/joinButton");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "info/buttonJoin/button") != null, 2));
        player.Execute("tap " + Manage + "info/buttonJoin/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && HeadlessPlayer.Existing("UI Root/modalPanel/modalOohLala/hit") != null, 5));
        player.Execute("tap UI Root/modalPanel/modalOohLala/hit");
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedGreyButton/button");
        Assert.Equal("Star Wardens", Game.ME.alliance.val("name"));
        return player;
    }

    static string Label(string path)
    {
        GameObject o = HeadlessPlayer.Existing(path);
        return o == null ? null : o.m_Components.OfType<UILabel>().Select(l => l.text).FirstOrDefault();
    }

    static string[] Labels(string name)
    {
        return EngineLoop.AllSceneObjects().Where(o => o.activeInHierarchy && o.name == name)
            .SelectMany(o => o.m_Components.OfType<UILabel>()).Select(l => l.text).ToArray();
    }
}
