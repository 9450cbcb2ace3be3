// Stand-in for the game's server: the social part's actions (missions, friends, gifts, referral prizes, messages,
// leaderboards, the alliance discussion, events and ladders), answered from the stored players and the type tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // A finished daily or one-time mission (its counter, or the crew count for globalCrewCount, at its threshold) is
    // collected once for its reward; anything else is refused with code 0.
    JsonObject OnMissionComplete(JsonObject reply)
    {
        JsonNode row = Me("missions", Field("type")), type = m_Types["missions"][Field("type") ?? ""];
        if (row == null || type == null) return Error("no such mission");
        long done = (string)type["target_value"] == "globalCrewCount" ? Rows("crew").Count() : Num(row["counter"]);
        if (Num(row["triggered"]) != 1 || Num(row["collected"]) == 1 || done < Num(type["target_threshold"])) return BaseRefused;
        Put("missions", Field("type"), new JsonObject { ["collected"] = 1 });
        reply["drops"] = SocialGrant((string)type["reward"]);
        return reply;
    }

    // A mission line whose condition (count,SET / sum,SET,COL / max,SET,COL over the player's rows) reaches its current
    // step gives its reward and moves on by its increment.
    JsonObject OnMission2Claim(JsonObject reply)
    {
        JsonNode line = Me("mission2_lines", Field("type")), type = m_Types["mission2_lines"][Field("type") ?? ""];
        if (line == null || type == null) return Error("no such mission line");
        long current = Num(line["current"]);
        if (current > Num(line["last"]) || SocialEval((string)type["eval"]) < current) return BaseRefused;
        Put("mission2_lines", Field("type"), new JsonObject { ["current"] = current + Math.Max(1, Num(line["increment"])) });
        reply["drops"] = SocialGrant((string)type["reward"]);
        return reply;
    }

    // A condition over the player's rows: count,SET, sum,SET,COL or max,SET,COL.
    long SocialEval(string condition)
    {
        string[] p = condition.Split(',');
        List<long> values = Rows(p[1]).Select(r => p[0] == "count" ? 1 : Num(r.Value[p[2]])).ToList();
        return p[0] == "max" ? values.DefaultIfEmpty().Max() : p[0] == "sum" || p[0] == "count" ? values.Sum() : 0;
    }

    // Adds each currency drop of the list to the player's balance; the drops as the client shows them.
    JsonArray SocialGrant(string drops)
    {
        JsonArray shown = new JsonArray();
        foreach (JsonNode drop in JsonNode.Parse(drops ?? "[]").AsArray())
        {
            string currency = drop["subtype"].ToString();
            long amount = Num(drop["amount"]);
            if ((string)drop["type"] == "currency")
                Put("currencies", currency, new JsonObject { ["type"] = Num(currency), ["amount"] = Num(Me("currencies", currency)?["amount"]) + amount });
            shown.Add(new JsonObject { ["type"] = (string)drop["type"], ["typeid"] = Num(currency), ["amount"] = amount });
        }
        return shown;
    }

    static string SocialDrop(object type, object subtype, long amount) =>
        new JsonArray(new JsonObject { ["type"] = type.ToString(), ["subtype"] = Num(JsonValue.Create(subtype.ToString())), ["amount"] = amount }).ToJsonString();

    // The daily missions counting that action (their "event") go up by one.
    void SocialCount(string action)
    {
        foreach (KeyValuePair<string, JsonNode> row in Rows("missions").ToList())
            if ((string)m_Types["missions"][row.Value["type"].ToString()]?["event"] == action && Num(row.Value["collected"]) == 0)
                Put("missions", row.Key, new JsonObject { ["counter"] = Num(row.Value["counter"]) + 1 });
    }

    JsonObject SocialUser(string id) => id != null && m_Objects.TryGetValue("user|" + id, out JsonObject user) ? user : null;

    // -2 no such player, -3 already a friend, -4 oneself; else the player's id and name.
    JsonObject OnFriendSearch(JsonObject reply)
    {
        string target = Field("target");
        if (SocialUser(target) == null) return new JsonObject { ["code"] = -2 };
        if (Me("friends", target) != null) return new JsonObject { ["code"] = -3 };
        if (target == m_Me) return new JsonObject { ["code"] = -4 };
        reply["id"] = target;
        reply["name"] = SocialUser(target)["users"][""]["name"]?.DeepClone();
        return reply;
    }

    JsonObject OnFriendAdd(JsonObject reply)
    {
        if (SocialUser(Field("target")) == null || Field("target") == m_Me) return Error("no such player");
        Put("friends", Field("target"), new JsonObject { ["id"] = Field("target"), ["referred"] = 0 });
        SocialCount("FriendAdd");
        return reply;
    }

    JsonObject OnFriendRemove(JsonObject reply)
    {
        if (Me("friends", Field("target")) == null) return Error("no such friend");
        Remove("friends", Field("target"));
        return reply;
    }

    // The friends with their name, captain's image, furthest sector and whether they were referred.
    JsonObject OnFriendsGet(JsonObject reply)
    {
        JsonArray data = new JsonArray();
        foreach (KeyValuePair<string, JsonNode> friend in Rows("friends"))
        {
            JsonObject user = SocialUser(friend.Key);
            if (user == null) continue;
            data.Add(new JsonObject
            {
                ["id"] = friend.Key,
                ["name"] = user["users"][""]["name"]?.DeepClone(),
                ["capt"] = Num(user["crew"]?.AsObject().Select(c => c.Value).FirstOrDefault(c => Num(c["is_captain"]) == 1)?["type"]),
                ["sector"] = user["sectors"]?.AsObject().Select(s => Num(s.Value["type"])).DefaultIfEmpty().Max() ?? 0,
                ["referred"] = Num(friend.Value["referred"])
            });
        }
        reply["count"] = data.Count;
        reply["data"] = data;
        return reply;
    }

    // One of the player's gift currency goes to the friend as a gift row.
    JsonObject OnDirectGift(JsonObject reply)
    {
        JsonObject target = SocialUser(Field("target"));
        if (target == null || !ShopSpend(Arg("prize"), 1)) return Error("no such friend or gift");
        JsonObject gifts = (target["gifts"] ??= new JsonObject()).AsObject();
        long id = gifts.Select(g => Num(JsonValue.Create(g.Key))).DefaultIfEmpty().Max() + 1;
        gifts[id.ToString(CultureInfo.InvariantCulture)] = new JsonObject
        {
            ["id"] = id, ["type"] = 1, ["actor"] = m_Me, ["body"] = "{name} sent you a gift!", ["d_type"] = "currency",
            ["d_subtype"] = Arg("prize"), ["d_amount"] = 1, ["time"] = Now, ["expires"] = 0
        };
        SocialCount("DirectGift");
        return reply;
    }

    // Collects a gift (or, with clear, throws it away); an expired gift is collected only when revived for its price.
    JsonObject OnGiftClaim(JsonObject reply)
    {
        JsonNode gift = Me("gifts", Field("gift"));
        if (gift == null) return Error("no such gift");
        bool expired = Num(gift["expires"]) > 0 && Num(gift["time"]) + Num(gift["expires"]) < Now;
        long price = Num(JsonValue.Create((string)m_Types["level_functions"]["90"]["level_func"]));
        if (!Flag("clear") && expired && (!Flag("revive") || Num(Me("currencies", "1")?["amount"]) < price)) return BaseRefused;
        if (!Flag("clear") && expired) Put("currencies", "1", new JsonObject { ["amount"] = Num(Me("currencies", "1")["amount"]) - price });
        if (!Flag("clear")) reply["drops"] = SocialGrant(SocialDrop(gift["d_type"], gift["d_subtype"], Num(gift["d_amount"])));
        Remove("gifts", Field("gift"));
        return reply;
    }

    // Sends those players' users rows, for their names.
    void SocialNames(IEnumerable<string> users)
    {
        foreach (string user in users.Distinct())
            if (SocialUser(user) != null) m_Changes.Add(Change("user", user, "users", "", SocialUser(user)["users"][""]));
    }

    // The names of those who sent the player's gifts and referral prizes.
    JsonObject OnReferralPrizeNames(JsonObject reply)
    {
        SocialNames(Rows("gifts").Concat(Rows("referral_prizes")).Select(r => r.Value["actor"]?.ToString()));
        return reply;
    }

    // Whether the player's referrals are private, with the names of who referred them and whom they referred.
    JsonObject OnReferralInfo(JsonObject reply)
    {
        SocialNames(Rows("friends").Where(f => Num(f.Value["referred"]) == 1).Select(f => f.Key).Append(Me("users", "")["referred_by"]?.ToString()));
        reply["privacy"] = Num(Me("users", "")["ref_privacy"]);
        return reply;
    }

    JsonObject OnReferralPrivacySet(JsonObject reply)
    {
        Put("users", "", new JsonObject { ["ref_privacy"] = Flag("privacy") ? 1 : 0 });
        return reply;
    }

    JsonObject OnReferralPrizeClaim(JsonObject reply)
    {
        JsonNode prize = Me("referral_prizes", Field("prize"));
        if (prize == null) return Error("no such prize");
        reply["drops"] = SocialGrant(SocialDrop("currency", prize["currency"], Num(prize["amount"]) == -1 ? Num(prize["subtype"]) : Num(prize["amount"])));
        Remove("referral_prizes", Field("prize"));
        return reply;
    }

    // The free prize, every level_functions 61 seconds: the rows of referral_free_prizes.
    JsonObject OnReferralFreePrize(JsonObject reply)
    {
        long wait = Num(JsonValue.Create((string)m_Types["level_functions"]["61"]["level_func"]));
        if (Num(Me("users", "")["last_ref_prize"]) + wait > Now) return BaseRefused;
        Put("users", "", new JsonObject { ["last_ref_prize"] = Now });
        reply["drops"] = SocialGrant(new JsonArray(m_Types["referral_free_prizes"].Select(p => (JsonNode)new JsonObject
            { ["type"] = "currency", ["subtype"] = p.Value["currency"].DeepClone(), ["amount"] = p.Value["amount"].DeepClone() }).ToArray()).ToJsonString());
        return reply;
    }

    JsonObject OnSyncAllMessages(JsonObject reply)
    {
        foreach (KeyValuePair<string, JsonNode> message in Rows("messages"))
            m_Changes.Add(Change("user", m_Me, "messages", message.Key, message.Value));
        return reply;
    }

    // A message is claimed once, with its attachment's drops.
    JsonObject OnMessageClaim(JsonObject reply)
    {
        JsonNode message = Me("messages", Field("message"));
        if (message == null || Num(message["claimed"]) == 1) return Error("no such message");
        Put("messages", Field("message"), new JsonObject { ["claimed"] = 1 });
        if (!string.IsNullOrEmpty((string)message["att"])) reply["drops"] = SocialGrant((string)message["att"]);
        return reply;
    }

    // The stored players ranked by a board's score: 1 strongest fleet, 2 sum of module upgrades, 3 furthest sector,
    // 4 all fleets' power.
    JsonObject OnPELeaderboardsTop(JsonObject reply)
    {
        long board = Arg("board");
        Func<JsonObject, string, string, IEnumerable<long>> col = (u, set, c) => u[set]?.AsObject().Select(r => Num(r.Value[c])) ?? Enumerable.Empty<long>();
        var ranked = m_Objects.Where(o => o.Key.StartsWith("user|")).Select(o => (id: o.Key.Substring(5), user: o.Value, score:
            board == 1 ? col(o.Value, "fleets", "power").DefaultIfEmpty().Max() : board == 2 ? col(o.Value, "modules", "upgrade").Sum()
            : board == 3 ? col(o.Value, "sectors", "type").DefaultIfEmpty().Max() : col(o.Value, "fleets", "power").Sum()))
            .OrderByDescending(r => r.score).ThenBy(r => r.id).ToList();
        int mine = ranked.FindIndex(r => r.id == m_Me);
        reply["scores"] = new JsonArray(ranked.Take((int)Arg("count")).Select(r => (JsonNode)new JsonObject
            { ["userid"] = r.id, ["name"] = r.user["users"][""]["name"]?.DeepClone(), ["score"] = r.score }).ToArray());
        reply["myRank"] = mine + 1;
        reply["myScore"] = ranked[mine].score;
        return reply;
    }

    // The alliances (whose name holds the search text) ranked by their members' fleet power; the player's own alliance's
    // rank and row when in one.
    JsonObject OnAllianceLeaderboardFP(JsonObject reply)
    {
        List<JsonNode> ranked = AlliancesNamed(Field("search") ?? "")
            .Select(id => (JsonNode)new JsonObject { ["id"] = Num(JsonValue.Create(id)), ["name"] = Info(id)["name"].DeepClone(), ["members"] = Members(id).Count(),
                ["sum_fp"] = Members(id).Sum(Power) }).OrderByDescending(a => Num(a["sum_fp"])).ToList();
        int mine = ranked.FindIndex(a => a["id"].ToString() == MyAlliance);
        reply["data"] = new JsonArray(ranked.ToArray());
        if (mine >= 0)
        {
            reply["myRank"] = mine + 1;
            reply["myRow"] = ranked[mine].DeepClone();
        }
        return reply;
    }

    // The alliance's discussion: its posts (row set "chat" of the alliance object), newest first, ten a page, each with its
    // replies; reading it marks the chat read (the player's last_chat).
    JsonObject OnAllianceChatGet(JsonObject reply)
    {
        JsonObject posts = Ally(MyAlliance)?["chat"]?.AsObject() ?? new JsonObject();
        Func<long, JsonArray> thread = null;
        thread = parent => new JsonArray(posts.Select(p => p.Value).Where(p => Num(p["reply_to"]) == parent).OrderByDescending(p => Num(p["id"]))
            .Select(p => { JsonObject post = p.DeepClone().AsObject(); post["replies"] = thread(Num(p["id"])); return (JsonNode)post; }).ToArray());
        reply["chat"] = new JsonArray(thread(0).Skip(10 * (int)Arg("page")).Take(10).Select(p => p.DeepClone()).ToArray());
        Put("users", "", new JsonObject { ["last_chat"] = Now });
        return reply;
    }

    JsonObject OnAllianceChatPost(JsonObject reply)
    {
        string attachment = Field("attachment") ?? "";
        if (attachment != "")
        {
            JsonNode gift = JsonNode.Parse(attachment)[0];
            if (!ShopSpend(Num(gift["subtype"]), 1)) return Error("no such gift");
            gift["accepted"] = 0;
            attachment = new JsonArray(gift.DeepClone()).ToJsonString();
        }
        return AlliancePost(reply, Field("text"), Arg("reply_to"), attachment);
    }

    // The introduction is a post asking the members for a welcome gift.
    JsonObject OnAllianceIntroPost(JsonObject reply)
    {
        Put("users", "", new JsonObject { ["intro"] = 1 });
        return AlliancePost(reply, Field("location") + "\n" + Field("about"), 0, new JsonArray(new JsonObject { ["type"] = "intro", ["gifts"] = new JsonArray() }).ToJsonString());
    }

    JsonObject AlliancePost(JsonObject reply, string text, long replyTo, string attachment)
    {
        string alliance = MyAlliance;
        if (alliance == null || string.IsNullOrWhiteSpace(text)) return Error("no alliance or no text");
        JsonObject posts = (Ally(alliance)["chat"] ??= new JsonObject()).AsObject();
        long id = posts.Count + 1;
        AllyPut(alliance, "chat", id.ToString(CultureInfo.InvariantCulture), new JsonObject { ["id"] = id, ["author"] = m_Me, ["author_type"] = "user",
            ["author_name"] = Me("users", "")["name"]?.DeepClone(), ["body"] = text, ["post_timestamp"] = Now, ["reply_to"] = replyTo, ["a"] = attachment });
        AllyPut(alliance, "alliances", "", new JsonObject { ["last_chat"] = Now });
        return reply;
    }

    // The player's event of that type with its current goal's objectives and their recorded progress.
    (JsonNode row, JsonNode goal, JsonArray goals, JsonArray progress) SocialEvent()
    {
        JsonNode row = Me("events", Field("type"));
        JsonArray goals = row == null ? null : JsonNode.Parse((string)m_Types["events"][Field("type")]["goals"]).AsArray();
        string progress = (string)row?["progress"];
        return (row, goals?[(int)Num(row["goal"])], goals, JsonNode.Parse(string.IsNullOrEmpty(progress) ? "[]" : progress).AsArray());
    }

    // Pays the amount of a "pay" objective of the current goal from the player's currency; its progress becomes the amount.
    JsonObject OnEventPay(JsonObject reply)
    {
        var (row, goal, _, progress) = SocialEvent();
        JsonNode objective = goal?["objectives"]?[(int)Arg("objective")];
        if (objective == null || (string)objective["event"] != "pay" || Arg("amount") != Num(objective["amount"])) return Error("no such objective");
        string currency = objective["params"].AsArray().First(p => (string)p["param"] == "currency")["value"].ToString();
        long have = Num(Me("currencies", currency)?["amount"]);
        if (have < Arg("amount")) return BaseRefused;
        Put("currencies", currency, new JsonObject { ["amount"] = have - Arg("amount") });
        while (progress.Count <= Arg("objective")) progress.Add(0);
        progress[(int)Arg("objective")] = Arg("amount");
        Put("events", Field("type"), new JsonObject { ["progress"] = progress.ToJsonString() });
        return reply;
    }

    JsonObject OnEventPin(JsonObject reply)
    {
        if (Me("events", Field("type")) == null) return Error("no such event");
        foreach (KeyValuePair<string, JsonNode> row in Rows("events").ToList())
            Put("events", row.Key, new JsonObject { ["pinned"] = row.Key == Field("type") ? 1 : 0 });
        return reply;
    }

    // A goal whose objectives are all met (a condition over the player's rows, or the recorded progress) gives its
    // reward; the event moves to its next goal, or is complete after the last.
    JsonObject OnEventGoalClaim(JsonObject reply)
    {
        var (row, goal, goals, progress) = SocialEvent();
        if (row == null || (string)row["state"] != "active") return Error("no such event");
        JsonArray objectives = goal["objectives"].AsArray();
        for (int i = 0; i < objectives.Count; i++)
            if (((string)objectives[i]["type"] == "Object_Value" ? SocialEval((string)objectives[i]["eval"]) : i < progress.Count ? Num(progress[i]) : 0) < Num(objectives[i]["amount"]))
                return BaseRefused;
        reply["drops"] = SocialGrant(goal["reward"].ToJsonString());
        long next = Num(row["goal"]) + 1;
        Put("events", Field("type"), next < goals.Count ? new JsonObject { ["goal"] = next, ["progress"] = "" } : new JsonObject { ["state"] = "complete" });
        return reply;
    }

    // The ladders running now (each of the ladders table runs in rounds of its duration), with their name and prize
    // (ladder_prizes) instances.
    JsonObject OnLadderGet(JsonObject reply)
    {
        JsonArray ladders = new JsonArray(), instances = new JsonArray();
        foreach (KeyValuePair<string, JsonNode> ladder in m_Types["ladders"])
        {
            long duration = Num(ladder.Value["duration"]), start = Now - Now % duration;
            ladders.Add(new JsonObject { ["id"] = Num(ladder.Value["id"]), ["start_time"] = start, ["end_time"] = start + duration });
            instances.Add(new JsonObject { ["meta"] = new JsonObject { ["object_id"] = Num(ladder.Value["id"]) }, ["data"] = new JsonObject { ["name_id"] = ladder.Value["name_id"].DeepClone() } });
            foreach (JsonNode prize in LadderPrizes(ladder.Key))
                instances.Add(new JsonObject { ["meta"] = new JsonObject { ["object_id"] = Num(ladder.Value["id"]) }, ["data"] = prize.DeepClone() });
        }
        reply["ladders"] = ladders;
        reply["ins"] = instances;
        return reply;
    }

    // The prize tiers of a ladder, best first.
    IEnumerable<JsonNode> LadderPrizes(string ladder) => m_Types["ladder_prizes"].Select(p => p.Value).Where(p => p["ladder"].ToString() == ladder).OrderBy(p => Num(p["rank_start"]));

    JsonObject OnLadderJoin(JsonObject reply)
    {
        if (m_Types["ladders"][Field("ladder") ?? ""] == null) return Error("no such ladder");
        if (Me("ladders", Field("ladder")) == null) Put("ladders", Field("ladder"), new JsonObject { ["id"] = Arg("ladder"), ["score"] = 0 });
        return reply;
    }

    // The ladder's players by score, the first count of them, and the asking player's rank, score and prize tier (the
    // first tier whose points, its rank_end, the score reaches; 0 points asks for none).
    JsonObject OnLadderGetScore(JsonObject reply)
    {
        string ladder = Field("ladder");
        var ranked = m_Objects.Where(o => o.Key.StartsWith("user|") && o.Value["ladders"]?[ladder] != null)
            .Select(o => (id: o.Key.Substring(5), user: o.Value, score: Num(o.Value["ladders"][ladder]["score"])))
            .OrderByDescending(r => r.score).ThenBy(r => r.id).ToList();
        int mine = ranked.FindIndex(r => r.id == Field("target"));
        if (mine < 0) return Error("not in this ladder");
        reply["scores"] = new JsonArray(ranked.Take((int)Arg("count")).Select((r, i) => (JsonNode)new JsonObject
        {
            ["rank"] = i + 1, ["score"] = r.score, ["name"] = r.user["users"][""]["name"]?.DeepClone(),
            ["title"] = r.user["users"][""]["active_title"]?.ToString() ?? "0", ["isMe"] = r.id == Field("target")
        }).ToArray());
        int bucket = LadderPrizes(ladder).Select((p, i) => (p, i)).FirstOrDefault(t => ranked[mine].score >= Num(t.p["rank_end"])).i + 1;
        reply["rankInfo"] = new JsonObject { ["score"] = ranked[mine].score, ["rank"] = mine + 1, ["bucket"] = bucket };
        return reply;
    }
}
