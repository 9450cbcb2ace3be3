/*
 * Drives missions, friends, events, world chat and push notices from a booted hub and checks both
 * the screens and the player's rows. Mission chicklets are found by names under the missions grid,
 * such as 1_0_1003; once claimed, the same mission appears as 3_1003. One test skips the UI and
 * feeds a row change to Game.MODEL.apply to show that mission progress follows the player's ship
 * rows.
 */
using System.Collections.Generic;
using Xunit;
using static TestGame;

public class SocialTests
{
    const string Missions = "UI Root/modalPanel/modalMissions/sharedTrayV/grid";
    const string Social = "UI Root/modalPanel/modalSocial";
    const string Message = "UI Root/modalPanel/modalGeneral/sharedBackgroundSmall/background/textModalDescription";
    const string Chat = "UI Root/sharedChatWidget(Clone)/sharedBackgroundLarge";
    const string Events = "UI Root/modalPanel/modalEvents";

    [Fact]
    public void AFinishedMissionIsClaimedFromTheHubForItsReward()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        int credits = Game.ME.currency(1);
        player.Execute("tap UI Root/screenMain/topRight/missionsButton/icon");
        // The grey button claims mission 1003; the wait is on missions row 3's collected flag,
        // using RunUntil's default of 30 seconds.
        player.Execute("tap " + Missions + "/1_0_1003/background/sharedGreyButton");

        Assert.True(TestGame.RunUntil(() => Game.ME["missions"]["3"].getInt("collected") == 1));
        // The claim is worth 10 of currency 1. Afterward the chicklet shows its collected text and
        // no daily mission remains claimable.
        Assert.Equal(credits + 10, Game.ME.currency(1));
        Assert.NotNull(HeadlessPlayer.Existing(Missions + "/3_1003/textChickletCollect"));
        Assert.Equal(0, MissionHelpers.getClaimableMissionCountDaily());
    }

    [Fact]
    public void MissionProgressCountsFromThePlayersRowsAndAnUnfinishedMissionOffersNoClaim()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/topRight/missionsButton/icon");
        // Mission 1002 shows 0/1 and no claim button.
        Assert.Equal("0/1", Label(Missions + "/2_0_1002/sharedProgressBar/textBarProgress"));
        Assert.Null(HeadlessPlayer.Existing(Missions + "/2_0_1002/background/sharedGreyButton"));

        ParadigmRow line = Game.ME["mission2_lines"][2];
        // Progress 1 equals the ship count, and progress 2 reads 3 from the default rows.
        Assert.Equal(Game.ME["ships"].count, MissionHelpers.missionProgress(1));
        Assert.Equal(3, MissionHelpers.missionProgress(2));
        Assert.False(MissionHelpers.isClaimable(line));
        // Shaped like a server update that sets level 6 on this user's ships row 2. The asserts
        // follow with no wait, so apply changes Game.ME at once: progress 2 becomes 6 and the line
        // turns claimable.
        Game.MODEL.apply(new List<object> { new Dictionary<string, object> {
            { "object", "user" }, { "object_id", Game.ME.id }, { "row_set", "ships" }, { "key", "2" },
            { "data", new Dictionary<string, object> { { "level", 6 } } } } });
        Assert.Equal(6, MissionHelpers.missionProgress(2));
        Assert.True(MissionHelpers.isClaimable(line));
    }

    [Fact]
    public void AFriendRequestToAnUnknownPlayerOrOneselfIsRefused()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/topRight/social/icon");
        player.Execute("tap " + Social + "/tab_friends");
        player.Execute("tap " + Social + "/cont_friends/addFriendButton");
        // Typing the id submits it; 999 matches no player.
        player.Execute("type UI Root/modalPanel/modalFriendAdd/uidInput 999");
        Assert.True(TestGame.RunUntil(() => Label(Message) == "No player has that id or code."));

        Tap(player, "UI Root/modalPanel/modalGeneral/buttons/sharedGreyButton/button");
        player.Execute("type UI Root/modalPanel/modalFriendAdd/uidInput " + Game.ME.id);
        Assert.True(TestGame.RunUntil(() => Label(Message) == "You cannot add yourself."));
        // Neither attempt adds a friend, so the single friends row remains, and missions row 2's
        // counter stays at 0.
        Assert.Equal(1, Game.ME["friends"].count);
        Assert.Equal(0, Game.ME["missions"]["2"].getInt("counter"));
    }

    [Fact]
    public void AnEventGoalIsFinishedOnlyOnceEveryObjectiveIsMet()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        int carbon = Game.ME.currency(2);
        player.Execute("tap UI Root/screenMain/topRight/eventInfo/buttonEvents/icon");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Events + "/objectiveTray/grid/chickletEventsObjective/buttonPay") != null, 5));
        // Event 2 starts half done, with no finish button.
        Assert.Equal(0.5f, ModalEvents.eventProgress(2));
        Assert.Null(HeadlessPlayer.Existing(Events + "/background/right/buttonFinish"));

        // Paying the objective costs 50 of currency 2, brings progress to 1 and shows the finish
        // button.
        player.Execute("tap " + Events + "/objectiveTray/grid/chickletEventsObjective/buttonPay");
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Events + "/background/right/buttonFinish") != null, 5));
        Assert.Equal(carbon - 50, Game.ME.currency(2));
        Assert.Equal(1f, ModalEvents.eventProgress(2));
    }

    [Fact]
    public void AMessageTypedIntoTheWorldChatIsPostedInTheChannel()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        Assert.True(TestGame.RunUntil(() => HeadlessPlayer.Existing(Chat + "/tab") != null, 5));
        player.Execute("tap " + Chat + "/tab");
        // Typing waits until the chat's data exists and reports that it is connected.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.worldChatDisplay.data != null && Game.CONTROLLER.worldChatDisplay.data.isConnected));

        player.Execute("type UI Root/sharedChatWidget(Clone) Hello, galaxy!");
        // The ?? "" keeps Contains from throwing while the label is still missing.
        Assert.True(TestGame.RunUntil(() => (Label(Chat + "/background/global/displayCont") ?? "").Contains("Hello, galaxy!"), 3));
        // In the posted line, the sender's name is followed by closing markup tags.
        Assert.Contains(Game.ME.name + "[-][/b]", Label(Chat + "/background/global/displayCont"));
    }

    [Fact]
    public void ABoostPushIsShownOnlyWithinAMinuteOfItsSending()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        const string Notice = "UI Root/sharedQuickNotif";
        // A boost sent 120 seconds ago is past the minute and never shows within 1 second, while
        // one sent now shows within 2.
        player.Execute("push {\"type\":\"boost\",\"from\":\"Vega\",\"send_time\":" + (ServerTime.get() - 120) + "}");
        Assert.False(TestGame.RunUntil(() => Label(Notice) == "Vega boosted your base!", 1f));
        player.Execute("push {\"type\":\"boost\",\"from\":\"Orion\",\"send_time\":" + ServerTime.get() + "}");
        Assert.True(TestGame.RunUntil(() => Label(Notice) == "Orion boosted your base!", 2f));
    }
}
