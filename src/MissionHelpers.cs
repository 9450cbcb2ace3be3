/*
 * Static helpers over the local player's mission rows. missionProgress turns a mission line's
 * comma-separated eval rule into a progress number. The counting, claimability, best-mission and
 * state methods compare that number with the row's current and last increments. Reveal flags and
 * unique identifiers are keyed by player id, mission id and increment; tutorial reveal flags live
 * only in memory, and the others in PlayerPrefs. Because missionProgress may open the set-name
 * modal, any caller of it can show UI.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MissionHelpers {

    /// <summary>
    /// Three eval forms are handled here; any other string goes whole to
    /// EvaluateCondition.evaluate.
    /// </summary>
    public static int missionProgress(int m2TypeId)
    {
        TypeRow<string, object> mission2Type = TypeSelect.select("mission2_lines", m2TypeId);
        string[] eval = mission2Type.getString("eval", false).Split(',');

        if (eval[0] == "maxWhere" && eval[1] == "modules" && eval[2] == "upgrade")
        {
            // max is the highest upgrade among rows of the set named in eval[1] that match eval[3]
            // against eval[4] by the operator in eval[5].
            int max = (int)Game.ME[eval[1]].where(eval[3], Convert.ToInt32(eval[4]), eval[5]).max(eval[2]);
            int current = max;
            ParadigmRowSet research = Game.ME["modules"].where("type", eval[4], "=");

            int badgeCurrent = Game.ME["mission2_lines"][mission2Type.getInt ("id")].getInt ("current");
            // Progress starts one below max and changes only in the loop, which checks modules in
            // set order. With max 3 and badge current 2, an unstarted module with upgrade 2 sets
            // current to 2, while a started module with upgrade 3 returns 3 at once.
            current--;
            foreach (ParadigmRow module in research)
            {
                //if research isn't installed yet and current badge hasn't been awarded
                if (module.getInt("cons_start") == 0 && module.getInt("upgrade") >= badgeCurrent)
                {

                    current = badgeCurrent;
                    //if research is installed or not installed and upgrade step is greater than current we have complete progress
                }
                else if (module.getInt("upgrade") > badgeCurrent)
                {
                    return max;
                }
            }

            return current;
        }
        else if (eval[0] == "playerNameChanged")
        {
            int current = Game.ME["mission2_lines"][mission2Type.getInt("id")].getInt("current");

            // Increments beyond 1 report their own number, so they always count as reached.
            if (current > 1) return current;

            // While the name is still the default, progress is 0, and the set-name modal opens if
            // no modal is open and mission 89 increment 1 has been revealed. Any other name gives
            // 1.
            if (Game.ME.nameOnly.Equals ("New Captain") ) {
                if (!Modal.AnyOpen && getRevealed(89, 1)) {
                    Game.CONTROLLER.modalLauncher.setName();
                }
            } else {
                return 1;
            }
            return 0 ;
        }
        else if (eval[0] == "sectorWhere")
        {
            // Counts rows of the set in eval[1] where eval[2] compares with the mission's current
            // increment by eval[6], and eval[3] compares with eval[4] by eval[5].
            return Game.ME[eval[1]].where(eval[2], Game.ME["mission2_lines"][mission2Type.getInt("id")].getInt("current"), eval[6]).where(eval[3], Convert.ToInt32(eval[4]), eval[5]).count;
        }
        return EvaluateCondition.evaluate(mission2Type.getString("eval", false));

        
    }

    public static int determinePriority(int m2TypeId, int current)
    {
        // priorities is a JSON object keyed by increment as text, so {"1":10,"2":40} with current
        // 2 gives 40. An increment with no entry gets 25000, which loses to any lower value in
        // bestMission.
        string priorities = TypeSelect.select("mission2_lines", m2TypeId).getString("priorities", false);
        Dictionary<string, object> prioritiesDict = MiniJSON.Json.Deserialize(priorities) as Dictionary<string, object>;
        if (prioritiesDict.ContainsKey(string.Empty + current))
        {
            return Convert.ToInt32(prioritiesDict[string.Empty + current]);
        }

        return 25000;
    }

    public static int getNumTutorialMissions()
    {
        int total = 0;
        // Counts tutorial missions whose current increment is still within last.
        ParadigmRowSet tutorials = Game.ME["mission2_lines"].where("tutorial", 0, ">");

        foreach (ParadigmRow mission in tutorials)
        {
            if (!isComplete(mission))
            {
                total++;
            }
        }

        return total;
    }

    public static int getClaimableMissionCount()
    {

        int claimableCount = 0;
        ParadigmRowSet legacyMissions = Game.ME["missions"];
        // Legacy missions count when they are retained, have frequency once or repeats, and are
        // not collected; their progress is not checked.
        foreach (ParadigmRow mission in legacyMissions.where("retain", 1, "="))
        {
            if (mission.type() == null)
                continue;
            string frequency = mission.type().getString("frequency", false);

            if (frequency.Equals("once") || frequency.Equals("repeats"))
            {
                if (mission.getInt("collected") != 1)
                {
                    claimableCount++;
                }
            }
        }
        ParadigmRowSet mission2Set = Game.ME["mission2_lines"];

        foreach (ParadigmRow mission in mission2Set)
        {
            if (mission.getInt("id") == 0)
                continue;
            int prog = mission.getInt("current");
            int last = mission.getInt("last");
            // A mission2 line counts only while it has increments left and missionProgress reaches
            // the current one.
            if (prog <= last)
            {

                int current = missionProgress(mission.getInt("id"));
                if (current >= prog)
                {
                    claimableCount++;
                }
            }
        }
        return claimableCount;
    }

    public static bool isClaimable(ParadigmRow mission)
    {
        int current = missionProgress (mission.getInt ("id"));
        int prog = mission.getInt("current");
        int last = mission.getInt("last");
        // With current 2 and last 3, progress 2 is claimable; progress 1, or current 4, is not.
        if (current >= prog && prog <= last)
        {
            return true;
        }
        return false;
    }

    //finds the number of claimable daily missions
    public static int getClaimableMissionCountDaily()
    {
        int claimableCount = 0;
        ParadigmRowSet missions = Game.ME["missions"];

        foreach (ParadigmRow mission in missions)
        {
            if (mission.type() == null) continue;
            string frequency = Convert.ToString(mission.type()["frequency"]);

            // Daily-type missions count when triggered, not yet collected, and their counter has
            // reached the type's target_threshold.
            if (frequency == "daily" || frequency == "daily_secondary" || frequency == "repeats")
            {
                if (Convert.ToInt32(mission["triggered"]) == 1 && Convert.ToInt32(mission["collected"]) == 0 && mission.getInt ("counter") >= Convert.ToInt32 (mission.type () ["target_threshold"]))
                {
                    claimableCount++;
                }
            }
        }

        return claimableCount;
    }

    public static ParadigmRow bestMission
    {
        get
        {
            ParadigmRow bestMission = null;
            int bestPriority = 0;

            // Tutorial lines win outright: the first one in tutorial-column order that is
            // incomplete and whose trigger_line is not -2 is returned.
            ParadigmRowSet social = Game.ME["mission2_lines"].where("tutorial", 0, ">");
            List<ParadigmRow> missoins = social.sort("tutorial", false);
            foreach (ParadigmRow mission in missoins)
            {
                int id = mission.getInt("id");
                bool thisDone = isComplete(id);
                if (!thisDone && mission.getInt("trigger_line") != -2)
                {
                    return mission;
                }
            }

            ParadigmRowSet nonTutorialMissions = Game.ME["mission2_lines"].where("tutorial", 0, "=");


            foreach (ParadigmRow row in nonTutorialMissions)
            {
                // Skips lines of the type excluded for the current context; outside the two named
                // contexts, this skips lines whose mission_type is empty.
                if (row.getString("mission_type") != missionOmissionType())
                {
                    if (row.type() == null)
                        continue;
                    // This bound reads last from the type row, while isComplete reads the player's
                    // row.
                    if (row.getInt("current") <= row.type().getInt("last"))
                    {
                        // A claimable line returns at once; otherwise the lowest priority wins,
                        // and strict less-than keeps the earlier row on ties.
                        if (isClaimable(row))
                        {
                            return row;
                        }
                        else
                        {
                            int priority = determinePriority(row.getInt("id"), row.getInt("current"));

                            if (bestMission == null || priority < bestPriority)
                            {
                                bestMission = row;
                                bestPriority = priority;
                            }
                        }
                    }
                }
            }
            return bestMission;
        }
    }

    /// <summary>
    /// In the fleet context base missions are excluded, and in the base context fleet missions are.
    /// </summary>
    static string missionOmissionType()
    {
        if (getContextName().Equals("ContextFleet"))
        {
            return "BASE";
        }
        else if (getContextName().Equals("ContextBase"))
        {
            return "FLEET";
        }

        return string.Empty;
    }

    static bool isComplete(int missionID)
    {
        int current = missionProgress(missionID);
        ParadigmRow mission2Row = Game.ME["mission2_lines"][missionID];

        // current past last means every increment has been claimed, so current 4 with last 3 is
        // complete.
        if (mission2Row.getInt("current") > mission2Row.getInt("last"))
        {
            return true;
        }

        return false;
    }

    public static bool isComplete(ParadigmRow mission)
    {
        if (mission.getInt("current") > mission.getInt("last"))
        {
            return true;
        }

        return false;
    }

    public static string buildUniqueMissionIdentifier (int missionID, string contextOverride = null)
    {
        string missionType = Game.ME["mission2_lines"][missionID] != null ? Game.ME["mission2_lines"][missionID].getString("mission_type") : string.Empty;
        if (contextOverride != null)
        {
            missionType = contextOverride;
        }

        int missionIncrement = 0;

        if (Game.ME["mission2_lines"][missionID] != null)
        {
            missionIncrement = Game.ME["mission2_lines"][missionID].getInt("current");
        }

        // Player 42, mission type FLEET and mission 7 at increment 2 give "42_FLEET_7_2". A
        // missing row gives an empty type and increment 0, unless contextOverride supplies the
        // type.
        return Game.ME.id.ToString() + "_" + missionType + "_" + missionID.ToString() + "_" + missionIncrement;
    }

    public static string getMissionStateKey(int missionID, string contextOverride = null)
    {
        return buildUniqueMissionIdentifier(missionID, contextOverride) + "MissionState";
    }

	public static string getMissionIdKey(int missionID, string contextOverride = null) {
		return buildUniqueMissionIdentifier(missionID, contextOverride) + "MissionId";
	}

    public static bool isTutotrialMission(ParadigmRow r)
    {
        return r.getInt("tutorial") > 0;
    }

    public static bool isTutotrialMission(int id)
    {
        return TypeSelect.select("mission2_lines", id).getInt("tutorial") > 0;
    }

    static string getContextName()
    {


        return Game.CONTROLLER.context.GetType().ToString();
    }

    //revealed
    public static List<string> _TUT_REVEALED = new List<string>();

    /// <summary>
    /// Tutorial reveal keys sit in the static _TUT_REVEALED list and last only while the process
    /// runs; other keys go to PlayerPrefs.
    /// </summary>
    public static bool getRevealed(int missionId, int increment)
    {
        // Player 42, mission 7 and increment 2 give the key "MissionRev:42_7_2", the same key
        // saveRevealed writes.
        string key = "MissionRev:" + Game.ME.id + "_" + missionId + "_" + increment;

        if (isTutotrialMission(missionId))
        {
            return _TUT_REVEALED.Contains(key);
        }


        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    public static void saveRevealed(int missionId, int increment)
    {
        string key = "MissionRev:" + Game.ME.id + "_" + missionId + "_" + increment;

        if (isTutotrialMission(missionId))
        {
            _TUT_REVEALED.Add(key);
        }
        else
        {
            PlayerPrefs.SetInt(key, 1);
        }
    }

    //states
    public enum MISSION_STATE
    {
        NEW_MISSION,
        IN_PROGRESS_MISSION,
        READY_MISSION,
        NO_MISSION,
        CLAIMED
    };

    public static MISSION_STATE GetMissionState(int missionId, int increment)
    {
        ParadigmRow row = Game.ME["mission2_lines"][missionId];

        // A mission with no row reads as NEW_MISSION.
        if (row == null) return MISSION_STATE.NEW_MISSION;

        int current = row.getInt("current");
        // An increment already passed is CLAIMED, a later one is NEW_MISSION, and the current one
        // stays NEW_MISSION until revealed. With current 3, asked 3, revealed and progress 2, the
        // state is IN_PROGRESS_MISSION; progress 3 gives READY_MISSION.
        if (current > increment) return MISSION_STATE.CLAIMED;
        else if (current < increment) return MISSION_STATE.NEW_MISSION;
        if (!getRevealed(missionId, increment)) return MISSION_STATE.NEW_MISSION;

        int prog = missionProgress(missionId);
        if (prog >= increment)
        {
            return MISSION_STATE.READY_MISSION;
        }
        else
        {
            return MISSION_STATE.IN_PROGRESS_MISSION;
        }
    }
}
