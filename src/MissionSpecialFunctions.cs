/*
 * Builds the display text for a mission2_lines entry. If the stored text contains the %FUNCTION
 * marker, the word after it names a function, which is run with the line's current value. If there
 * is no marker, or the function name is unknown, the stored text is shown unchanged.
 */
using UnityEngine;

public class MissionSpecialFunctions {
    public MissionSpecialFunctions() {
    }

    public static string getMissionTextSpecialFunction(int missionID)
    {
        string text = Game.ME["mission2_lines"][missionID].getString("text");
        int current = Game.ME["mission2_lines"][missionID].getInt("current");
        // parseFunction returns null both when there is no marker and when the function name is
        // unknown.
        var parsedText = MissionSpecialFunctions.parseFunction(text, current);

        if (parsedText != null)
        {
            return (string)parsedText;
        }
        // fail-safe return normal text
        return text;
    }

    public static object parseFunction(string function, int currentValue)
    {
        string origSpecial = "%FUNCTION";

        char[] delimiterChars = { ':', ' ' };

        if (function.Contains(origSpecial))
        {
            // Splitting on colons and spaces turns "%FUNCTION:sector" into the marker followed by
            // the function name. Only the first marker found is used.
            string[] words = function.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Equals(origSpecial))
                {
                    return runFunction(words[i + 1], currentValue);
                }
            }
        }
        return null;
    }

    public static object runFunction(string func, int currentValue)
    {
        if (func.Equals("sector"))
        {
            string funcReturn = string.Empty;
            // if its a prize sector
            if (currentValue % 10 == 0)
            {
                funcReturn = "Claim sector " + currentValue + " reward.";
            }
            // if its a battle sector
            else
            {
                funcReturn = "Beat sector " + currentValue + " with 3 stars.";
            }
            return funcReturn;
        }

        // An unrecognised function name returns null, which makes the caller fall back to the raw
        // text.
        return null;
    }
	
}
