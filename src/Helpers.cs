using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared helpers of the scripts: loading and making prefabs and art, times and colours as text, hashes, the
/// achievements still to earn, and a craft's damage per second.
/// </summary>
public static class Helpers
{
    public enum ButtonStyle
    {
        Orange,
        Grey
    }

    private static List<Dictionary<string, object>> _achievementsToEarn = new List<Dictionary<string, object>>();

    /// <summary>
    /// The scene's Socket: the Game component.
    /// </summary>
    public static Socket Socket
    {
        get { return Game.SINGLETON; }
    }

    /// <summary>
    /// The prefab at that resources path.
    /// </summary>
    public static GameObject resourceLoad(string path)
    {
        return Resources.Load<GameObject>(path);
    }

    /// <summary>
    /// A new instance of the prefab at that resources path (named as Unity names a copy, "name(Clone)"), at the position
    /// given, in the world or, with local, relative to its parent. The user interface's prefabs ("ui/...") are made under
    /// the UI root, as NGUI's widgets need.
    /// </summary>
    public static GameObject create(string path, Vector3? position = null, bool local = false)
    {
        GameObject made = UnityEngine.Object.Instantiate(resourceLoad(path));
        if (path.StartsWith("ui/"))
        {
            made.transform.SetParent(GameObject.Find("UI Root").transform, false);
        }
        if (position.HasValue && local)
        {
            made.transform.localPosition = position.Value;
        }
        else if (position.HasValue)
        {
            made.transform.position = position.Value;
        }
        return made;
    }

    public static Material materialLoad(string path)
    {
        return Resources.Load<Material>(path);
    }

    /// <summary>
    /// The sprite of that name in the sprite sheet at that path, or null.
    /// </summary>
    public static Sprite spriteSheetLoad(string path, string name)
    {
        foreach (Sprite sprite in Resources.LoadAll<Sprite>(path))
        {
            if (sprite.name == name)
            {
                return sprite;
            }
        }
        return null;
    }

    /// <summary>
    /// The material that a craft's renderer has in its own prefab.
    /// </summary>
    public static Material getCraftOriginalMaterial(string rendererName)
    {
        return materialLoad("crafts/materials/" + rendererName);
    }

    /// <summary>
    /// Plays the full-screen overlay animation of that name over the UI, then removes it.
    /// </summary>
    public static void playOverlayAnimation(string name)
    {
        GameObject overlay = NGUITools.AddChild(GameObject.Find("UI Root"), resourceLoad("ui/overlays/" + name));
        overlay.GetComponent<Animator>().Play(name);
        Socket.DelayedCallback(delegate { NGUITools.Destroy(overlay); }, 3f);
    }

    /// <summary>
    /// Makes the particles of an effect placed in the UI draw over the UI's widgets.
    /// </summary>
    public static void fixUIParticles(GameObject effect)
    {
        foreach (Renderer renderer in effect.GetComponentsInChildren<Renderer>(true))
        {
            renderer.material.renderQueue = 4000;
        }
    }

    /// <summary>
    /// Restyles a button (its sprite and label) and sets its text.
    /// </summary>
    public static void buttonStyleChanger(ButtonStyle style, string text, GameObject button)
    {
        string spriteName = style == ButtonStyle.Orange ? "buttonOrange" : "buttonGrey";
        UIButton uiButton = button.GetComponent<UIButton>();
        uiButton.normalSprite = spriteName;
        uiButton.hoverSprite = spriteName;
        uiButton.pressedSprite = spriteName;
        button.GetComponentInChildren<UISprite>().spriteName = spriteName;
        button.GetComponentInChildren<UILabel>().text = text;
    }

    /// <summary>
    /// A time in seconds as text: its largest parts (days, hours, minutes, seconds), at most parts of them, in words
    /// ("2 hours 5 minutes") or, with compactTime, abbreviated ("2h 5m"); without seconds when a larger part is shown
    /// and showSeconds is false.
    /// </summary>
    public static string TimeToHuman(double seconds, int parts = 4, bool showSeconds = true, bool compactTime = false)
    {
        long left = Math.Max(0L, (long)Math.Ceiling(seconds));
        long[] amounts = { left / 86400, left % 86400 / 3600, left % 3600 / 60, left % 60 };
        string[] units = { "day", "hour", "minute", "second" };
        List<string> shown = new List<string>();
        for (int i = 0; i < amounts.Length && shown.Count < parts; i++)
        {
            if (amounts[i] == 0 || (i == 3 && !showSeconds && shown.Count > 0))
            {
                continue;
            }
            shown.Add(compactTime ? amounts[i] + units[i].Substring(0, 1) : amounts[i] + " " + units[i] + (amounts[i] == 1 ? string.Empty : "s"));
        }
        if (shown.Count == 0)
        {
            shown.Add(compactTime ? "0s" : "0 seconds");
        }
        return string.Join(" ", shown.ToArray());
    }

