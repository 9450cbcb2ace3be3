using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    const string Advisor = "UI Root/modalPanel/modalAdvisor/";
    const string Skip = "UI Root/buttonSkipTutorialPanel/buttonSkipTutorial";
    const string General = "UI Root/modalPanel/modalGeneral/";

    static string Label(string path)
    {
        GameObject o = HeadlessPlayer.Existing(path);
        return o == null ? null : o.GetComponent<UILabel>().text;
    }

    static bool Advising(int type, string continueText)
    {
        ModalAdvisor m = Modal.GetModal<ModalAdvisor>();
        return m != null && m.typeRowId == type && Label(Advisor + "textModalContinue") == continueText;
    }

    static void SetMine(string set, string key, Dictionary<string, object> data)
    {
        Game.MODEL.apply(new List<object> { new Dictionary<string, object> { { "object", "user" }, { "object_id", Game.ME.id }, { "row_set", set }, { "key", key }, { "data", data } } });
    }

    static int Progress => Convert.ToInt32(Game.ME.val("current_tutorial"));

    [Fact]
    public void ANewPlayerMeetsTheAdvisorOnAFleetLentForTheFirstBattle()
    {
        HeadlessPlayer player = TestGame.Start("template-new");
        Assert.True(TestGame.RunUntil(() => Advising(1000, "Continue >>>")));
        Assert.Equal("700", Game.CONTROLLER.contextFleet.who.id);
        Assert.Equal(3, Game.ME.defaultFleet.getInt("id"));
        Assert.Equal("Commander, welcome aboard! I am your advisor.", Label(Advisor + "textModalDescription"));
        Assert.NotNull(HeadlessPlayer.Existing(Skip));
        Assert.False(Game.CONTROLLER.tutorialManager.doneTutorials());

        player.Execute("tap " + Advisor + "background");
        Assert.True(TestGame.RunUntil(() => Advising(1000, "End Transmission >>")));
        Assert.StartsWith("The Admiral has lent us his fleet.", Label(Advisor + "textModalDescription"));
        player.Execute("tap " + Advisor + "background");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalAdvisor>() == null, 2));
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
        player.Execute("tap " + General + "buttons/sharedOrangeButton/button");

        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet hub && !hub.isViewing));
        Assert.Equal(100, Progress);
        Assert.Equal(1, Game.ME.sectorStars(4));
        Assert.True(Game.CONTROLLER.tutorialManager.doneTutorials());
        Assert.Null(HeadlessPlayer.Existing(Skip));
        Assert.Null(HeadlessPlayer.Existing(Advisor + "background"));
    }

    [Fact]
    public void APlayerBackFromTheFirstBattleIsLedToTheFirstBay()
    {
        HeadlessPlayer player = TestGame.Start("template-tutorial1");
        Assert.True(TestGame.RunUntil(() => Advising(1004, "Continue >>>")));
        Assert.False(Game.CONTROLLER.contextFleet.isViewing);
        player.Execute("tap " + Advisor + "background");
        Assert.True(TestGame.RunUntil(() => Advising(1004, "End Transmission >>")));
        player.Execute("tap " + Advisor + "background");

        Assert.True(TestGame.RunUntil(() => Advising(1007, "End Transmission >>") && GameSceneFocus.isObjectFocused()));
        Assert.Equal("Tap the empty bay to add your first ship.", Label(Advisor + "textModalDescription"));
        Transform slot = GameSceneFocus.getFocusList()[0].getFocusedObject().transform;
        Assert.Equal("bay1/fleetHubBay/hostSlot", slot.parent.parent.name + "/" + slot.parent.name + "/" + slot.name);
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/fleetHub/fleetBays/bay1/fleetHubBay/hostSlot");
        Assert.True(TestGame.RunUntil(() => !GameSceneFocus.isObjectFocused(), 1));
    }

    [Fact]
    public void ResumingFromTheSavedIndexPassesOverPhasesAlreadyDoneAndRecordsEach()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        Assert.True(Game.CONTROLLER.tutorialManager.doneTutorials());
        Assert.Null(HeadlessPlayer.Existing(Skip));

        // Saved index back at phase 1 with the last tutorial sector won: the rest is offered to be skipped; No keeps it.
        Game.CONTROLLER.server.SetTutorialProgress(1, null);
        Assert.True(TestGame.RunUntil(() => Progress == 1, 2));
        Game.CONTROLLER.tutorialManager.run();
        Assert.Equal("Skip the tutorial?", Label(General + "sharedBackgroundSmall/background/textModalDescription"));
        player.Execute("tap " + General + "buttons/sharedGreyButton/button");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalGeneral>() == null, 2));
        Assert.Equal(1, Progress);
        Assert.False(TutorialManager.skipped);

        // Without it, the phases already done (a ship in fleet 1, at level 2, with an interceptor) are passed over and
        // recorded up to the interceptor's upgrade.
        Game.ME["sectors"].delete(new Dictionary<string, object> { { "key", "4" } });
        SetMine("ships", "1", new Dictionary<string, object> { { "fleet", 1 }, { "level", 2 } });
        foreach (ParadigmRow row in Game.ME["interceptors"])
            SetMine("interceptors", row.getString("id"), new Dictionary<string, object> { { "host_ship", 1 }, { "upgrade", 1 } });
        Game.CONTROLLER.tutorialManager.run();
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
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Box).GetComponent<UIInput>().value != "New Captain", 2));
        Assert.Matches("^[A-Za-z]+[0-9]{4}$", HeadlessPlayer.Existing(Box).GetComponent<UIInput>().value);
        player.Execute("type " + Box + " Starlord");
        player.Execute("tap UI Root/modalPanel/modalSetName/saveButton");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalSetName>() == null, 2));
        Assert.Equal("Starlord", Game.ME.nameOnly);
    }
}
