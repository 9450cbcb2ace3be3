using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game as the start does: the game-server stand-in, a fresh engine and PlayerPrefs, then the first scene
/// with the Game component; frames run until the given condition holds.
/// </summary>
public static class TestGame
{
    public static HeadlessPlayer Start()
    {
        EngineLoop.Reset();
        BootStrap.Reinitialize();
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "test-prefs-" + Guid.NewGuid() + ".json");
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServer.Start());
        HeadlessPlayer player = new HeadlessPlayer(TextWriter.Null);
        player.LoadFirstScene();
        return player;
    }

    /// <summary>
    /// Runs frames until done holds, for at most the given seconds of game time; false if it never did.
    /// </summary>
    public static bool RunUntil(Func<bool> done, float seconds = 30f)
    {
        return EngineLoop.RunUntil(done, seconds);
    }

    /// <summary>
    /// The game booted into the fleet hub.
    /// </summary>
    public static HeadlessPlayer InFleetHub()
    {
        HeadlessPlayer player = Start();
        if (!RunUntil(() => Game.CONTROLLER != null && Game.CONTROLLER.context is ContextFleet))
        {
            throw new InvalidOperationException("the game did not reach the fleet hub");
        }
        return player;
    }
}
