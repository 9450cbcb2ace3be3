// Stand-in for the game's server: the settings' actions (the player's push and sign-in keys, bonus codes, titles, support
// email, referral code, the encyclopedia's first visit) and the skinner's (skins put on and taken off crafts).
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    // The player's keys of the push service and the sign-ins (payload: base64 JSON), kept with the player.
    JsonObject OnPESaveKeys(JsonObject reply)
    {
        Put("keys", "", JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Field("payload") ?? ""))).AsObject());
        return reply;
    }

    // A code of data/bonus_codes.json gives its payout once a player for its group (-4 once claimed), until it expires
    // (-5); an unknown code gets code 0.
    JsonObject OnBonusCode(JsonObject reply)
    {
        JsonNode code = JsonNode.Parse(File.ReadAllText(Path.Combine(m_Data, "bonus_codes.json")))[(Field("code") ?? "").Trim().ToUpperInvariant()];
        if (code == null) return BaseRefused;
        string group = code["group"].ToString();
        if (Me("bonus_codes", group) != null) return new JsonObject { ["code"] = -4 };
        if (Num(code["expires"]) > 0 && Num(code["expires"]) < Now) return new JsonObject { ["code"] = -5 };
        Put("bonus_codes", group, new JsonObject { ["code"] = Field("code"), ["time"] = Now });
        reply["message"] = (string)code["message"];
        reply["drops"] = ShopGrant(code["payout"]);
        return reply;
    }

    JsonObject OnsetActiveTitle(JsonObject reply)
    {
        if (Me("titles", Field("title")) == null) return BaseRefused;
        Put("users", "", new JsonObject { ["active_title"] = Arg("title") });
        return reply;
    }

    JsonObject OnsetNoTitle(JsonObject reply)
    {
        Put("users", "", new JsonObject { ["active_title"] = 0 });
        return reply;
    }

    JsonObject OnEmailGet(JsonObject reply)
    {
        reply["email"] = (string)Me("users", "")["email"] ?? "";
        return reply;
    }

    // An address without a name, an @ and a domain is refused with -2.
    JsonObject OnEmailUpdate(JsonObject reply)
    {
        string[] parts = (Field("email") ?? "").Split('@');
        if (parts.Length != 2 || parts[0].Length == 0 || !parts[1].Contains('.')) return new JsonObject { ["code"] = -2 };
        Put("users", "", new JsonObject { ["email"] = Field("email") });
        return reply;
    }

    // A message to support is kept with the player's email; without an email it is refused.
    JsonObject OnEmailSend(JsonObject reply)
    {
        if (string.IsNullOrEmpty((string)Me("users", "")["email"])) return BaseRefused;
        string id = (Rows("support_messages").Count() + 1).ToString();
        Put("support_messages", id, new JsonObject { ["title"] = Field("title"), ["message"] = Field("message"), ["reason"] = Field("reason"), ["email"] = Me("users", "")["email"]?.DeepClone(), ["time"] = Now });
        return reply;
    }

    // The player who gave the code becomes the referrer, once, and the two players friends.
    JsonObject OnReferralCode(JsonObject reply)
    {
        string target = Field("target");
        if (target == m_Me || !m_Objects.ContainsKey("user|" + target) || Num(Me("users", "")["referred_by"]) != 0) return BaseRefused;
        Put("users", "", new JsonObject { ["referred_by"] = Num(target) });
        Put("friends", target, new JsonObject { ["id"] = target });
        Put("friends", m_Me, new JsonObject { ["id"] = m_Me, ["referred"] = 1 }, target);
        return reply;
    }

    JsonObject OnViewEncyclopedia(JsonObject reply)
    {
        Put("stats", "wiki_read", new JsonObject { ["tag"] = "wiki_read", ["c"] = Num(Me("stats", "wiki_read")?["c"]) + 1 });
        return reply;
    }

    // A skin from the player's inventory goes onto the craft; the one it wore goes back.
    JsonObject OnSetSkin(JsonObject reply)
    {
        JsonNode craft = Me(Field("table"), Field("ship"));
        if (craft == null || Num(Me("skins", Field("skin"))?["count"]) <= 0) return Error("no such craft or skin");
        if (Num(craft["skin"]) > 0) SettingsSkins(craft["skin"].ToString(), 1);
        SettingsSkins(Field("skin"), -1);
        Put(Field("table"), Field("ship"), new JsonObject { ["skin"] = Arg("skin") });
        return reply;
    }

    JsonObject OnRemoveSkin(JsonObject reply)
    {
        JsonNode craft = Me(Field("table"), Field("ship"));
        if (craft == null) return Error("no such craft");
        if (Num(craft["skin"]) > 0) SettingsSkins(craft["skin"].ToString(), 1);
        Put(Field("table"), Field("ship"), new JsonObject { ["skin"] = 0 });
        return reply;
    }

    // Adds to the count of a skin in the player's inventory (its row made from the skins table).
    void SettingsSkins(string skin, long amount)
    {
        JsonNode type = m_Types["skins"][skin];
        Put("skins", skin, new JsonObject { ["id"] = Num(skin), ["type"] = Num(skin), ["count"] = Num(Me("skins", skin)?["count"]) + amount,
            ["name"] = type["name"]?.DeepClone(), ["skin"] = type["skin"]?.DeepClone(), ["version"] = type["version"]?.DeepClone() });
    }
}
