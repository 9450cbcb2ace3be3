using System;
using UnityEngine;

/// <summary>
/// The start: the game-server stand-in on this machine, then the player with the game's first scene, taking
/// commands from standard input (tap PATH, type PATH TEXT, wait SECONDS, show, push JSON, quit).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServer.Start());
        try
        {
            HeadlessPlayer player = new HeadlessPlayer(Console.Out);
            player.LoadFirstScene();
            player.Run(Console.In);
        }
        finally
        {
            GameServer.Stop();
        }
    }
}
