/*
 * Decides whether a rewarded video ad can be shown and plays it, trying a list of ad providers in
 * order. Callers use the two static methods, and each call creates a short-lived object that walks
 * the provider list asynchronously, one callback per step, so initialize must have filled the list
 * first. The first provider that reports a ready video is used. If none has one, the availability
 * callback gets false and play completes at once. The Unity Ads provider refreshes currencies from
 * the server after a video before it reports completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class VideoAds {
    /// <summary>
    /// The base behavior reports no video and completes play at once, so a subclass only overrides
    /// what it supports.
    /// </summary>
    private class VideoProviderWrapper {

        public VideoProviderWrapper() {

        }

        public virtual void videoAvailable(Action<bool> callback) {
            callback(false);
        }

        public virtual void videoPlay(System.Action onComplete) {
            onComplete();
        }

        
    }

    private class UnityAdsVideoProvider : VideoProviderWrapper {
        private Dictionary<PublishingEngine.DistributionPlatform, string> _appIds = new Dictionary<PublishingEngine.DistributionPlatform,string>() {
            {PublishingEngine.DistributionPlatform.GooglePlay, "UNITY_ADS_GOOGLE_PLAY_GAME_ID"},
            {PublishingEngine.DistributionPlatform.AppleAppStore, "UNITY_ADS_APP_STORE_GAME_ID"}
        };
        private bool _disabled;
        private bool _playing;
        private Action _onComplete;
        private ModalGeneral _wait;

        public UnityAdsVideoProvider() {
            // Only Google Play and Apple App Store have an id in _appIds, so every other platform
            // stays disabled and never indexes that map.
            _disabled = true;
            if (Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.GooglePlay || Config.DISTRIBUTION_PLATFORM == PublishingEngine.DistributionPlatform.AppleAppStore) {
                _disabled = false;
            }
        }

        public override void videoAvailable(Action<bool> callback) {
            if(_disabled){
                callback(false);
            }else{
                // Initializes the ad SDK lazily, on the first availability check.
                if (!Advertisement.isInitialized) Advertisement.Initialize(_appIds[Config.DISTRIBUTION_PLATFORM]);
                callback(Advertisement.IsReady("rewardedVideo"));
            }
        }

        public override void videoPlay(System.Action onComplete) {
            _onComplete = onComplete;
            // The result callback runs for every show result, so completion follows finished,
            // skipped and failed plays alike, after the currency refresh.
            Advertisement.Show("rewardedVideo", new ShowOptions { resultCallback = (ShowResult r) => {
                _wait = Game.CONTROLLER.modalLauncher.general(Stringuistics.get("IAP", "please_wait"));
                afterCheck();
            } });
        }

        private void afterCheck() {
            Game.CONTROLLER.server.UpdateCurrencies(done);
        }
        /// <summary>
        /// Closes the wait modal opened when the ad ended, and only then hands control back to the
        /// caller.
        /// </summary>
        private void done(ServerRequest s) {
            _wait.close();
            _wait = null;
            _playing = false;
            _onComplete();
        }

    }

    private class VideoPlay {
        private VideoProviderWrapper _provider;
        private System.Action _onComplete;

        public VideoPlay(System.Action onComplete) {
            _onComplete = onComplete;
            // The check picks a provider and calls gotProvider. A null provider means none had a
            // video, and the caller's completion still runs.
            new VideoAvailableCheck(gotProvider);
        }

        private void gotProvider(VideoProviderWrapper provider) {
            _provider = provider;
            if(_provider == null) {
                _onComplete();
            }else {
                _provider.videoPlay(_onComplete);
            }
        }
    }

    // Checks for availiable video ads from different ad providers.
    private class VideoAvailableCheck {
        private int _index;
        private Action<VideoProviderWrapper> _callback;
        private VideoProviderWrapper _cur;

        public VideoAvailableCheck(Action<VideoProviderWrapper> callback) {
            _callback = callback;
            checkNext();
        }
        private void checkNext() {
            // _index counts providers already tried. Once it reaches the list size, every provider
            // has said no and the callback gets null; with an empty list this is the first answer.
            if (_index + 1 > _providers.Count) {
                _callback(null);
            } else {
                _cur = _providers[_index];
                _index++;
                // afterCheck moves on to the next provider when the answer is false, so checks run
                // one after another, each waiting for the previous answer.
                _cur.videoAvailable(afterCheck);
            }
        }

        private void afterCheck(bool b) {
            if(b) {
                _callback(_cur);
            }else {
                checkNext();
            }
        }
    }

    /// <summary>
    /// Static and shared by every check; each call to initialize adds another Unity Ads provider.
    /// </summary>
    private static List<VideoProviderWrapper> _providers = new List<VideoProviderWrapper>();

    public static void initialize() {
        _providers.Add(new UnityAdsVideoProvider());
    }

    // Caller's function is passed in to check for avaliable videos
    public static void videoAvailable (Action<bool> callback) {
        new VideoAvailableCheck((VideoProviderWrapper provider) => {
            callback(provider != null);
        });
    }

    // On done triggers when the video finishes playing or fails to play
    public static void videoPlay(Action onComplete) {
        new VideoPlay(onComplete);
    }
}
