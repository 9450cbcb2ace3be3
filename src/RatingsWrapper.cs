/*
 * Static helpers for asking players to rate the game. They open the in-game ratings modal, show a
 * three-button prompt whose choice maps to a PublishingRatings.ExternalPromptResponse, show a
 * plain message only on the Kongregate distribution platform, and record a given rating to two
 * analytics services.
 */
using System;
using System.Collections.Generic;

public class RatingsWrapper
{
    public RatingsWrapper()
    {
    }

    public static void promptForRating(Action<int> callback)
    {
        Game.CONTROLLER.modalLauncher.ratings(callback);
    }

    public static void externalPrompt(Action<PublishingRatings.ExternalPromptResponse> callback)
    {
        string description = Stringuistics.get("RatingsWrapper", "rate_us_ask");

        List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
        // Each button calls the callback with its own response. The order is Later, No, Yes, and
        // only Yes is styled orange.
        buttons.Add(new ModalGeneralButton(Stringuistics.get("RatingsWrapper", "later_button"), () => { callback(PublishingRatings.ExternalPromptResponse.Later); }, "grey"));
        buttons.Add(new ModalGeneralButton(Stringuistics.get("RatingsWrapper", "no_button"), () => { callback(PublishingRatings.ExternalPromptResponse.NoThanks); }, "grey"));
        buttons.Add(new ModalGeneralButton(Stringuistics.get("RatingsWrapper", "yes_button"), () => { callback(PublishingRatings.ExternalPromptResponse.Okay); }, "orange"));

        Game.CONTROLLER.modalLauncher.general(description, buttons);
    }

    public static void showSimple()
    {
        if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.Kongregate)
        {
            Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("RatingsWrapper", "rate_us"), Stringuistics.get("RatingsWrapper", "okay_button"), null);
        }
    }

    public static void ratingMade(int rating)
    {
        // The same rating is sent twice: once as a publishing analytics metric and once as a
        // custom event.
        PublishingAnalyticsEvent.withName("Game Rated")
                    .withMetric("rating", rating)
                    .submit();

        AnalyticsWrapper.CustomEvent("gameRated", new Dictionary<string, object>
      {
        { "rating", rating },
      });
    }
}
