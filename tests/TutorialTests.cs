/*
 * Tests that drive a headless game through its tutorial by tapping UI paths and polling for the
 * expected state. Each test starts from a saved template or the fleet hub, taps through a
 * HeadlessPlayer, and waits with TestGame.RunUntil until the advisor modal, the context or the
 * saved tutorial index matches. The private helpers wrap the recurring waits: Advising identifies
 * the advisor page on screen, Dismiss pages through it, and TapPointed and TapWhenLive wait before
 * tapping. All checks read the static Game objects rather than the player, and Progress gives the
 * saved index that the tests assert after each phase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestGame;

public class TutorialTests
{
    /// <summary>
    /// Advisor and General end in "/" so child names are appended directly; Skip is a full path to
    /// the button itself.
    /// </summary>
    const string Advisor = "UI Root/modalPanel/modalAdvisor/";
    const string Skip = "UI Root/buttonSkipTutorialPanel/buttonSkipTutorial";
    const string General = "UI Root/modalPanel/modalGeneral/";

    /// <summary>
    /// True only when an advisor modal is open, its typeRowId equals type and its continue label
    /// reads continueText, so the label tells a middle page ("Continue &gt;&gt;&gt;") from the last
    /// one ("End Transmission &gt;&gt;").
    /// </summary>
    static bool Advising(int type, string continueText)
    {
        ModalAdvisor m = Modal.GetModal<ModalAdvisor>();
        return m != null && m.typeRowId == type && Label(Advisor + "textModalContinue") == continueText;
    }

    /// <summary>
    /// Wraps one change record for the current user's row (set, key, data) in a list and applies it
    /// through Game.MODEL.apply, changing the player's state without any UI.
    /// </summary>
    static void SetMine(string set, string key, Dictionary<string, object> data)
    {
        Game.MODEL.apply(new List<object> { new Dictionary<string, object> { { "object", "user" }, { "object_id", Game.ME.id }, { "row_set", set }, { "key", key }, { "data", data } } });
    }

    /// <summary>
    /// Reads "current_tutorial" as an int; the tests expect 0 after the opening advisor, one step
    /// per phase after that, and 100 after a skip.
    /// </summary>
    static int Progress => Convert.ToInt32(Game.ME.val("current_tutorial"));

    // Taps the advisor's pages through to its end, once each is typed out.
    static void Dismiss(HeadlessPlayer player, int type)
    {
        // Either label is accepted because an advisor with a single page opens on "End
        // Transmission >>"; if neither shows for this type within 10 seconds the test fails here.
        Assert.True(TestGame.RunUntil(() => Advising(type, "Continue >>>") || Advising(type, "End Transmission >>"), 10));
        // Each pass taps a "Continue >>>" page and waits up to 5 seconds for the next; the tap
        // after the loop closes the last page.
        while (!Advising(type, "End Transmission >>"))
        {
            player.Execute("tap " + Advisor + "background");
            Assert.True(TestGame.RunUntil(() => Advising(type, "End Transmission >>") || Advising(type, "Continue >>>"), 5));
        }
        player.Execute("tap " + Advisor + "background");
    }

    // The event giver's dialog, once its line is shown, closed with its button.
    static void ReadDialog(HeadlessPlayer player)
    {
        // The dialog's text label must exist before the half second of engine time and the tap on
        // the dialog's orange button.
        Assert.True(TestGame.RunUntil(() => Label("UI Root/modalPanel/modalDialog/sharedTrayV/grid/chickletDialog/text") != null, 3));
        EngineLoop.RunSeconds(0.5f);
        player.Execute("tap UI Root/modalPanel/modalDialog/sharedOrangeButton/button");
    }

    // What the tutorial points at, tapped once the pointer is there.
    static void TapPointed(HeadlessPlayer player, string path)
    {
        // The sharedPointer child under the target shows the tutorial has reached that step;
        // without this wait the tap could land too early.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(path + "/sharedPointer") != null, 5));
        player.Execute("tap " + path);
    }

    // A button tapped once it takes the player's tap (the game's own handler is on it).
    static void TapWhenLive(HeadlessPlayer player, string path)
    {
        // While the path is missing, the null-conditional gives null and the comparison is false,
        // so polling goes on for up to 20 seconds.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(path)?.GetComponentsInChildren<UIEventListener>().Length > 0, 20));
        player.Execute("tap " + path);
    }

    [Fact]
    public void ANewPlayerMeetsTheAdvisorOnAFleetLentForTheFirstBattle()
    {
        HeadlessPlayer player = TestGame.Start("template-new");
        // After the first advisor opens, the hub shows owner "700" and the default fleet is 3: the
        // lent fleet, not the player's own.
        Assert.True(TestGame.RunUntil(() => Advising(1000, "Continue >>>")));
        Assert.Equal("700", Game.CONTROLLER.contextFleet.who.id);
        Assert.Equal(3, Game.ME.defaultFleet.getInt("id"));
        Assert.Equal("Commander, welcome aboard! I am your advisor.", Label(Advisor + "textModalDescription"));
        Assert.NotNull(HeadlessPlayer.Existing(Skip));
        Assert.False(Game.CONTROLLER.tutorialManager.doneTutorials());

        // Advisor 1000 has two pages; the second opens on the text about the lent fleet.
        player.Execute("tap " + Advisor + "background");
        Assert.True(TestGame.RunUntil(() => Advising(1000, "End Transmission >>")));
        Assert.StartsWith("The Admiral has lent us his fleet.", Label(Advisor + "textModalDescription"));
        player.Execute("tap " + Advisor + "background");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalAdvisor>() == null, 5));
        // Once the advisor has closed the context is no longer the fleet hub, and the saved index
        // is still 0.
        Assert.False(Game.CONTROLLER.context is ContextFleet);
        Assert.Equal(0, Progress);
    }

    [Fact]
    public void SkippingTheTutorialIsRecordedAndReloadsIntoTheFleetHub()
    {
        HeadlessPlayer player = TestGame.Start("template-new");
        Assert.True(TestGame.RunUntil(() => Advising(1000, "Continue >>>")));
        player.Execute("tap " + Skip);
        Assert.Equal("Skip the tutorial?", Label(General + "sharedBackgroundSmall/background/textModalDescription"));
        // The orange button confirms the skip; the tests expect the index at 100, one star in
        // sector 4 and no skip button or advisor left.
        player.Execute("tap " + General + "buttons/sharedOrangeButton/button");

        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet hub && !hub.isViewing));
        Assert.Equal(100, Progress);
        Assert.Equal(1, Game.ME.sectorStars(4));
        Assert.True(Game.CONTROLLER.tutorialManager.doneTutorials());
        Assert.Null(HeadlessPlayer.Existing(Skip));
        Assert.Null(HeadlessPlayer.Existing(Advisor + "background"));
    }

    [Fact]
    public void APlayerBackFromTheFirstBattleIsLedToFillTheFirstBayAndLevelItsShip()
    {
        HeadlessPlayer player = TestGame.Start("template-tutorial1");
        // template-tutorial1 opens on advisor 1004 in the player's own hub, which is not in
        // viewing mode.
        Assert.True(TestGame.RunUntil(() => Advising(1004, "Continue >>>")));
        Assert.False(Game.CONTROLLER.contextFleet.isViewing);
        player.Execute("tap " + Advisor + "background");
        Assert.True(TestGame.RunUntil(() => Advising(1004, "End Transmission >>")));
        player.Execute("tap " + Advisor + "background");

        // Advisor 1007 has a single page, shown together with a scene focus on the first bay's
        // empty slot.
        Assert.True(TestGame.RunUntil(() => Advising(1007, "End Transmission >>") && GameSceneFocus.isObjectFocused()));
        Assert.Equal("Tap the empty bay to add your first ship.", Label(Advisor + "textModalDescription"));
        Transform slot = GameSceneFocus.getFocusList()[0].getFocusedObject().transform;
        // The focused slot is checked by its last three names in the hierarchy,
        // bay1/fleetHubBay/hostSlot.
        Assert.Equal("bay1/fleetHubBay/hostSlot", slot.parent.parent.name + "/" + slot.parent.name + "/" + slot.name);
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/fleetHub/fleetBays/bay1/fleetHubBay/hostSlot");
        // Tapping the slot must release the scene focus within a second.
        Assert.True(TestGame.RunUntil(() => !GameSceneFocus.isObjectFocused(), 1));

        // The first ship of the inventory is pointed at; taking it fills the bay, and once the tip has gone the next
        // phase (levelling the ship) begins.
        const string First = "UI Root/modalPanel/modalInventory/sharedBackgroundLarge/gridBackground/gridArmoryPanel/gridArmory/0/full";
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(First + "/sharedPointer") != null, 5));
        player.Execute("tap " + First);
        Assert.True(TestGame.RunUntil(() => Progress == 2 && Advising(1016, "Continue >>>"), 10));
        // Ship 1 is now in fleet 1.
        Assert.Equal(1, Game.ME["ships"][1].getInt("fleet"));

        // Levelling: from the ship's side panel to the upgrade, where the spare ship and the XP card of the first win
        // are picked by Auto and burnt (250 XP: level 2).
        Dismiss(player, 1016);
        TapPointed(player, "UI Root/modalPanel/modalSidePanelShip/background/ship/buttonUpgrade");
        const string Upgrade = "UI Root/modalPanel/modalInventoryUpgrade/sharedBackgroundLarge/";
        TapPointed(player, Upgrade + "upgrade/buttonAuto/button");
        // Auto shows the XP on offer before anything is burnt.
        Assert.Equal("+250 XP", Label(Upgrade + "ship/textXP"));
        TapPointed(player, Upgrade + "upgrade/buttonBurn/button");
        Assert.True(TestGame.RunUntil(() => Progress == 3, 3));
        Assert.Equal(2, Game.ME["ships"][1].getInt("level"));
        // After the burn ship 1 is at level 2 and ship 2 is gone, because it was burnt as
        // material.
        Assert.Null(Game.ME["ships"][2]);
    }

    [Fact]
    public void ANewPlayerWinsTheFirstBattleWithTheLentFleetAndIsBackToBuildAFleet()
    {
        HeadlessPlayer player = TestGame.Start("template-new");
        Dismiss(player, 1000);
        Assert.True(TestGame.RunUntil(() => Advising(1001, "End Transmission >>"), 10));
        // Advisor 1001 is shown in battle, where the fleet is the lent fleet 3.
        Assert.Equal(3, Game.CONTROLLER.contextBattle.fleet.getInt("id"));
        player.Execute("tap " + Advisor + "background");

        // One ring for the lent fleet's one ship: deployed in it, the ship fights; then its ability is used.
        player.Execute("tap BaseArea/deploymentPosition");
        Dismiss(player, 1002);
        player.Execute("tap UI Root/uIScreenBattleNew/bottom/bottomLeft/lineGuideShip/ship/trayShip/grid/0001");

        // The first win of sector 1 gives its chest; claimed and collected, the player's own fleet is back.
        const string Summary = "UI Root/modalPanel/modalBattleSummary/";
        // The claim button is tapped only once it has an event listener.
        TapWhenLive(player, Summary + "claimButton/button");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Summary + "higherTrayHorizontal/grid/chickletItemReceivedSmall") != null, 5));
        // Continue is tapped twice after the received item appears.
        player.Execute("tap " + Summary + "continueButton/button");
        player.Execute("tap " + Summary + "continueButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet && Advising(1004, "Continue >>>"), 10));
        // Back in the hub: index 1, one star in sector 1, one XP card of kind 1, the lent fleet 3
        // removed and the hub owner the player again.
        Assert.Equal(1, Progress);
        Assert.Equal(1, Game.ME.sectorStars(1));
        Assert.Equal(1, Game.ME["xp_cards"][1].getInt("amount"));
        Assert.Null(Game.ME["fleets"][3]);
        Assert.Equal(Game.ME.id, Game.CONTROLLER.contextFleet.who.id);
    }

    [Fact]
    public void AfterTheThirdSectorTheEventBeaconLeadsToTheEventAndTheLastSectorEndsTheTutorial()
    {
        // template-tutorial10 opens on advisor 1027, after which the scene focuses the event
        // beacon.
        HeadlessPlayer player = TestGame.Start("template-tutorial10");
        Dismiss(player, 1027);
        Assert.True(TestGame.RunUntil(GameSceneFocus.isObjectFocused, 3));
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/eventBeacon");
        ReadDialog(player);
        // Reading the beacon's dialog moves the index to 11 and makes event 2 active.
        Assert.True(TestGame.RunUntil(() => Progress == 11 && Game.ME["events"][2].getString("state") == "active", 3));

        // The event's first goal (three sectors won) is met: finished from the events panel, its reward collected.
        Dismiss(player, 1028);
        TapPointed(player, "UI Root/screenMain/topRight/eventInfo/buttonEvents/icon");
        const string Finish = "UI Root/modalPanel/modalEvents/background/right/buttonFinish";
        // The pointed button is tapped, then the buttonFinish object that holds it.
        TapPointed(player, Finish + "/button");
        player.Execute("tap " + Finish);
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalItemsReceived>() != null, 3));
        EngineLoop.RunSeconds(0.5f);
        player.Execute("tap UI Root/modalPanel/modalItemsReceived/sharedBackgroundLarge/sharedCloseButton/background");
        ReadDialog(player);
        Assert.True(TestGame.RunUntil(() => Progress == 12, 3));
        Assert.Equal(1, Game.ME["events"][2].getInt("goal"));
        // Finishing the first goal leaves goal 1 on event 2 and the currency of kind 1 at 520.
        Assert.Equal(520, Game.ME.currency(1));

        // Sector 4, from the hub's sector button, won, ends the tutorial.
        Dismiss(player, 1029);
        TapPointed(player, "UI Root/screenMain/bottomRight/sectorButton/button");
        TapPointed(player, "UI Root/modalPanel/modalSector/sharedBackgroundLarge/background/sharedTrayV/grid/chickletSectorLarge/background/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBattle, 5));
        // In battle, a tap on meshMaker is all it takes; the win must set the index to 13 within
        // 20 seconds.
        player.Execute("tap BaseArea/meshMaker");
        Assert.True(TestGame.RunUntil(() => Progress == 13, 20));
        Assert.True(Game.CONTROLLER.tutorialManager.doneTutorials());
    }

    [Fact]
    public void ResumingFromTheSavedIndexPassesOverPhasesAlreadyDoneAndRecordsEach()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // InFleetHub gives a player with the tutorial done and no skip button.
        Assert.True(Game.CONTROLLER.tutorialManager.doneTutorials());
        Assert.Null(HeadlessPlayer.Existing(Skip));

        // Saved index back at phase 1 with the last tutorial sector won: the rest is offered to be skipped; No keeps it.
        Game.CONTROLLER.server.SetTutorialProgress(1, null);
        Assert.True(TestGame.RunUntil(() => Progress == 1, 5));
        Game.CONTROLLER.tutorialManager.run();
        Assert.Equal("Skip the tutorial?", Label(General + "sharedBackgroundSmall/background/textModalDescription"));
        // Tap comes from TestGame; the grey button declines, so the index stays 1 and
        // TutorialManager.skipped stays false.
        Tap(player, General + "buttons/sharedGreyButton/button");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalGeneral>() == null, 5));
        Assert.Equal(1, Progress);
        Assert.False(TutorialManager.skipped);

        // Without it, the phases already done (a ship in fleet 1, at level 2, with an interceptor) are passed over and
        // recorded up to the interceptor's upgrade.
        Game.ME["sectors"].delete(new Dictionary<string, object> { { "key", "4" } });
        SetMine("ships", "1", new Dictionary<string, object> { { "fleet", 1 }, { "level", 2 } });
        foreach (ParadigmRow row in Game.ME["interceptors"])
            SetMine("interceptors", row.getString("id"), new Dictionary<string, object> { { "host_ship", 1 }, { "upgrade", 1 } });
        Game.CONTROLLER.tutorialManager.run();
        // run() must record the index up to 4 and show the skip button again, with the tutorial no
        // longer done.
        Assert.True(TestGame.RunUntil(() => Progress == 4 && HeadlessPlayer.Existing(Skip) != null, 3));
        Assert.False(Game.CONTROLLER.tutorialManager.doneTutorials());
    }

    [Fact]
    public void TheNamePromptSavesTheNameThePlayerTypes()
    {
        HeadlessPlayer player = TestGame.Start("template-tutorial1");
        Assert.True(TestGame.RunUntil(() => Advising(1004, "Continue >>>")));
        Game.CONTROLLER.modalLauncher.setName();
        const string Box = "UI Root/modalPanel/modalSetName/box1";
        // The box starts as "New Captain" and is then filled with a generated name of letters
        // followed by four digits.
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Box).GetComponent<UIInput>().value != "New Captain", 5));
        Assert.Matches("^[A-Za-z]+[0-9]{4}$", HeadlessPlayer.Existing(Box).GetComponent<UIInput>().value);
        // The typed name replaces the generated one, and saving must close the modal and store it
        // as nameOnly.
        player.Execute("type " + Box + " Starlord");
        player.Execute("tap UI Root/modalPanel/modalSetName/saveButton");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalSetName>() == null, 5));
        Assert.Equal("Starlord", Game.ME.nameOnly);
    }
}