    public static string TimeToHuman(string seconds, int parts = 4, bool showSeconds = true, bool compactTime = false)
    {
        return TimeToHuman(double.Parse(seconds, CultureInfo.InvariantCulture), parts, showSeconds, compactTime);
    }

    /// <summary>
    /// Seconds of server time left until the server's day ends (midnight UTC).
    /// </summary>
    public static int timeToEndOfDay
    {
        get { return 86400 - ServerTime.get() % 86400; }
    }

    /// <summary>
    /// A colour written "RRGGBB" or "RRGGBBAA" in hex (a leading '#' allowed); white when it can't be read.
    /// </summary>
    public static Color stringToColor(string hex)
    {
        hex = (hex ?? string.Empty).TrimStart('#');
        uint value;
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
            return Color.white;
        }
        if (hex.Length == 6)
        {
            value = (value << 8) | 0xff;
        }
        return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    public static string MD5(string text)
    {
        byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string Base64Encode(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    public static void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    public static string GetVersion()
    {
        return Config.VERSION + Config.VERSION_BUILD;
    }

    /// <summary>
    /// A random point in the battle plane around the centre, at 300 units times the distance factor.
    /// </summary>
    public static Vector3 randomSpawnPoint(float distanceFactor)
    {
        float angle = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
        float distance = 300f * distanceFactor;
        return new Vector3(Mathf.Cos(angle) * distance, 0f, Mathf.Sin(angle) * distance);
    }

    /// <summary>
    /// A value written "min-max" (or a single number) as a random int between them, both included.
    /// </summary>
    public static int fromIntRange(string range)
    {
        float[] bounds = rangeBounds(range);
        return UnityEngine.Random.Range((int)bounds[0], (int)bounds[1] + 1);
    }

    /// <summary>
    /// A value written "min-max" (or a single number) as a random float between them.
    /// </summary>
    public static float fromFloatRange(string range)
    {
        float[] bounds = rangeBounds(range);
        return UnityEngine.Random.Range(bounds[0], bounds[1]);
    }

    private static float[] rangeBounds(string range)
    {
        int dash = range.IndexOf('-', 1);
        string min = dash < 0 ? range : range.Substring(0, dash);
        string max = dash < 0 ? range : range.Substring(dash + 1);
        return new float[] { float.Parse(min, CultureInfo.InvariantCulture), float.Parse(max, CultureInfo.InvariantCulture) };
    }

    /// <summary>
    /// The Photon region of this device, from its time zone: the Americas, Europe and Africa, or Asia.
    /// </summary>
    public static CloudRegionCode getCurrentRegion()
    {
        double hours = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalHours;
        if (hours <= -3)
        {
            return CloudRegionCode.us;
        }
        return hours <= 4 ? CloudRegionCode.eu : CloudRegionCode.asia;
    }

    /// <summary>
    /// A ship's or interceptor's damage per second at its level (an interceptor's is its upgrade), its damage raised
    /// by extraDamage percent.
    /// </summary>
    public static float calculateDps(ParadigmRow craft, float extraDamage)
    {
        TypeRow<string, object> type = craft.type();
        int level = craft.rowSet.name == "interceptors" ? craft.getInt("upgrade") : craft.getInt("level");
        float damage = Convert.ToSingle(Functions.run(type["damage_func"], level));
        damage += extraDamage / 100 * damage;
        return damage / Convert.ToSingle(Functions.run(type["freq_func"], level));
    }

    /// <summary>
    /// The achievements that the player has still to earn, as updateAchCache keeps them.
    /// </summary>
    public static List<Dictionary<string, object>> loadAchievements
    {
        get { return new List<Dictionary<string, object>>(_achievementsToEarn); }
    }

    /// <summary>
    /// With rebuild, the achievements still to earn are made anew from the table and the player's claimed ones;
    /// otherwise the earned achievement given is taken out of them.
    /// </summary>
    public static void updateAchCache(TypeRow<string, object> earned, bool rebuild)
    {
        if (rebuild)
        {
            _achievementsToEarn = new List<Dictionary<string, object>>();
            foreach (TypeRow<string, object> achievement in TypeSelect.select("achievements"))
            {
                ParadigmRow claimed = Game.ME["achievements"][achievement.getInt("id")];
                if (claimed == null || claimed.getInt("claimed") != 1)
                {
                    _achievementsToEarn.Add(achievement);
                }
            }
        }
        if (earned != null)
        {
            _achievementsToEarn.RemoveAll(a => Convert.ToInt32(a["id"]) == earned.getInt("id"));
        }
    }
}
