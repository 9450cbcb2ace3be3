// Stand-in for the game's server: the login by device id, the type tables with their hashes, the players' data and the
// actions that the game posts, answered over HTTP on 127.0.0.1 (a free port) from the JSON files under data/ next to
// this assembly; what the players change is kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    static GameServer s_Running;

    readonly HttpListener m_Listener = new HttpListener();
    readonly string m_Data;
    readonly Dictionary<string, JsonObject> m_Types = new Dictionary<string, JsonObject>();
    readonly Dictionary<string, string> m_Hashes = new Dictionary<string, string>();
    // Row sets ({ set: { key: row } }) by "user|id" or "alliance|id".
    readonly Dictionary<string, JsonObject> m_Objects = new Dictionary<string, JsonObject>();
    readonly Dictionary<string, string> m_Logins = new Dictionary<string, string>();
    readonly Dictionary<string, string> m_Sessions = new Dictionary<string, string>();
    int m_NextUser = 1000;

    // The request being answered.
    string m_Me;
    Dictionary<string, string> m_Form;
    JsonArray m_Changes;

    /// <summary>
    /// Starts the server (a running one is stopped first) with the data of that folder, by default data/ next to this
    /// assembly, and returns its base URL, e.g. http://127.0.0.1:41234/.
    /// </summary>
    public static string Start(string dataFolder = null)
    {
        Stop();
        s_Running = new GameServer(dataFolder ?? Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "data"));
        return s_Running.Url;
    }

    public static void Stop()
    {
        s_Running?.m_Listener.Close();
        s_Running = null;
    }

    public string Url { get; }

    GameServer(string data)
    {
        m_Data = data;
        foreach (string file in Directory.GetFiles(Path.Combine(data, "types"), "*.json"))
        {
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] bytes = File.ReadAllBytes(file);
            m_Types[name] = JsonNode.Parse(bytes).AsObject();
            m_Hashes[name] = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
        }
        foreach (string type in new[] { "user", "alliance" })
            foreach (string file in Directory.Exists(Path.Combine(data, type)) ? Directory.GetFiles(Path.Combine(data, type), "*.json") : new string[0])
                if (!Path.GetFileNameWithoutExtension(file).StartsWith("template"))
                    m_Objects[type + "|" + Path.GetFileNameWithoutExtension(file)] = Items(Fill(file, Path.GetFileNameWithoutExtension(file)));
        for (int tries = 0; ; tries++)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            m_Listener.Prefixes.Clear();
            m_Listener.Prefixes.Add(Url);
            try { m_Listener.Start(); break; }
            catch (HttpListenerException) when (tries < 5) { }
        }
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await m_Listener.GetContextAsync(); }
            catch (Exception) { return; }
            int status = 200;
            string answer;
            try { lock (this) answer = Answer(context.Request, ref status); }
            catch (Exception e) { status = 500; answer = new JsonObject { ["error"] = e.Message }.ToJsonString(); }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    string Answer(HttpListenerRequest request, ref int status)
    {
        string path = request.Url.AbsolutePath.TrimEnd('/');
        if (request.HttpMethod == "GET" && path.EndsWith("/json"))
        {
            // The strings of a language: <any path>/<lang>/json, over the English ones (sections merged key by key, the
            // language's key winning), so that a missing translation shows in English.
            string[] parts = path.Split('/');
            string file = Path.Combine(m_Data, "strings", parts[parts.Length - 2] + ".json");
            JsonObject strings = JsonNode.Parse(File.ReadAllText(Path.Combine(m_Data, "strings", "en.json"))).AsObject();
            if (File.Exists(file))
                foreach (KeyValuePair<string, JsonNode> section in JsonNode.Parse(File.ReadAllText(file)).AsObject())
                    foreach (KeyValuePair<string, JsonNode> key in section.Value.AsObject())
                        (strings[section.Key] ??= new JsonObject())[key.Key] = key.Value?.DeepClone();
            return strings.ToJsonString();
        }
        // Other files that the game fetches (skin images): data/files/<path>.
        if (request.HttpMethod == "GET" && File.Exists(Path.Combine(m_Data, "files", path.TrimStart('/'))))
            return File.ReadAllText(Path.Combine(m_Data, "files", path.TrimStart('/')));
        m_Form = new Dictionary<string, string>();
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            foreach (string pair in reader.ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                m_Form[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
            }
        if (request.HttpMethod == "POST" && path == "/auth") return Login().ToJsonString();
        if (request.HttpMethod == "POST" && path == "/api") return Api().ToJsonString();
        status = 404;
        return new JsonObject { ["error"] = "no such address" }.ToJsonString();
    }

    static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    // The payload is base64 JSON { platform: { isLoggedIn, userId, authKey } }: the logged-in platforms become the
    // session's connections; a platform id seen before gives its user, a new one a user made from the template
    // (user/template.json, a player past the tutorial, or the user/<name>.json that GAME_PLAYER_TEMPLATE names).
    JsonObject Login()
    {
        JsonObject payload = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Field("payload")))).AsObject();
        JsonObject connections = new JsonObject();
        string user = null;
        foreach (KeyValuePair<string, JsonNode> platform in payload)
        {
            if (Num(platform.Value["isLoggedIn"]) != 1) continue;
            string id = (string)platform.Value["userId"];
            connections[platform.Key] = new JsonObject { ["id"] = id, ["auth"] = (string)platform.Value["authKey"] };
            user ??= m_Logins.GetValueOrDefault(platform.Key + "|" + id);
        }
        if (connections.Count == 0) return new JsonObject { ["no_auths"] = 1 };
        user ??= NewUser();
        foreach (KeyValuePair<string, JsonNode> c in connections) m_Logins[c.Key + "|" + (string)c.Value["id"]] = user;
        m_Sessions[user] = Guid.NewGuid().ToString("N");
        return new JsonObject { ["user_id"] = user, ["auth"] = m_Sessions[user], ["connections"] = connections };
    }

    string NewUser()
    {
        string id = (m_NextUser++).ToString(CultureInfo.InvariantCulture);
        m_Objects["user|" + id] = Items(Fill(Path.Combine(m_Data, "user", (Environment.GetEnvironmentVariable("GAME_PLAYER_TEMPLATE") ?? "template") + ".json"), id));
        return id;
    }

    // A player's crafts, XP cards, badges and currencies carry the columns of their type that the game reads from them.
    JsonObject Items(JsonObject sets)
    {
        foreach (string set in s_ItemSets)
            foreach (KeyValuePair<string, JsonNode> row in sets[set]?.AsObject() ?? new JsonObject()) TypeColumns(set, row.Value.AsObject());
        return sets;
    }

    static readonly string[] s_ItemSets = { "ships", "interceptors", "xp_cards", "captain_badges", "currencies" };

    // Gives a row of those sets its type's name, rarity, flat, maxima, ability, escort bonus and stat functions where it has none.
    JsonObject TypeColumns(string set, JsonObject row)
    {
        if (s_ItemSets.Contains(set) && row["type"] is JsonNode type && m_Types[set][type.ToString()] is JsonNode typeRow)
            foreach (string column in new[] { "name", "rarity", "flat", "max_level", "max_upgrade", "ability", "escort_bonus", "damage_func", "freq_func", "speed_func", "range_func", "plating_func" })
                if (row[column] == null && typeRow[column] is JsonNode value) row[column] = value.DeepClone();
        return row;
    }

    // The object's row sets from the file, where "$now" and "$today" become the time and the day number, "$now-60" or
    // "$today-1" that many seconds or days off, and $id its id.
    static JsonObject Fill(string file, string id) => JsonNode.Parse(Regex.Replace(File.ReadAllText(file), "\"\\$(now|today)([-+][0-9]+)?\"",
        m => ((m.Groups[1].Value == "now" ? Now : Now / 86400) + (m.Groups[2].Success ? long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0)).ToString(CultureInfo.InvariantCulture))
        .Replace("$id", id)).AsObject();

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    static long Num(JsonNode n) => n != null && double.TryParse(n.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (long)d : 0;

    string Field(string name) => m_Form.GetValueOrDefault(name);
    long Arg(string name) => Num(Field(name));
    bool Flag(string name) => Field(name) == "1";

    // Every answer of the API carries code 1 (unless the action says otherwise), the server's time and the changes made.
    JsonObject Api()
    {
        m_Me = Field("user_id");
        if (m_Me == null || m_Sessions.GetValueOrDefault(m_Me) != Field("auth")) return new JsonObject { ["error"] = "not logged in" };
        Seen();
        m_Changes = new JsonArray();
        JsonObject reply = Act(Field("action") ?? "");
        if (reply.ContainsKey("error")) return reply;
        reply["code"] ??= 1;
        reply["time"] = Now;
        if (m_Changes.Count > 0) reply["changes"] = m_Changes;
        return reply;
    }

    JsonObject Act(string action)
    {
        JsonObject reply = new JsonObject();
        if (action.StartsWith("FleetCrew") || action == "CaptainSwap")
        {
            if (Me("crew", Field("crew")) == null) return Error("no such crew");
            if (CrewRefused(action) is JsonObject refused) return refused;
        }
        switch (action)
        {
            case "GetTypes":
                JsonObject known = JsonNode.Parse(Field("hashes") ?? "{}").AsObject(), types = new JsonObject();
                foreach (KeyValuePair<string, JsonObject> table in m_Types)
                    if ((string)known[table.Key] != m_Hashes[table.Key])
                        types[table.Key] = new JsonObject { ["hash"] = m_Hashes[table.Key], ["rows"] = table.Value.DeepClone() };
                reply["me"] = m_Me;
                reply["types"] = types;
                break;
            case "GetMe":
                SendAll("user", m_Me);
                break;
            case "GetViewFleet":
            case "GetVisit":
                if (!SendAll("user", Field("target"))) return Error("no such player");
                break;
            case "GetAlliance":
                SendAll("alliance", Me("users", "")?["alliance"]?.ToString());
                break;
            case "SavePrefs":
                foreach (KeyValuePair<string, JsonNode> pref in JsonNode.Parse(Field("prefs")).AsObject())
                    Put("prefs", pref.Key, new JsonObject { ["key"] = pref.Key, ["value"] = pref.Value?.DeepClone() });
                break;
            case "UserSetName":
                Put("users", "", new JsonObject { ["name"] = Field("name") });
                break;
            case "SetTutorialProgress":
                Put("users", "", new JsonObject { ["current_tutorial"] = Arg("tutorial") });
                break;
            case "PreTutorialProgress":
                Put("users", "", new JsonObject { ["t_phase"] = Arg("progress") });
                break;
            case "SaveBackground":
                Put("users", "", new JsonObject { ["bg"] = Field("background") });
                break;
            case "SaveOtherBackground":
                if (!m_Objects.ContainsKey("user|" + Field("target"))) return Error("no such player");
                Put("users", "", new JsonObject { ["bg"] = Field("background") }, Field("target"));
                break;
            case "ItemDestroy":
                if (Me(Field("table"), Field("item")) == null) return Error("no such item");
                Remove(Field("table"), Field("item"));
                break;
            case "PEAchievementClaim":
                return AchievementClaim(reply);
            case "FleetRename":
                Put("fleets", Field("fleet_id"), new JsonObject { ["name"] = Field("name") });
                break;
            case "CurrencySync":
                Put("users", "", new JsonObject { ["chances_last"] = Now / 86400, ["free_draw_last"] = Now });
                break;
            case "CurrencySyncs":
                // Each synced currency grows by one per freq seconds since its last sync, up to its cap's amount.
                foreach (JsonNode sync in m_Types["currency_syncs"].Select(r => r.Value))
                {
                    string currency = sync["currency"].ToString();
                    long amount = Num(Me("currencies", currency)?["amount"]), last = Num(Me("currencies", currency)?["last_sync"]);
                    long cap = Num(Me("currencies", sync["currency_cap"].ToString())?["amount"]), steps = (Now - last) / Math.Max(1, Num(sync["freq"]));
                    if (steps > 0) Put("currencies", currency, new JsonObject { ["type"] = Num(currency), ["amount"] = Math.Max(amount, Math.Min(cap, amount + steps)), ["last_sync"] = Now });
                }
                break;
            case "EventTrigger":
                // A full row of the type: new, at its first goal (whose giver it takes) with no progress, unpinned.
                JsonNode eventType = m_Types["events"][Field("type") ?? ""];
                if (eventType == null) return Error("no such event");
                Put("events", Field("type"), new JsonObject { ["id"] = Arg("type"), ["type"] = Arg("type"), ["state"] = "new", ["giver"] = Num(JsonNode.Parse((string)eventType["goals"] ?? "[{}]")[0]["giver"]),
                    ["goal"] = 0, ["progress"] = "", ["pinned"] = 0, ["priority"] = Num(eventType["priority"]) });
                break;
            case "EventStarted":
                Put("events", Field("type"), new JsonObject { ["state"] = "active" });
                break;
            case "SyncGlobalSales":
                // The global sales still running, their columns as text.
                reply["sales"] = new JsonArray(m_Types.GetValueOrDefault("sales_global", new JsonObject())
                    .Where(s => Num(s.Value["start_time"]) <= Now && Now < Num(s.Value["end_time"]))
                    .Select(s => (JsonNode)new JsonObject(s.Value.AsObject().Select(c => KeyValuePair.Create(c.Key, (JsonNode)c.Value?.ToString())))).ToArray());
                break;
            case "FleetCrewAdd":
                Put("crew", Field("crew"), new JsonObject { ["fleet"] = Arg("fleet_id"), ["is_captain"] = Flag("captain") ? 1 : 0 });
                break;
            case "FleetCrewRemove":
                Put("crew", Field("crew"), new JsonObject { ["fleet"] = 0, ["is_captain"] = 0 });
                break;
            case "CaptainSwap":
                foreach (KeyValuePair<string, JsonNode> old in Rows("crew").Where(c => Num(c.Value["fleet"]) == Arg("fleet_id") && Num(c.Value["is_captain"]) == 1).ToList())
                    Put("crew", old.Key, new JsonObject { ["fleet"] = 0, ["is_captain"] = 0 });
                Put("crew", Field("crew"), new JsonObject { ["fleet"] = Arg("fleet_id"), ["is_captain"] = 1 });
                break;
            case "LadderGetActiveIDs":
                // Each ladder runs in rounds of its duration, so every one of the table is running.
                reply["ladders"] = new JsonArray(m_Types.GetValueOrDefault("ladders", new JsonObject()).Where(l => Num(l.Value["duration"]) > 0).Select(l => (JsonNode)Num(l.Value["id"])).ToArray());
                break;
            case "SlotUnlock":
                if (Me("fleet_slots", SlotKey()) == null)
                    Put("fleet_slots", SlotKey(), new JsonObject { ["fleet_id"] = Arg("fleet_id"), ["type"] = Arg("slot_type"), ["upgrade"] = 1, ["cons_start"] = 0, ["contains"] = 0, ["contains_type"] = "" });
                break;
            case "SlotCraftAdd":
                return Repower(Place(Arg("slot_type")));
            case "SlotCraftRemove":
                Empty(Arg("slot_type"), Flag("escorts"), Flag("interceptors"));
                return Repower(reply);
            case "SlotCraftSwap":
                Empty(Arg("slot_type"), Flag("escorts"), Flag("interceptors"));
                return Repower(Place(Arg("slot_type")));
            case "SlotUpgradeBegin":
                Put("fleet_slots", SlotKey(), new JsonObject { ["cons_start"] = Now });
                break;
            case "SlotUpgradeCancel":
                Put("fleet_slots", SlotKey(), new JsonObject { ["cons_start"] = 0 });
                break;
            case "SlotUpgradeSkip":
            case "SlotUpgradeComplete":
                // Only a slot under construction gets its next upgrade; a rush pays the skip cost of its time left in credits.
                if (Num(Me("fleet_slots", SlotKey())?["cons_start"]) == 0) return BaseRefused;
                if (action == "SlotUpgradeSkip" && !ShopSpend(1, SkipCost(SlotLeft()))) return Error("not enough currency");
                Put("fleet_slots", SlotKey(), new JsonObject { ["cons_start"] = 0, ["upgrade"] = Num(Me("fleet_slots", SlotKey())["upgrade"]) + 1 });
                break;
            default:
                // The other parts' actions: a method On<Action>(reply) in their own file of this class; any other is refused.
                MethodInfo handler = typeof(GameServer).GetMethod("On" + action, BindingFlags.Instance | BindingFlags.NonPublic);
                if (handler != null) return (JsonObject)handler.Invoke(this, new object[] { reply });
                return Error("unknown action " + action);
        }
        return reply;
    }

    static JsonObject Error(string text) => new JsonObject { ["error"] = text };

    string SlotKey(long slotType = 0) => Field("fleet_id") + "|" + (slotType == 0 ? Arg("slot_type") : slotType);

    // Puts the craft (row "craft" of set "table") into the slot: a host joins the fleet, an escort or interceptor the
    // bay's host. With "rarity", a craft rarer than the slot's upgrade is refused (code 0).
    JsonObject Place(long slotType)
    {
        string table = Field("table"), craft = Field("craft");
        JsonNode craftRow = Me(table, craft), slot = Me("fleet_slots", SlotKey(slotType));
        if (craftRow == null || slot == null) return Error("no such craft or slot");
        JsonNode type = m_Types.GetValueOrDefault(table)?[craftRow["type"]?.ToString() ?? ""];
        if (Flag("rarity") && Num(craftRow["rarity"] ?? type?["rarity"]) > Num(slot["upgrade"])) return BaseRefused;
        JsonNode slotRowType = m_Types["fleet_slots"][slotType.ToString(CultureInfo.InvariantCulture)];
        if ((string)slotRowType["capacity"] == "host")
            Put(table, craft, new JsonObject { ["fleet"] = Arg("fleet_id"), ["host_ship"] = 0 });
        else
            Put(table, craft, new JsonObject { ["fleet"] = 0, ["host_ship"] = Num(Me("fleet_slots", SlotKey(BaySlots(slotRowType, "host").First()))?["contains"]) });
        Put("fleet_slots", SlotKey(slotType), new JsonObject { ["contains"] = Num(craft), ["contains_type"] = table });
        Join(table, craft, Arg("fleet_id"));
        return new JsonObject();
    }

    // Empties the slot, its craft leaving the fleet; a host slot also empties the bay's escort and interceptor slots when
    // asked.
    void Empty(long slotType, bool escorts, bool interceptors)
    {
        JsonNode slot = Me("fleet_slots", SlotKey(slotType));
        if (slot == null || Num(slot["contains"]) == 0) return;
        Put((string)slot["contains_type"], slot["contains"].ToString(), new JsonObject { ["fleet"] = 0, ["host_ship"] = 0 });
        Join((string)slot["contains_type"], slot["contains"].ToString(), 0);
        Put("fleet_slots", SlotKey(slotType), new JsonObject { ["contains"] = 0, ["contains_type"] = "" });
        JsonNode type = m_Types["fleet_slots"][slotType.ToString(CultureInfo.InvariantCulture)];
        if ((string)type["capacity"] != "host") return;
        foreach (long dependent in (escorts ? BaySlots(type, "escort") : Enumerable.Empty<long>()).Concat(interceptors ? BaySlots(type, "inter") : Enumerable.Empty<long>()))
            Empty(dependent, false, false);
    }

    // The fleet slot types of the same bay with that capacity.
    IEnumerable<long> BaySlots(JsonNode slotType, string capacity) => m_Types["fleet_slots"]
        .Where(t => Num(t.Value["bay_index"]) == Num(slotType["bay_index"]) && (string)t.Value["capacity"] == capacity).Select(t => Num(t.Key));

    IEnumerable<KeyValuePair<string, JsonNode>> Rows(string set) => m_Objects["user|" + m_Me][set]?.AsObject() ?? new JsonObject();

    JsonNode Me(string set, string key) => key == null ? null : m_Objects["user|" + m_Me][set]?[key];

    // Merges the columns into the player's row (made when missing), or another user's, and records the change.
    void Put(string set, string key, JsonObject columns, string user = null)
    {
        user ??= m_Me;
        JsonObject sets = m_Objects["user|" + user];
        JsonObject rows = (sets[set] ??= new JsonObject()).AsObject();
        JsonObject row = TypeColumns(set, Merge(rows, key, columns));
        m_Changes.Add(Change("user", user, set, key, row));
    }

    // Merges the columns into the row of that key (made when missing) and returns the row.
    static JsonObject Merge(JsonObject rows, string key, JsonObject columns)
    {
        JsonObject row = (rows[key] ??= new JsonObject()).AsObject();
        foreach (KeyValuePair<string, JsonNode> column in columns.ToList()) row[column.Key] = column.Value?.DeepClone();
        return row;
    }

    static JsonObject Change(string type, string id, string set, string key, JsonNode row) =>
        new JsonObject { ["object"] = type, ["object_id"] = id, ["row_set"] = set, ["key"] = key, ["data"] = row?.DeepClone() };

    // Sends every row of the object as changes; false when there is no such object.
    bool SendAll(string type, string id)
    {
        if (id == null || !m_Objects.TryGetValue(type + "|" + id, out JsonObject sets)) return false;
        if (type == "user" && sets["users"]?[""] is JsonObject user) user["base_power"] = BasePower(sets);
        SendRows(type, id, sets);
        return true;
    }

    // Sends every row of those row sets as changes of the object.
    void SendRows(string type, string id, JsonObject sets)
    {
        foreach (KeyValuePair<string, JsonNode> set in sets)
            foreach (KeyValuePair<string, JsonNode> row in set.Value.AsObject())
                m_Changes.Add(Change(type, id, set.Key, row.Key, row.Value));
    }
}
