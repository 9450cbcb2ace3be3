using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The build's settings: the distribution (Google Play), the game server's address and the session of the logged-in
/// player.
/// </summary>
public static class Config
{
    public const string VERSION = "1.0";
    public const string VERSION_BUILD = ".0";

    /// <summary>
    /// Never Dev: its purchase path grants items without payment.
    /// </summary>
    public static readonly PublishingEngine.DistributionPlatform DISTRIBUTION_PLATFORM = PublishingEngine.DistributionPlatform.GooglePlay;

    public static PublishingEngine.HardwarePlatform HARDWARE_PLATFORM
    {
        get { return PublishingEngine.distributionHardwareMap[DISTRIBUTION_PLATFORM]; }
    }

    public static bool ENABLE_FLEET_BAY_RARITY_UPGRADE = true;

    /// <summary>
    /// The game server's address comes from the GAME_SERVER_URL setting (the start and the tests set it).
    /// </summary>
    public static string SERVER
    {
        get
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("GAME_SERVER_URL is not set: the game server has no address");
            }
            return server.TrimEnd('/') + "/";
        }
    }

    public static string END_POINT
    {
        get { return SERVER + "api"; }
    }

    public static string AUTH_ENDPOINT
    {
        get { return SERVER + "auth"; }
    }

    public static string USER_ID;
    public static string AUTH;
    public static PublishingSession PUBLISHING_SESSION;

    // The outside services' keys and scopes. No keys are held, so the analytics that need one stay off.
    public static Dictionary<PublishingEngine.DistributionPlatform, string> PE_ANALYTICS_GOOGLE_CODES = new Dictionary<PublishingEngine.DistributionPlatform, string>();
    public static Dictionary<PublishingEngine.DistributionPlatform, string> PE_ANALYTICS_KEYS_MAT = new Dictionary<PublishingEngine.DistributionPlatform, string>();
    public static string PE_ANALYTICS_MAT_ADVERTISER_ID = string.Empty;
    public static string PE_PLAY_LICENSE_KEY = string.Empty;
    public static string PE_PLAY_WEB_CLIENT_ID = string.Empty;
    public static List<string> PE_FACEBOOK_SCOPE_READ = new List<string> { "public_profile", "user_friends" };
    public static List<string> PE_FACEBOOK_SCOPE_PUBLISH = new List<string> { "publish_actions" };

    /// <summary>
    /// A tablet: a screen of seven inches or more across.
    /// </summary>
    public static bool isBigScreen
    {
        get
        {
            float dpi = Screen.dpi > 0 ? Screen.dpi : 160f;
            return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi >= 7f;
        }
    }

    public static bool isDesktop
    {
        get
        {
            return !Application.isMobilePlatform;
        }
    }
}
