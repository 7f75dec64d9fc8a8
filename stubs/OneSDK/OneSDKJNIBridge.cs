// Stand-in for the OneSDK Android plugin (Java class com.galvitor.onesdk.OneSDKJNIBridge): ads, analytics, notifications,
// leaderboard and rating, called by name through AndroidJavaClass.
using System;
using System.Globalization;
using UnityEngine;

namespace com.galvitor.onesdk
{
    public static class OneSDKJNIBridge
    {
        // the host's `skipad`: the next reward video is skipped (reset when used)
        public static bool SkipNextVideo;
        public static bool BannerShown;

        public static void showBannerAd(string place)
        {
            BannerShown = true;
            Log("showBannerAd", place);
        }

        public static void removeBannerAd(string place)
        {
            BannerShown = false;
            Log("removeBannerAd", place);
        }

        public static int isShowBannerAd(string place)
        {
            return BannerShown ? 1 : 0;
        }

        public static int isShowNativeAd(string place)
        {
            return 0;
        }

        public static int isNativeAdReady(string place)
        {
            return 0;
        }

        public static int isInterstitialAdReady(string place)
        {
            return 1;
        }

        public static int isRewardVideoReady()
        {
            return 1;
        }

        public static void showInterstitalAd(string place)
        {
            Log("showInterstitalAd", place);
            SendLater(new[] { "onInterstitialAdFinished" }, new[] { "{\"channelName\":\"onesdk\"}" }, 0);
        }

        public static void showRewardVideoAd(string place)
        {
            bool skipped = SkipNextVideo;
            SkipNextVideo = false;
            Log("showRewardVideoAd", place, skipped ? "skipped" : "watched");
            SendLater(new[] { "onShowVideoAdBegin", "onVideoAdFinished", "onShowVideoAdEnd" },
                new[] { "{}", "{\"isSkipped\":" + (skipped ? "true" : "false") + "}", "{}" }, 0);
        }

        public static void trackLogin()
        {
            Log("trackLogin");
        }

        public static void trackEvent(string name, string info)
        {
            Log("trackEvent", name, info);
        }

        public static void addVirtualCurrency(string reason, double value)
        {
            Log("addVirtualCurrency", reason, value);
        }

        public static void consumeVirtualCurrency(string itemName, int itemCount, double virtualCurrency)
        {
            Log("consumeVirtualCurrency", itemName, itemCount, virtualCurrency);
        }

        public static void setPlayerLevel(int level)
        {
            Log("setPlayerLevel", level);
        }

        public static void trackLevelAchieved(string level)
        {
            Log("trackLevelAchieved", level);
        }

        public static void reportScore(int score, string leaderBoardKey)
        {
            Log("reportScore", score, leaderBoardKey);
        }

        public static void showLeaderboard(string leaderBoardKey)
        {
            Log("showLeaderboard", leaderBoardKey);
        }

        public static void registerNotification()
        {
            Log("registerNotification");
        }

        public static void scheduleNotification(int timeFromNow, string alertText, string alertAction, int badgeNumber)
        {
            Log("scheduleNotification", timeFromNow, alertText, alertAction, badgeNumber);
        }

        public static void unscheduleNotification()
        {
            Log("unscheduleNotification");
        }

        public static void launchRate()
        {
            Log("launchRate");
        }

        public static void launchAppReview()
        {
            Log("launchAppReview");
        }

        public static int isNotchScreen()
        {
            return 0;
        }

        public static int isPad()
        {
            return 0;
        }

        // The SDK answers through UnitySendMessage: one message a frame, from the next frame on.
        private static void SendLater(string[] methods, string[] infos, int i)
        {
            if (i >= methods.Length) {
                return;
            }
            Engine.Later(() => {
                GameObject go = GameObject.Find("NativeCallBack");
                if (go == null) {
                    Log("no NativeCallBack for", methods[i]);
                } else {
                    go.SendMessage(methods[i], infos[i]);
                }
                SendLater(methods, infos, i + 1);
            });
        }

        private static void Log(string method, params object[] args)
        {
            string line = "OneSDK: " + method;
            foreach (object a in args) {
                line += " " + Convert.ToString(a, CultureInfo.InvariantCulture);
            }
            Console.Error.WriteLine(line);
        }
    }
}
