// Stand-in for the game's server: the tutorial's actions (skipping it), the fleet it lends for its first battle and the names
// offered to a new player.
using System;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // The sectors that the tutorial's battles win.
    static readonly string[] s_TutorialSectors = { "1", "2", "3", "4" };
    // The player who lends his fleet for the tutorial's first battle.
    const string TutorialLender = "700";
    static readonly string[] s_Names = { "Nova", "Orion", "Vega", "Lyra", "Draco", "Rigel" };

    // Skipping moves the tutorial's progress past its end and counts each of its sectors not yet won as won (one star),
    // as finishing it would.
    JsonObject OnSkipTutorial(JsonObject reply)
    {
        Put("users", "", new JsonObject { ["current_tutorial"] = Arg("progress") });
        foreach (string sector in s_TutorialSectors)
            if (Num(Me("sectors", sector)?["most_stars"]) == 0)
                Put("sectors", sector, new JsonObject { ["type"] = Num(sector), ["most_stars"] = 1 });
        return reply;
    }

    // While the player is in the tutorial's first phase, a fleet not their own is the one the tutorial lends them.
    JsonNode LentFleet(string fleet) => Num(Me("users", "")?["current_tutorial"]) == 0 ? m_Objects["user|" + TutorialLender]["fleets"]?[fleet ?? ""] : null;

    // A name picked at random; the game adds its own digits.
    JsonObject OnRandomName(JsonObject reply)
    {
        reply["name"] = s_Names[Random.Shared.Next(s_Names.Length)];
        return reply;
    }
}
