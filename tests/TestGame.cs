using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game as the start does: the game-server stand-in, a fresh engine and PlayerPrefs, then the first scene
/// with the Game component; frames run until the given condition holds.
/// </summary>
public static class TestGame
{
    /// <summary>
    /// A template other than the default player past the tutorial makes the new player from user/&lt;template&gt;.json,
    /// e.g. "template-new" for one who has not begun the tutorial.
    /// </summary>
    public static HeadlessPlayer Start(string template = null)
    {
        EngineLoop.Reset();
        BootStrap.Reinitialize();
        // The game's static state starts afresh, as in a new process.
        ContextLoader.ClearAllContextSwitches();
        TutorialManager.skipped = false;
        ContextLoader.ALLIANCE_FIRST = true;
        ContextLoader.PLANETARY_INDEX = 3;
        // The requests of the game before this one were dropped with its frames.
        Static(typeof(ServerRequest), "_IN_FLIGHT").SetValue(null, 0);
        // As if a sale had just been prompted: no sale pops up over the screens that a test drives.
        SalePrompter.LAST = ServerTime.get();
        // What the tutorial's phases switch while they run.
        ModalBattleSummary.showReplayButton = true;
        ModalUpgradeGeneral.levelLimit = 0;
        DeploymentManagerSelection.canSelectShip = true;
        GameSceneFocus.getFocusList().Clear();
        Static(typeof(Tutorial), "tutorialNumber").SetValue(null, 0);
        Static(typeof(Modal), "_MODAL_COUNT").SetValue(null, 0);
        ((IList)Static(typeof(Modal), "_OPEN_MODALS").GetValue(null)).Clear();
        Static(typeof(PublishingEngineKeyTracker), "OnOneSignalNotification").SetValue(null, null);
        Static(typeof(QuickNotifs), "_BUSY").SetValue(null, false);
        ((IList)Static(typeof(QuickNotifs), "_NOTICES").GetValue(null)).Clear();
        Environment.SetEnvironmentVariable("GAME_PLAYER_TEMPLATE", template);
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "test-prefs-" + Guid.NewGuid() + ".json");
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServer.Start());
        HeadlessPlayer player = new HeadlessPlayer(TextWriter.Null);
        player.LoadFirstScene();
        return player;
    }

    static FieldInfo Static(Type type, string name) => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>
    /// Runs frames until done holds, for at most the given seconds of game time; false if it never did.
    /// </summary>
    public static bool RunUntil(Func<bool> done, float seconds = 30f)
    {
        return EngineLoop.RunUntil(done, seconds);
    }

    /// <summary>
    /// The game booted into the fleet hub, where the default player (who last claimed the daily reward yesterday) first
    /// claims the day's reward and closes it through its screen.
    /// </summary>
    public static HeadlessPlayer InFleetHub()
    {
        HeadlessPlayer player = Start();
        if (!RunUntil(() => Game.CONTROLLER != null && Game.CONTROLLER.context is ContextFleet && Modal.GetModal<ModalDailyLoginReward>() != null))
        {
            throw new InvalidOperationException("the game did not reach the fleet hub and its daily reward");
        }
        Tap(player, DailyClaim, 3f);
        Tap(player, DailyClaim);
        Assert.Null(Modal.GetModal<ModalDailyLoginReward>());
        return player;
    }

    public const string DailyClaim = "UI Root/modalPanel/modalDailyLoginReward/claimButton/button";

    /// <summary>
    /// Taps the object at the path, which must be there and drawn (a screen fades in as it opens), then runs the given
    /// seconds of frames.
    /// </summary>
    public static void Tap(HeadlessPlayer player, string path, float seconds = 0.5f)
    {
        Assert.NotNull(HeadlessPlayer.Existing(path));
        Assert.True(RunUntil(() => UICamera.Drawn(HeadlessPlayer.Existing(path)), 5));
        player.Execute("tap " + path);
        EngineLoop.RunSeconds(seconds);
    }

    /// <summary>
    /// The text of the first label of the object at the path; null when there is no such object or label.
    /// </summary>
    public static string Label(string path)
    {
        return HeadlessPlayer.Existing(path)?.m_Components.OfType<UILabel>().FirstOrDefault()?.text;
    }
}
