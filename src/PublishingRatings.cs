using System;
using UnityEngine;

/// <summary>
/// Asks the player to rate the game. The game's own rating prompt comes first: a low rating ends the asking, a good
/// one leads to the prompt to rate the game in the store, which opens its store page (Okay), ends the asking (No
/// thanks) or is asked again at the next chance (Later). Off Android, where no store page is known, the simple message
/// shows, once.
/// </summary>
public static class PublishingRatings
{
    public enum ExternalPromptResponse
    {
        Okay,
        NoThanks,
        Later
    }

    private const string RATED_KEY = "ratingGiven";
    private const string DONE_KEY = "ratingDone";
    private const int GOOD_RATING = 4;

    private static Action<Action<int>> _prompt;
    private static Action<Action<ExternalPromptResponse>> _externalPrompt;
    private static Action _showSimple;
    private static Action<int> _ratingMade;

    public static void Start(Action<Action<int>> prompt, Action<Action<ExternalPromptResponse>> externalPrompt, Action showSimple, Action<int> ratingMade)
    {
        _prompt = prompt;
        _externalPrompt = externalPrompt;
        _showSimple = showSimple;
        _ratingMade = ratingMade;
    }

    /// <summary>
    /// Shows the next rating prompt, unless the asking has ended; true when a prompt was shown.
    /// </summary>
    public static bool getRatings()
    {
        if (_prompt == null || PlayerPrefs.GetInt(DONE_KEY, 0) == 1)
        {
            return false;
        }
        if (Config.HARDWARE_PLATFORM != PublishingEngine.HardwarePlatform.Android)
        {
            done();
            _showSimple();
        }
        else if (PlayerPrefs.GetInt(RATED_KEY, 0) >= GOOD_RATING)
        {
            _externalPrompt(answered);
        }
        else
        {
            _prompt(rated);
        }
        return true;
    }

    private static void rated(int rating)
    {
        PlayerPrefs.SetInt(RATED_KEY, rating);
        _ratingMade(rating);
        if (rating < GOOD_RATING)
        {
            done();
            return;
        }
        _externalPrompt(answered);
    }

    private static void answered(ExternalPromptResponse response)
    {
        if (response == ExternalPromptResponse.Later)
        {
            return;
        }
        done();
        if (response == ExternalPromptResponse.Okay)
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
    }

    private static void done()
    {
        PlayerPrefs.SetInt(DONE_KEY, 1);
    }
}
