using UnityEngine;
using System.Collections.Generic;

public class DroppableXpTracker {

    /// <summary>
    /// LevelUpAnimation - Situates a powerup animation on top of an object.
    /// </summary>
    public class LevelUpAnimation {
        public LevelUpAnimation(BaseCraft craft, int newLevel) {
            // The level-up marker is parented to the craft and never destroyed here; only the
            // particle is destroyed after the 5 delay.
            GameObject UpOnCraft = Helpers.create("etc/oneUpLevelUp");
            UpOnCraft.transform.SetParent(craft.transform);
            UpOnCraft.transform.localPosition = new Vector3(0, 0, 0);

            GameObject levelUpParticle = Helpers.create("etc/levelUp");
            levelUpParticle.transform.SetParent(craft.transform);
            levelUpParticle.transform.localPosition = new Vector3(0, 0, 0);
            levelUpParticle.transform.localScale = new Vector3(1f, 1f, 1f);


                Game.SINGLETON.DelayedCallback(() =>
                {
                    Object.Destroy(levelUpParticle);
                }, 5);
        }
    }  


    /// <summary>
    /// These maps are keyed by craft instance, so a craft appears once in the output however many
    /// grants it receives.
    /// </summary>
    private Dictionary<BaseCraft, int> _log = new Dictionary<BaseCraft, int>();
    private Dictionary<BaseCraft, int> _previousLevel = new Dictionary<BaseCraft, int>();
    private Dictionary<BaseCraft, int> _previousXP = new Dictionary<BaseCraft, int>();

    /// <summary>
    /// Initializes a new instance of the <see cref="DroppableXpTracker"/> class.
    /// </summary>
    public DroppableXpTracker() {
    }

    /// <summary>
    /// Serializes (as a list of maps) each craft that has earned XP. Format is:
    /// 
    /// [{rowSet: NAME_OF_ROW_SET, rowId: ROW_DB_ID, xp: XP_EARNED}]
    /// 
    /// NOTE: This is QUITE SPECIFICally formatted for server verification. Do not change this without approval.
    /// </summary>
    /// <returns>JSON String of format described above.</returns>
    public string serialize() {
        List<Dictionary<string, object>> personalBestsJson = new List<Dictionary<string, object>>();
        foreach (KeyValuePair<BaseCraft, int> personalBests in _log) {
            Dictionary<string, object> keyValue = new Dictionary<string, object>();
            keyValue["rowSet"] = personalBests.Key.row.rowSet.name;
            keyValue["rowId"] = personalBests.Key.row.getInt("id");
            // The xp value is written as a string, not a number.
            keyValue["xp"] = personalBests.Value.ToString();
            personalBestsJson.Add(keyValue);
        }
        return MiniJSON.Json.Serialize(personalBestsJson);
    }

    /// <summary>
    /// Dev function.
    /// </summary>
    /// <returns>The xp log.</returns>
    public Dictionary<BaseCraft, int> getXPLog() {
        return _log;
    }

    /// <summary>
    /// Adds more xp to something
    /// </summary>
    /// <param name="item">An instance of an item that will have xp earned.</param>
    /// <param name="xp">Amount to add.</param>
    public void grant(BaseCraft item, int xp) {
        // The row's level and xp are captured on the first grant only; later grants build on the
        // tracked running total, not on the row.
        if (!_log.ContainsKey(item)) {
            _log[item] = 0;
            _previousLevel[item] = item.row.getInt("level");
            _previousXP[item] = item.row.getInt("xp");
        }
        _log[item] += xp;
        checkForLevelUp(item, xp);
    }
        
    void checkForLevelUp(BaseCraft craft, int xp) {
        // Level is recomputed from the total XP through the inverse level function; capital ships
        // use a different function row than other crafts.
        int newTotalXp = _previousXP[craft] + xp;
        int previousLevel = _previousLevel[craft];
        string func = TypeSelect.select("level_functions", 1).getString("level_func", false);
        if (craft is BaseCapitalShip) {
            func = TypeSelect.select("level_functions", 56).getString("level_func", false);
        }
        previousLevel = Mathf.FloorToInt(Functions.runInverse(func, newTotalXp));

        // The craft is forced to the new level and the animation plays only when the level goes
        // up.
        if (previousLevel > _previousLevel[craft]) {
            craft.vitals.forceLevel(previousLevel);
            new LevelUpAnimation(craft, previousLevel);
        }
        _previousXP[craft] = newTotalXp;
        _previousLevel[craft] = previousLevel;

    }

    /// <summary>
    /// Cleanup.
    /// </summary>
    public void dispose() {
    }

}
