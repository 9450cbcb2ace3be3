/*
 * Rift tests drive a headless player through the hub, the rift modal, its lobby, waves and
 * summaries, and check the texts, currencies and rows that result. Other players are simulated by
 * extra PhotonClient instances: each test sets PhotonClient.current to the extra client, makes its
 * PhotonNetwork calls, then restores the first. Objects are found by the ending of their path in
 * the output of show, so generated "#n" and "(Clone)" parts need not be known. InRiftLobby builds
 * on InRiftModal, which must run its wait before the rift button is tapped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RiftTests
{
    const string Screen = "UI Root/uIScreenBattleNew/";
    /// <summary>
    /// A path ending for the general modal's grey button; tests read the modal's description by
    /// climbing three parents from it and then searching down.
    /// </summary>
    const string Okay = "modalGeneral/buttons/sharedGreyButton/button";

    // The path that show prints for the first object whose path ends so (same-named siblings' "#n" aside).
    static string Shown(string end)
    {
        // Show writes every object's line to this writer; each line's text before the first double
        // space is taken as its path.
        StringWriter screen = new StringWriter();
        new HeadlessPlayer(screen).Show();
        // Only the compared copy is stripped, so the returned path keeps its "#2" or "(Clone)" and
        // can be tapped. For example, ".../grid/chickletRiftTier(Clone)/info/buttonPlay" matches
        // the ending "chickletRiftTier/info/buttonPlay". The result is null when nothing matches.
        return screen.ToString().Split('\n').Select(line => line.Split("  ")[0]).FirstOrDefault(path => Regex.Replace(path, "#\\d+|\\(Clone\\)", "").EndsWith(end));
    }

    static string Label(string end)
    {
        string path = Shown(end);
        // Returns null instead of reading a label that is not shown, so asserts can compare with
        // null.
        return path == null ? null : TestGame.Label(path);
    }

    static void Tap(HeadlessPlayer player, string end)
    {
        // A screen fades in as it opens: the tap waits until the object is drawn.
        TestGame.RunUntil(() => Shown(end) is string path && UICamera.Drawn(HeadlessPlayer.Existing(path)), 5);
        // The wait's result is not asserted: if nothing is found or drawn within 5 seconds, the
        // raw ending is tapped and the tap fails there.
        player.Execute("tap " + (Shown(end) ?? end));
    }

    /// <summary>
    /// Read fresh on each use from the current context, so it only has meaning once the rift
    /// context is loaded.
    /// </summary>
    static RiftGameState State => Game.CONTROLLER.context.getModule<RiftGameState>();

    // The hub once world chat is up (a rift switches its channel), with the rift modal open.
    static HeadlessPlayer InRiftModal()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // A condition that is never true makes RunUntil run for the whole 4 seconds.
        TestGame.RunUntil(() => false, 4f);
        Tap(player, "screenMain/bottomRight/riftButton/button");
        return player;
    }

    // Tier 1 from the rift modal, alone in its room until the start is tapped.
    static HeadlessPlayer InRiftLobby()
    {
        HeadlessPlayer player = InRiftModal();
        Tap(player, "modalRift/trayRifts/grid/chickletRiftTier/info/buttonPlay");
        // The lobby counts as ready once its start button exists.
        Assert.True(TestGame.RunUntil(() => Shown("modalRiftWaiting/startNow") != null, 5f));
        return player;
    }

    [Fact]
    public void APlayerAloneClearsTheRiftsWavesAndReturnsToTheHub()
    {
        HeadlessPlayer player = InRiftLobby();
        // Currency 42 and currency 1 are read before the rift starts so the totals after it can be
        // compared with them.
        long energy = Game.ME.currency(42), credits = Game.ME.currency(1);
        Assert.Equal("Waiting for players 1/4", Label("modalRiftWaiting/waitingLabel"));
        Tap(player, "modalRiftWaiting/startNow");
        // Wave 1 closes through a power-up choice; wave 2 closes through the summary button, which
        // ends the rift.
        for (int wave = 1; wave <= 2; wave++)
        {
            Assert.True(TestGame.RunUntil(() => State.isBattle(), 15f));
            Assert.Equal("Wave " + wave, Label(Screen + "top/Label"));
            // Deploy points: 100 to start, a ship costs 10, a kill gives 10 and a new wave 50.
            string points = Screen + "bottom/bottomMiddle/pointDrop";
            // Wave 1 starts with 100 points. Deploying costs 10 (90), the kill gives 10 (100), and
            // the new wave gives 50, so wave 2 starts with 150.
            Assert.Equal(wave == 1 ? "100" : "150", Label(points));
            // The ship's card runs a tap once, also after a wave's end has filled it again.
            Assert.All(HeadlessPlayer.Existing(Screen + "bottom/bottomLeft/lineGuideShip/ship/trayShip/grid").GetComponentsInChildren<UIEventListener>(),
                listener => Assert.Single(listener.onClick.GetInvocationList()));
            // A tap on the player's own green tower deploys a ship there; the point drop checked
            // next confirms the 10 it costs.
            player.Execute("tap BaseArea/Players/" + Game.ME.id + "/riftTowerGreen");
            Assert.True(TestGame.RunUntil(() => Label(points) == (wave == 1 ? "90" : "140"), 1f));
            // Up to 60 seconds are allowed for the deployed ship to clear the wave and for its
            // summary to show the 10 energy.
            Assert.True(TestGame.RunUntil(() => Label("modalWaveSummary/textModalEarnedValue") == "x10 Energy", 60f));
            Assert.Equal("Wave " + wave + " cleared", Label("modalWaveSummary/textModalTitle"));
            Assert.Equal("Your kills: 1", Label("modalWaveSummary/textModalKills"));
            Tap(player, "modalWaveSummary/" + (wave == 1 ? "selectPowerUp/powerUpL/button" : "buttonToSummary"));
        }
        Assert.True(TestGame.RunUntil(() => Shown("modalRiftSummary/continueButton") != null, 3f));
        Assert.StartsWith("Wave 2 of 2", Label("modalRiftSummary/textModalWave"));
        Assert.Equal("Rank 1 of 1", Label("modalRiftSummary/textModalRank"));
        Assert.Equal(1, Game.ME["rift_tiers"][1].getInt("wins"));
        // Two waves at 10 energy each give 20.
        Assert.Equal(energy + 20, Game.ME.currency(42));
        Assert.Equal(credits + 100, Game.ME.currency(1));

        Tap(player, "modalRiftSummary/continueButton");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 5f));
    }

    [Fact]
    public void ASecondPlayerMeetsTheFirstInItsRoomAndTheirDataCrosses()
    {
        HeadlessPlayer player = InRiftLobby();
        // The second player's game: its own model holding its own user (Vega, user 2) and its own connection.
        Paradigm model = new Paradigm();
        // User 2's data is read from the data folder beside the GameServer assembly.
        Dictionary<string, object> sets = MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(
            Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "data", "user", "2.json"))) as Dictionary<string, object>;
        // Each row set's rows are flattened into the entries model.apply takes: object, object_id,
        // row_set, key and data.
        model.apply(sets.SelectMany(set => ((Dictionary<string, object>)set.Value).Select(row => (object)new Dictionary<string, object>
            { ["object"] = "user", ["object_id"] = "2", ["row_set"] = set.Key, ["key"] = row.Key, ["data"] = row.Value })).ToList());
        User vega = model.get("2") as User;
        PhotonClient first = PhotonClient.current, second = new PhotonClient();
        List<string> received = new List<string>();
        PhotonClient.current = second;
        // Records the "who" value of every serialization-done event, so the test can tell whose
        // data was sent.
        PhotonNetwork.OnEventCall += (code, content, sender) => { if (code == RiftSocket.EVENT_SERIALIZATION_RECEIVED_DONE) received.Add((content as Hashtable)["who"] + ""); };
        PhotonNetwork.player.SetCustomProperties(new Hashtable { { "userid", vega.id }, { "fleet", 1 } });
        PhotonNetwork.player.name = vega.name;
        PhotonNetwork.ConnectToRegion(Helpers.getCurrentRegion(), "0.12");
        // Joins any room whose tier property is "1"; 0 places no limit on the room's maximum
        // player count.
        PhotonNetwork.JoinRandomRoom(new Hashtable { { "tier", "1" } }, 0);
        // The first client is current again before the test waits on its lobby.
        PhotonClient.current = first;

        Assert.True(TestGame.RunUntil(() => Label("modalRiftWaiting/waitingLabel") == "Waiting for players 2/4", 2f));
        Assert.Contains(HeadlessPlayer.Existing(Screen + "topRight/trayTopRight/grid").GetComponentsInChildren<UILabel>(), l => l.text == "[0000FF]Vega[-]");
        // Joining only brings the second player's lobby entry; no ships arrive until its data is
        // broadcast.
        Assert.Equal(0, (Game.MODEL.get("2") as User)["ships"].count);

        // The start counts down on both sides, and each game then sends its player to the others.
        Tap(player, "modalRiftWaiting/startNow");
        Assert.True(TestGame.RunUntil(() => received.Count > 0, 3f));
        // The first game's own broadcast goes out first, carrying its own user id.
        Assert.Equal(Game.ME.id, received[0]);
        // The second game's broadcast is imitated: the client and Game.ME are both swapped to
        // Vega, then both are restored so the rest of the test acts as the first player again.
        PhotonClient.current = second;
        User me = Game.ME;
        Game.ME = vega;
        Game.CONTROLLER.context.getModule<RiftConnectedPlayerManager>().broadcastPlayer(vega);
        Game.ME = me;
        PhotonClient.current = first;
        // Runs half a second so the broadcast data can reach the first game's model.
        TestGame.RunUntil(() => false, 0.5f);

        User arrived = Game.MODEL.get("2") as User;
        Assert.Equal("Vega", arrived.name);
        // Vega's ships 1 and 2 arrive; they are sorted because the order of the rows is not fixed.
        Assert.Equal(new[] { 1, 2 }, arrived["ships"].Cast<ParadigmRow>().Select(s => s.getInt("id")).OrderBy(i => i));
        Assert.Equal(8, arrived["ships"][1].getInt("level"));
    }

    [Fact]
    public void TheRiftIsLostWhenItsLastPylonFalls()
    {
        HeadlessPlayer player = InRiftLobby();
        Tap(player, "modalRiftWaiting/startNow");
        Assert.True(TestGame.RunUntil(() => State.isBattle(), 15f));
        // The pylons are collected from under the PlayerManager's object.
        BasePylon[] pylons = Game.CONTROLLER.context.getModule<PlayerManager>().gameObject.GetComponentsInChildren<BasePylon>();
        Assert.Equal(3, pylons.Length);
        foreach (BasePylon pylon in pylons)
        {
            // Checked before each pylon falls, so losing the first two pylons must not end the
            // battle.
            Assert.True(State.isBattle());
            pylon.vitals.flagDestroyed();
            // The vitals are flagged destroyed before becomeDestroyed is called, as a real kill
            // would leave them.
            pylon.becomeDestroyed(null);
        }
        Assert.True(TestGame.RunUntil(() => Shown("modalRiftSummary/continueButton") != null, 3f));
        Assert.False(State.hasWon);
        Assert.StartsWith("Wave 1 of 2", Label("modalRiftSummary/textModalWave"));
        // A lost rift writes no row for tier 1, so no win is recorded.
        Assert.Null(Game.ME["rift_tiers"][1]);
    }

    [Fact]
    public void RiftIIsLockedWhileNoSingleFleetHasTheRiftsPower()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // Together the fleets reach the rift's 100 power; neither does alone, so the rift button shows the unlock
        // modal, and the settings' version, tapped five times, opens the rifts.
        Game.ME["fleets"][1].update(new Dictionary<string, object> { ["power"] = 60 });
        // Together the fleets have 110 power, but 60 and 50 each fall short of 100.
        Game.ME["fleets"][2].update(new Dictionary<string, object> { ["power"] = 50 });
        Tap(player, "screenMain/topRight/settings/icon");
        for (int i = 0; i < 5; i++)
        {
            Tap(player, "modalSettings/textModalVersion");
        }
        // The tier's play button is tapped from the rift modal that the five version taps opened.
        Tap(player, "modalRift/trayRifts/grid/chickletRiftTier/info/buttonPlay");
        Assert.True(TestGame.RunUntil(() => Shown(Okay) != null, 3f));
        Assert.Equal("Your fleets lack the power for rifts.", HeadlessPlayer.Existing(Shown(Okay)).transform.parent.parent.parent.Find("sharedBackgroundSmall/background/textModalDescription").GetComponent<UILabel>().text);
    }

    [Fact]
    public void ACustomRiftIsJoinedOnlyByAValidCodeOfARoomOfAnOpenTier()
    {
        HeadlessPlayer player = InRiftModal();
        // Another player's custom rift of tier 2, whose prerequisite (five wins of tier 1) this player lacks.
        PhotonClient first = PhotonClient.current;
        PhotonClient.current = new PhotonClient();
        PhotonNetwork.player.SetCustomProperties(new Hashtable { { "userid", "1001" }, { "fleet", 1 } });
        PhotonNetwork.ConnectToRegion(Helpers.getCurrentRegion(), "0.12");
        // An invisible room of tier 2 whose name begins with "3E91", so that code finds a room the
        // player may not enter.
        PhotonNetwork.CreateRoom("3E91_private", new RoomOptions { IsVisible = false, MaxPlayers = 4, CustomRoomProperties = new Hashtable { { "tier", "2" } } }, TypedLobby.Default);
        PhotonClient.current = first;

        string[] codes = { Game.ME.referralCode, "3E9", "3E91", "3EA2" };
        // Codes and answers are paired by index: the player's own referral code, "3E9", "3E91" for
        // the tier 2 room, and "3EA2", which matches no room.
        string[] answers = { "That is your own code.", "That code is not valid.", "You cannot play this tier yet.", "No game with that code." };
        for (int i = 0; i < codes.Length; i++)
        {
            // An earlier answer may have closed the custom modal, so it is reopened before each
            // code.
            if (Shown("modalRiftCustom/joinButton") == null)
            {
                Tap(player, "modalRift/buttonCustom");
            }
            // Types the code into the join field found by its path ending.
            player.Execute("type " + Shown("modalRiftCustom/joinRef") + " " + codes[i]);
            Tap(player, "modalRiftCustom/joinButton");
            Assert.True(TestGame.RunUntil(() => Shown(Okay) != null, 3f));
            Assert.Equal(answers[i], HeadlessPlayer.Existing(Shown(Okay)).transform.parent.parent.parent.Find("sharedBackgroundSmall/background/textModalDescription").GetComponent<UILabel>().text);
            Tap(player, Okay);
            // After the tier refusal the game is back at the hub, so the rift modal must be
            // reopened before the last code.
            if (i == 2)
            {
                // A refused tier leads back to the hub.
                Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet, 3f));
                Tap(player, "screenMain/bottomRight/riftButton/button");
            }
        }
        // A code without a room leads to the player's base.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextBase, 3f));
    }

    [Fact]
    public void AnAcceptedRiftInvitePushPutsThePlayerInTheInvitersRoom()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // World chat is up first (a rift switches its channel).
        TestGame.RunUntil(() => false, 4f);
        // The inviter's room in America (region 1), opened by its own Photon client.
        PhotonClient first = PhotonClient.current;
        PhotonClient.current = new PhotonClient();
        PhotonNetwork.player.SetCustomProperties(new Hashtable { { "userid", "1001" }, { "fleet", 1 } });
        // The inviter connects to the US region, which the second push names as region 1.
        PhotonNetwork.ConnectToRegion(CloudRegionCode.us, "0.12");
        PhotonNetwork.CreateRoom("Orion_1001_7_1", new RoomOptions { MaxPlayers = 4, CustomRoomProperties = new Hashtable { { "tier", "1" } } }, TypedLobby.Default);
        PhotonClient.current = first;

        const string Accept = "modalGeneral/buttons/sharedOrangeButton/button";
        // Older builds send no tier or region.
        player.Execute("push {\"type\":\"rift\",\"from\":\"Orion\",\"room\":\"Orion_1001_7_1\",\"send_time\":" + ServerTime.get() + "}");
        Assert.True(TestGame.RunUntil(() => Shown(Accept) != null, 3f));
        Assert.Equal("Orion invites you to a rift.", HeadlessPlayer.Existing(Shown(Accept)).transform.parent.parent.parent.Find("sharedBackgroundSmall/background/textModalDescription").GetComponent<UILabel>().text);
        Tap(player, Okay);
        Assert.True(TestGame.RunUntil(() => Shown(Accept) == null, 3f));

        // With tier 1 and region 1, the text names the rift and the region.
        player.Execute("push {\"type\":\"rift\",\"from\":\"Orion\",\"room\":\"Orion_1001_7_1\",\"tier\":1,\"region\":1,\"send_time\":" + ServerTime.get() + "}");
        Assert.True(TestGame.RunUntil(() => Shown(Accept) != null, 3f));
        Assert.Equal("Orion invites you to Rift I in America.", HeadlessPlayer.Existing(Shown(Accept)).transform.parent.parent.parent.Find("sharedBackgroundSmall/background/textModalDescription").GetComponent<UILabel>().text);
        Tap(player, Accept);
        // With two fleets the player picks one first.
        Tap(player, "modalSelectFleet/sharedTrayV/grid/chickletSelectFleet/sharedGreyButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextRift && PhotonNetwork.room?.name == "Orion_1001_7_1", 10f));
        // The room holds two players: the inviter's client and this player.
        Assert.Equal(2, PhotonNetwork.room.playerCount);
    }
}
