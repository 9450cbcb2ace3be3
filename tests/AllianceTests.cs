/*
 * Drives the alliance features end to end through a headless player. Each test reaches the
 * alliance screens through the helpers at the end and sends tap and type commands addressed by
 * scene paths. It then waits with TestGame.RunUntil, bounded in seconds, until labels or the
 * Game.ME model show the server's answer. Paths join the modal roots below to widget names, and a
 * "#n" suffix picks the n-th object of that name. JoinAlliance, and through it JoinStarWardens and
 * ManageMembers, joins from the fleet hub's list; Labels and Member read what the scene shows.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

public class AllianceTests
{
    /// <summary>
    /// Roots of the alliance modals. The tests append a widget's path under one of them, so moving
    /// a node in these modals changes every path built on it.
    /// </summary>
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

        // Both conditions are needed: the plain base the base tests enter is a ContextBase too,
        // and only ALLIANCE mode shows that the founding took effect.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ALLIANCE, 5));
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenAlliance/bottomMid/sharedAllianceInfo/textScreenAllianceName") == "Nova Guard", 5));
        // Rank 2 is the leader's rank. The handover test sees Vega reach 2 while the player drops
        // to 1 as officer, so the founder here leads.
        Assert.Equal(2, Game.ME.alliance["members"][Game.ME.id].getInt("rank"));
        Assert.Equal(1000, Game.ME.currency(2));
        Assert.Equal(1, Game.ME["capital_ships"].count);
        // The alliance base is on screen: its headquarters module sits under the player's own id
        // in BaseArea.
        Assert.NotNull(HeadlessPlayer.Existing("BaseArea/Players/" + Game.ME.id + "/aHeadquarters"));
    }

    [Fact]
    public void AFullAllianceIsNotOfferedAndAnInviteOnlyOneRefusesTheJoin()
    {
        HeadlessPlayer player = OpenAllianceButton();
        // Only these three alliances are offered, in this order; a full one is kept off the list.
        Assert.Equal(new[] { "Star Wardens", "Iron Veil", "Forge Keepers" }, Labels("textChickletName"));

        player.Execute("type " + Join + "join/searchInput iron");
        // The lowercase query still narrows the list to Iron Veil alone, so the search here does
        // not depend on letter case.
        Assert.True(TestGame.RunUntil(() => Labels("textChickletName").SequenceEqual(new[] { "Iron Veil" }), 5));
        // With one entry left, the join button without a suffix is Iron Veil's.
        player.Execute("tap " + Join + "join/sharedTrayV/grid/chickletAllianceJoin(Clone)/joinButton");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "info/buttonJoin/button") != null, 5));
        player.Execute("tap " + Manage + "info/buttonJoin/button");

        // The join is refused with this message and nothing changes on either side: the player
        // stays without an alliance and alliance 2 keeps its one member.
        Assert.True(TestGame.RunUntil(() => Labels("textModalDescription").Contains("This alliance cannot take you in: it is full or invite only."), 5));
        Assert.Null(Game.ME.alliance);
        Assert.Equal(1, Game.MODEL.get("2", "alliance")["members"].count);
    }

    [Fact]
    public void AMemberWhoLeavesIsBackInTheFleetHubOutsideTheAlliance()
    {
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap UI Root/screenAlliance/bottomMid/sharedAllianceInfo/button");
        // The leave button exists only once the info tab has loaded, so the wait comes before the
        // tap.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "info/buttonLeave/button") != null, 5));
        player.Execute("tap " + Manage + "info/buttonLeave/button");
        // The orange button of the general modal confirms; the grey one closes it without acting,
        // as the member tests use them.
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");

        // Leaving returns the player to the fleet hub, and alliance "1", the one joined, drops the
        // player's member entry.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 3));
        Assert.Null(Game.ME.alliance);
        Assert.Null(Game.MODEL.get("1", "alliance")["members"][Game.ME.id]);
    }

    [Fact]
    public void InfusingOreIntoAModuleSpendsItAndPassingTheCostRaisesItsLevel()
    {
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/aRefinery");
        // A run whose condition never holds is a plain wait. Here it gives the refinery tap 0.2
        // seconds before the toaster's button is tapped.
        TestGame.RunUntil(() => false, 0.2f);
        player.Execute("tap UI Root/screenAlliance/bottomMid/sharedToaster/buttonContainer/sharedScreenButton/background");
        // allAM puts in all the ore held: the player's 300 of currency 18 go in, leaving 0.
        player.Execute("tap UI Root/modalPanel/modalAllianceUpgradeModule/sharedBackgroundLarge/allAM/button");

        // Placement 2 in the alliance's module placements is the refinery tapped above.
        ParadigmRow refinery = Game.ME.alliance["alliance_module_placements"][2];
        Assert.True(TestGame.RunUntil(() => refinery.getInt("upgrade") == 2, 5));
        Assert.Equal(300, refinery.getInt("total_infusion"));
        Assert.Equal(0, Game.ME.currency(18));
        // Each infusion is kept under the member's id and the placement joined by a bar, here
        // id|2, with the amount given.
        Assert.Equal(300, Game.ME.alliance["alliance_module_infusions"][Game.ME.id + "|2"].getInt("amount"));
    }

    [Fact]
    public void ContributingAlliancePointsMovesThemToTheTierAndMoreThanHeldIsRefused()
    {
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap UI Root/screenAlliance/bottomRight/operationsButton/button");
        player.Execute("tap " + Operations + "tab_upgrades");
        string add = Operations + "cont_upgrades/tierActivatedTray/grid/chickletAllianceOperationTierActivation/addButton";
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(add) != null, 5));

        // Rare operations need 1000 points: each step is 200 and the player holds 500.
        player.Execute("tap " + add);
        // The opening amount must be 0, since one step back is later accepted as 400. Three steps
        // of 200 ask 600 of the 500 held, which is refused at once without any points leaving.
        for (int i = 0; i < 3; i++) player.Execute("tap " + Contribute + "contributePlus");
        player.Execute("tap " + Contribute + "contributeButton");
        Assert.Contains("Not enough Alliance Points.", Labels("textModalDescription"));
        Assert.Equal(500, Game.ME.currency(25));

        player.Execute("tap " + Contribute + "contributeMinus");
        // One step back asks 400, which is accepted, so the player keeps 500 - 400 = 100.
        player.Execute("tap " + Contribute + "contributeButton");
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(25) == 100, 5));
        Assert.Equal(400, Game.ME.alliance.tierContributions(2));
        // The 400 are counted for tier 2, which stays closed because 400 is under the 1000 named
        // above.
        Assert.False(Game.ME.alliance.allowsOperationRarity(2));
    }

    [Fact]
    public void AMemberWhoFillsAForgeTierThroughItsContributeScreenClaimsItsReward()
    {
        const string Forge = "UI Root/modalPanel/modalAPForge/trayRewards/grid/chickletAPForgeReward(Clone)/";
        // "#3" picks the third entry of the join list, Forge Keepers. Its forge already holds 1500
        // of 2000, shown as 75%.
        HeadlessPlayer player = JoinAlliance("#3", "Forge Keepers");
        player.Execute("tap UI Root/screenAlliance/bottomRight/operationsButton/button");
        player.Execute("tap " + Operations + "tab_upgrades");
        string forge = Operations + "cont_upgrades/tierActivatedTray/grid/chickletAllianceOperationTierForge/button";
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(forge) != null, 5));
        player.Execute("tap " + forge);
        Assert.Equal("1500/2000 (75%)", Label(Forge + "progressBar/label"));

        // The rare chest's 500 missing AP are all that the player holds: one step gives them.
        player.Execute("tap " + Forge + "button");
        player.Execute("tap " + Contribute + "contributePlus");
        player.Execute("tap " + Contribute + "contributeButton");
        // The 500 bring the bar to 2000, which forges the chest. The bar then starts over at
        // 0/2000, and the chest arrives as one of currency 20.
        Assert.True(TestGame.RunUntil(() => Labels("textModalDescription").Contains("Nice work! The alliance forged a Rare Chest."), 5));
        Assert.Equal(0, Game.ME.currency(25));
        Assert.Equal(1, Game.ME.currency(20));
        Assert.Equal("0/2000 (0%)", Label(Forge + "progressBar/label"));
        // forge_in keeps the member's own total given to the forge, here the 500.
        Assert.Equal(500, Game.ME.alliance["members"][Game.ME.id].getInt("forge_in"));
    }

    [Fact]
    public void ADecodeInTheLabSpendsASchematicAndOnceRushedGivesACapitalShipItem()
    {
        const string Lab = "UI Root/modalPanel/modalAllianceLab/sharedBackgroundLarge/";
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/aLab");
        TestGame.RunUntil(() => false, 0.2f);
        // "#2" taps the second toaster button, the one that opens the lab for the module just
        // tapped.
        player.Execute("tap UI Root/screenAlliance/bottomMid/sharedToaster/buttonContainer/sharedScreenButton/background#2");
        Assert.Equal("1 hour", Label(Lab + "home/label1/textLabelDecodeValue"));
        // The first decode, of 1 hour, is chosen by tapping its label before the decode button
        // starts it.
        player.Execute("tap " + Lab + "home/label1");
        player.Execute("tap " + Lab + "home/decodeButton");

        // Waiting on the bar's text proves the decode has started before the schematic count and
        // the rush are checked.
        Assert.True(TestGame.RunUntil(() => Label(Lab + "decoding/progressBarText") == "59 minutes left", 5));
        Assert.Equal(1, Game.ME.currency(32));
        player.Execute("tap " + Lab + "decoding/rushButton");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Lab + "claim/acceptButton") != null, 5));
        // The rush is paid in credits, currency 1, before the claim screen offers its accept
        // button.
        Assert.Equal(440, Game.ME.currency(1));
        player.Execute("tap " + Lab + "claim/acceptButton");

        Assert.True(TestGame.RunUntil(() => Game.ME["schematics_decode"][3].getInt("busy") == 0, 5));
        string[] tables = { "capital_ship_weapons", "capital_ship_plating", "capital_ship_defense", "capital_ship_passives", "capital_ship_active" };
        // Exactly one row with host 0 must exist across the five capital ship tables; a second one
        // in any of them fails the sum.
        Assert.Equal(1, tables.Sum(t => Game.ME[t].where("host", 0, "=").count));
        Assert.NotNull(HeadlessPlayer.Existing(Lab + "home/decodeButton"));
    }

    [Fact]
    public void AnActivatedMemberSendsAFleetAgainstAnOutpostAndItsCargoComesHome()
    {
        const string Fleet = Operations + "cont_fleets/trayFleets/grid/1_0_0000001000_1/";
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap UI Root/screenAlliance/bottomRight/operationsButton/button");
        player.Execute("tap " + Operations + "tab_upgrades");
        Assert.True(TestGame.RunUntil(() => Labels("textChickletStatus").Contains("Not active"), 5));
        player.Execute("tap " + Operations + "cont_upgrades/activateButton");
        Assert.True(TestGame.RunUntil(() => Game.ME.alliance.selfActivatedTimeLeft > 0, 5));
        // Activation spends 100 of the 500 alliance points (currency 25) that the contribution
        // test shows a new member holding.
        Assert.Equal(400, Game.ME.currency(25));
        // Activation also hands out items; their modal is closed before the operations modal is
        // tapped again.
        player.Execute("tap UI Root/modalPanel/modalItemsReceived/sharedBackgroundLarge/sharedCloseButton/background");

        // Fast mode sends the strongest idle fleet without asking.
        player.Execute("tap " + Operations + "tab_fleets");
        player.Execute("tap " + Operations + "cont_fleets/fastMode");
        player.Execute("tap " + Operations + "tab_operations");
        Assert.True(TestGame.RunUntil(() => Labels("title").Length == 3, 5));
        player.Execute("tap " + Operations + "cont_operations/trayOps/grid/100_0000600/button");
        Assert.True(TestGame.RunUntil(() => Labels("textModalDamage").Contains("440 damage dealt"), 5));
        // 440 dealt leaves 160 hit points, so the outpost started at 600. Fleet 1 holds the
        // operation's id.
        Assert.Equal(160, (Game.MODEL.get(Game.ME["fleets"][1].getString("operation_id"), "operation") as Operation).hpRemaining);
        // The one operation that a single activated member allows is taken: none is left to start.
        Assert.Null(HeadlessPlayer.Existing(Operations + "tab_operations/opers_counter"));

        // Fast mode closes the summary by itself; the fleet is on its way home with the outpost's ore.
        TestGame.RunUntil(() => false, 2);
        player.Execute("tap " + Operations + "tab_fleets");
        Assert.True(TestGame.RunUntil(() => Label(Fleet + "textChickletStatus") == "Returning", 5));
        // The first tap on the returning fleet's action button brings it to a state whose button
        // reads Unload; the second tap unloads.
        player.Execute("tap " + Fleet + "actionButton");
        Assert.True(TestGame.RunUntil(() => Label(Fleet + "actionButton") == "Unload", 5));
        player.Execute("tap " + Fleet + "actionButton");
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(18) == 350, 5));
        Assert.Equal("idle", Game.ME["fleets"][1].getString("status"));
    }

    [Fact]
    public void ALeaderWhoTookOverFromAnAbsentOnePromotesTheSecondMemberThenRemovesThem()
    {
        const string Members = Manage + "members/";
        HeadlessPlayer player = ManageMembers();
        // The player, seen at each request, is online now; only Vega's entry tells when they were last seen.
        Assert.Equal(new[] { "Last seen over 30 days ago" }, Labels("textStatus"));
        player.Execute("tap " + Member("Vega"));
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Members + "trayButtons/grid/buttonKick") != null, 5));
        // Vega starts as a plain member: the player, now leader, may kick but has no demote to
        // offer.
        Assert.Null(HeadlessPlayer.Existing(Members + "trayButtons/grid/buttonDemote"));

        player.Execute("tap " + Members + "trayButtons/grid/buttonPromote/button");
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Labels("textModalDescription").Contains("Vega has been promoted."), 5));
        // The rank column shows the player as Leader and Vega as Officer, in the list's order.
        Assert.True(TestGame.RunUntil(() => Labels("textRank").SequenceEqual(new[] { "Leader", "Officer" }), 5));
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedGreyButton/button");

        player.Execute("tap " + Member("Vega"));
        // As an officer Vega can now be demoted.
        Assert.NotNull(HeadlessPlayer.Existing(Members + "trayButtons/grid/buttonDemote"));
        player.Execute("tap " + Members + "trayButtons/grid/buttonKick/button");
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Labels("textModalDescription").Contains("Vega has been removed."), 5));
        Assert.Null(Game.ME.alliance["members"]["2"]);
        // Kicking also clears Vega's user record: user 2's alliance reads 0.
        Assert.Equal(0, Convert.ToInt32((Game.MODEL.get("2", "user") as User).val("alliance")));
    }

    [Fact]
    public void AnOfficerWhoHandedTheLeadershipOverHasNoRankActionsOnTheLeader()
    {
        const string Members = Manage + "members/";
        const string Yes = "UI Root/modalPanel/modalGeneral/buttons/sharedOrangeButton/button";
        HeadlessPlayer player = ManageMembers();
        player.Execute("tap " + Member("Vega"));
        player.Execute("tap " + Members + "trayButtons/grid/buttonPromote/button");
        player.Execute("tap " + Yes);
        Assert.True(TestGame.RunUntil(() => Labels("textRank").SequenceEqual(new[] { "Leader", "Officer" }), 5));
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedGreyButton/button");

        // Promoting an officer hands the leadership over.
        player.Execute("tap " + Member("Vega"));
        player.Execute("tap " + Members + "trayButtons/grid/buttonPromote/button");
        player.Execute("tap " + Yes);
        // The handover swaps the ranks: Vega takes rank 2 and the player falls to 1, the
        // officer's.
        Assert.True(TestGame.RunUntil(() => Game.ME.alliance["members"]["2"].getInt("rank") == 2, 5));
        Assert.Equal(1, Game.ME.alliance["members"][Game.ME.id].getInt("rank"));
        // The leader heads the list once the server sends it again.
        Assert.True(TestGame.RunUntil(() => Labels("textPlayerName").First() == "Vega", 5));
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedGreyButton/button");

        // An officer removes only plain members, and only the leader promotes or demotes.
        player.Execute("tap " + Member("Vega"));
        // buttonMore appearing shows that the tray is built, so the absences asserted next do not
        // come from a tray still loading.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Members + "trayButtons/grid/buttonMore") != null, 5));
        Assert.Null(HeadlessPlayer.Existing(Members + "trayButtons/grid/buttonKick"));
        Assert.Null(HeadlessPlayer.Existing(Members + "trayButtons/grid/buttonPromote"));
        Assert.Null(HeadlessPlayer.Existing(Members + "trayButtons/grid/buttonDemote"));
    }

    [Fact]
    public void AnEventThatTriggersOnJoiningIsOfferedInTheHubAndStartsFromItsBeacon()
    {
        HeadlessPlayer player = JoinStarWardens();
        // Joining alone gives event 3, in state new and from giver 1; it becomes active only at
        // the beacon.
        Assert.True(TestGame.RunUntil(() => Game.ME["events"][3] != null, 5));
        Assert.Equal("new", Game.ME["events"][3].getString("state"));
        Assert.Equal(1, Game.ME["events"][3].getInt("giver"));

        player.Execute("tap UI Root/screenAlliance/bottomLeft/fleetsButton/background");
        string beacon = "BaseArea/Players/" + Game.ME.id + "/eventBeacon";
        // The beacon lives under the player's id in the fleet hub scene, so the wait covers both
        // the context and the object.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet && HeadlessPlayer.Existing(beacon) != null, 5));
        player.Execute("tap " + beacon);
        // The goal label keeps its colour markup in the text compared.
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenMain/topRight/eventInfo/textGoal") == "[ffc549]New event![-]", 5));
        Assert.Equal("active", Game.ME["events"][3].getString("state"));
        Assert.Equal(0, Game.ME["events"][3].getInt("goal"));
    }

    [Fact]
    public void AMembersGiftInTheChatIsOpenedOnceAndTheirIntroductionIsAnsweredWithAWelcomeGift()
    {
        const string Post = "UI Root/modalPanel/modalChat/chats/cont/chickletChat/textChickletDescription/";
        HeadlessPlayer player = JoinStarWardens();
        player.Execute("tap UI Root/screenAlliance/topRight/discussion/icon");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Post + "sharedAttachmentGift/openButton") != null, 5));
        player.Execute("tap " + Post + "sharedAttachmentGift/openButton");
        // Opening the gift brings currency 26 to 11. The post then shows Opened! with its button
        // gone, so it cannot be opened a second time.
        Assert.True(TestGame.RunUntil(() => Game.ME.currency(26) == 11, 5));
        Assert.Equal("Opened!", Label(Post + "sharedAttachmentGift/openText"));
        Assert.Null(HeadlessPlayer.Existing(Post + "sharedAttachmentGift/openButton"));

        // The items modal from the gift is closed before the welcome button under it is tapped.
        player.Execute("tap UI Root/modalPanel/modalItemsReceived/sharedBackgroundLarge/sharedCloseButton/background");
        player.Execute("tap " + Post + "sharedAttachmentIntro/welcomeButton");
        // The welcome adds one post, making three: post 3 replies to post 1, and post 1's a field
        // now holds the player's id.
        Assert.True(TestGame.RunUntil(() => Game.ME.alliance["chat"].count == 3, 5));
        Assert.Contains(Game.ME.id, Game.ME.alliance["chat"][1].getString("a"));
        Assert.Equal(1, Game.ME.alliance["chat"][3].getInt("reply_to"));
    }

    /// <summary>
    /// Returns the player on the members tab as leader of Star Wardens, with both members listed.
    /// </summary>
    static HeadlessPlayer ManageMembers()
    {
        HeadlessPlayer player = JoinStarWardens();
        // Vega, the leader, has not been seen for over 30 days: opening the alliance hands it to the player.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing("UI Root/screenAlliance/bottomMid/sharedAllianceInfo/button") != null, 5));
        player.Execute("tap UI Root/screenAlliance/bottomMid/sharedAllianceInfo/button");
        // Both must hold: the leave button shows that the info tab is up, and rank 2 shows the
        // leadership has passed to the player before the members tab is opened.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "info/buttonLeave/button") != null && Game.ME.alliance["members"][Game.ME.id].getInt("rank") == 2, 5));
        TestGame.RunUntil(() => false, 0.2f);
        player.Execute("tap " + Manage + "tabMembers");
        // A second entry means both members, the player and Vega, are listed.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "members/trayMembers/grid/chickletAllianceManageMembers#2") != null, 5));
        return player;
    }

    /// <summary>
    /// Opens the join list from the fleet hub and waits until it shows at least one alliance name.
    /// </summary>
    static HeadlessPlayer OpenAllianceButton()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/bottomLeft/allianceButton/background");
        Assert.True(TestGame.RunUntil(() => Labels("textChickletName").Length > 0, 5));
        return player;
    }

    static HeadlessPlayer JoinStarWardens()
    {
        return JoinAlliance("", "Star Wardens");
    }

    // Joins the alliance of the join list's entry that the suffix names ("" the first, "#2" the second, ...).
    static HeadlessPlayer JoinAlliance(string entry, string name)
    {
        HeadlessPlayer player = OpenAllianceButton();
        // The chat, which a join announces to, is up three seconds after the start.
        TestGame.RunUntil(() => false, 3);
        // entry is appended to the join button's name and chooses which alliance of the list is
        // joined.
        player.Execute("tap " + Join + "join/sharedTrayV/grid/chickletAllianceJoin(Clone)/joinButton" + entry);
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Manage + "info/buttonJoin/button") != null, 5));
        player.Execute("tap " + Manage + "info/buttonJoin/button");
        // Joining moves the player into the base context and opens a modal whose hit area is
        // tapped away. A general modal follows, closed by its grey button.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase && HeadlessPlayer.Existing("UI Root/modalPanel/modalOohLala/hit") != null, 5));
        player.Execute("tap UI Root/modalPanel/modalOohLala/hit");
        player.Execute("tap UI Root/modalPanel/modalGeneral/buttons/sharedGreyButton/button");
        // The name check catches a suffix that picked an alliance other than the one expected.
        Assert.Equal(name, Game.ME.alliance.val("name"));
        return player;
    }

    // The path of the member list's entry that shows that player's name (the list's order is the server's).
    static string Member(string name)
    {
        // Each line Show writes is split on two spaces; the first column is read as the path and
        // the second as the shown text.
        System.IO.StringWriter screen = new System.IO.StringWriter();
        new HeadlessPlayer(screen).Show();
        // (Clone) is removed so that entries match chickletAllianceManageMembers/. First throws if
        // no entry shows the name.
        string path = screen.ToString().Replace("(Clone)", "").Split('\n').Select(l => l.Split("  ")).First(l => l.Length > 1 && l[0].Contains("chickletAllianceManageMembers/") && l[1].Contains(name))[0];
        string entry = path.Substring(0, path.IndexOf("chickletAllianceManageMembers/") + "chickletAllianceManageMembers".Length);
        // A #n index on the line moves onto the entry: .../chickletAllianceManageMembers/x#2 gives
        // .../chickletAllianceManageMembers#2, and a line without # gives the first entry.
        return path.Contains('#') ? entry + path.Substring(path.LastIndexOf('#')) : entry;
    }

    /// <summary>
    /// Collects the text of every UILabel on active objects of that name, in the scene's own order.
    /// SequenceEqual and First checks depend on that order, and hidden objects are left out.
    /// </summary>
    static string[] Labels(string name)
    {
        return EngineLoop.AllSceneObjects().Where(o => o.activeInHierarchy && o.name == name)
            .SelectMany(o => o.m_Components.OfType<UILabel>()).Select(l => l.text).ToArray();
    }
}
