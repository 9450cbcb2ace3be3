using System.Collections.Generic;

/// <summary>
/// Reports the player's stat counters (the stats rows: a tag and its count) to analytics as they change.
/// </summary>
public class StatTracker
{
    public StatTracker()
    {
        Game.ME["stats"].UPDATE += statUpdated;
    }

    private void statUpdated(object sender, ParadigmEventArgs e)
    {
        AnalyticsWrapper.CustomEvent("statChanged", new Dictionary<string, object>
        {
            { "tag", e.row.getString("tag") },
            { "count", e.row.getInt("c") },
        });
    }
}
