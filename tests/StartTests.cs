/*
 * Drives the game through Run and checks its screen text, player state and static settings. The
 * tests cover first start and later levels, saves across restarts, server config, pause and
 * resume, localized texts, rewarded and interstitial ads, banners, and old saves. Tests that
 * change Constant.ConfigUrl put it back in finally. Network tests sleep and step engine frames
 * until an answer arrives or a try limit is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Entity;
using UnityEngine;
using Xunit;

/// <summary>Start, progress, server config, background, texts, ads.</summary>
public class StartTests
{
    [Fact]
    public void FirstStartOpensLevelOneWithNewbieAndLaterLevelsOpenTheBoard()
    {
        Run.Start();
        Assert.Contains("== GameScene", Run.Screen);
        Assert.Contains("dialogs: NewbieView", Run.Screen);
        // The newbie dialog takes three Next clicks to close, and after that the dialog list is
        // empty.
        Run.Do("click NewbieComponent.NextClicked", "click NewbieComponent.NextClicked", "click NewbieComponent.NextClicked");
        // Removing "\r" lets the empty-list check pass when the screen uses CRLF line endings.
        Assert.Contains("dialogs: \n", Run.Screen.Replace("\r", ""));

        Run.Saved(p => p.level = 2);
        Assert.Contains("== MergeScene", Run.Screen);
        // A level-2 save starts with L1 in slot 1 and slots 2 to 4 empty.
        Assert.Contains("board: 1:L1 | 2:- | 3:- | 4:-", Run.Screen);
    }

    [Fact]
    public void ProgressSurvivesARestart()
    {
        Run.Saved(p => { p.level = 3; p.SetCoins(1000); });
        UnitySingleton<PlayerMan>.Instance.AddDiamonds(7, "test");
        Run.Do("click MergeScene.OnPurchaseSkinClicked");
        UnitySingleton<PlayerMan>.Instance.SaveGuideCourse(GuideStep.ClickPurchaseSkin);
        // The board line is captured before the restart, so it can be compared with the board
        // after reload.
        string board = Board();
        Run.Start(Run.Prefs);
        Assert.Equal(3, Run.Player.level);
        // The save began with the default diamond count, so only the 7 added diamonds should be on
        // top of it after the reload.
        Assert.Equal(Constant.DefaultUserDiamonds + 7, Run.Player.diamonds);
        Assert.Contains(GuideStep.ClickPurchaseSkin, Run.Player.guideCourseArray);
        Assert.Equal(board, Board());
        Assert.Contains("2:L1", board);
    }

    private static string Board()
    {
        // Assumes the board is the third line (index 2) of the screen text.
        return Run.Screen.Split('\n')[2];
    }

    // serves one answer on this machine; returns its url
    private static string Serve(HttpListener listener, string answer)
    {
        // Picks a port from 18000 to 19999.
        int port = 18000 + new System.Random().Next(2000);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // The background task answers exactly one request, whatever its path under the prefix, and
        // then closes the response.
        Task.Run(() => {
            HttpListenerContext ctx = listener.GetContext();
            byte[] body = System.Text.Encoding.UTF8.GetBytes(answer);
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        });
        return "http://127.0.0.1:" + port + "/cfg";
    }

    [Fact]
    public void ServerConfigFromThisMachineSetsAdIntervalAndPopCount()
    {
        var listener = new HttpListener();
        string old = Constant.ConfigUrl;
        try {
            Constant.ConfigUrl = Serve(listener, "{\"mergeInterval\":30,\"maxPopCount\":7}");
            Run.Start();
            // Polls at most 100 times, 20 ms apart, stepping a frame each time, until the config
            // value appears.
            for (int i = 0; i < 100 && Constant.MaxPopCount != 7; i++) {
                System.Threading.Thread.Sleep(20);
                Engine.Frame(0.03f);
            }
            Assert.Equal(7, Constant.MaxPopCount);
            var places = (System.Collections.IDictionary)Run.Field(UnitySingleton<AdsManager>.Instance, "adPlaceMap");
            // A mergeInterval of 30 becomes 30000 for every ad place, so seconds are stored as
            // milliseconds.
            foreach (AdPlaceInfo info in places.Values) Assert.Equal(30000, info.interval);
        } finally {
            Constant.ConfigUrl = old;
            listener.Stop();
        }
    }

    [Fact]
    public void AFailingConfigUrlOrAPageThatIsNotJsonLeavesTheDefaults()
    {
        Run.Start();
        var answers = new List<string>();
        // Nothing listens on port 1, so both requests fail. Sending two at once shows each
        // callback gets its own result.
        UnitySingleton<HttpManager>.Instance.DoGet("http://127.0.0.1:1/a", (ok, text) => answers.Add("a " + ok));
        UnitySingleton<HttpManager>.Instance.DoGet("http://127.0.0.1:1/b", (ok, text) => answers.Add("b " + ok));
        for (int i = 0; i < 100 && answers.Count < 2; i++) {
            System.Threading.Thread.Sleep(20);
            Engine.Frame(0.03f);
        }
        answers.Sort();
        Assert.Equal(new List<string> { "a False", "b False" }, answers);   // each request answers its own caller

        string old = Constant.ConfigUrl;
        int pop = Constant.MaxPopCount;
        var listener = new HttpListener();
        try {
            // Two failure cases: an unreachable URL, and a served page that is not JSON.
            foreach (string url in new[] { "http://127.0.0.1:1/none", Serve(listener, "<html>x</html>") }) {
                Constant.ConfigUrl = url;
                Run.Start();
                // A fixed 50 frames, because no change is expected to signal an end.
                for (int i = 0; i < 50; i++) {
                    System.Threading.Thread.Sleep(20);
                    Engine.Frame(0.03f);
                }
                Assert.Contains("== GameScene", Run.Screen);
                Assert.Equal(pop, Constant.MaxPopCount);
                var places = (System.Collections.IDictionary)Run.Field(UnitySingleton<AdsManager>.Instance, "adPlaceMap");
                // 120000 is the interval every ad place keeps when no config is applied.
                foreach (AdPlaceInfo info in places.Values) Assert.Equal(120000, info.interval);
            }
        } finally {
            Constant.ConfigUrl = old;
            listener.Stop();
        }
    }

    [Fact]
    public void PauseSchedulesNotificationsAndResumeShowsOfflineEarnings()
    {
        Run.Saved(p => p.level = 2);
        var err = new StringWriter();
        TextWriter old = Console.Error;
        // Standard error is redirected to capture the "scheduleNotification" output, and restored
        // in finally even if pause throws.
        Console.SetError(err);
        try {
            Run.Do("pause");
        } finally {
            Console.SetError(old);
        }
        Assert.Contains("scheduleNotification", err.ToString());
        Assert.True(Run.Player.lastLeaveTime > 0);
        // Moving the leave time back 3600 * 1000 ms means one hour offline. Resume then shows the
        // OffLine dialog and resets lastLeaveTime to 0.
        Run.Player.lastLeaveTime -= 3600 * 1000;
        Run.Do("resume");
        Assert.Contains("dialogs: OffLine", Run.Screen);
        Assert.Equal(0, Run.Player.lastLeaveTime);
    }

    [Fact]
    public void TextsComeFromTheTermsWithTheirValues()
    {
        Run.Saved(p => p.level = 4);
        Assert.Contains("lbLevelTitle: Level 4", Run.Screen);
        // The title fills the term's {0} with the level. An unknown term comes back as its own
        // key.
        Assert.Equal("Level {0}", I2.Loc.LocalizationManager.GetTranslation("level_num_title"));
        Assert.Equal("no_such_term", I2.Loc.LocalizationManager.GetTranslation("no_such_term"));
    }

    [Fact]
    public void RewardVideoPaysOnlyWhenWatched()
    {
        Run.Saved(p => p.level = 2);
        int diamonds = Run.Player.diamonds;
        // With skipad, the next video counts as not watched, so no reward dialog opens.
        Run.Do("skipad", "click MergeScene.OnDiamondClicked", "wait 1");
        Assert.DoesNotContain("GetItemView", Run.Screen);
        Run.Do("click MergeScene.OnDiamondClicked", "wait 1");
        Assert.Contains("dialogs: GetItemView", Run.Screen);
        Run.Do("click GetItemComponent.OkClicked", "wait 1");
        // A watched video followed by OK adds 30 diamonds.
        Assert.Equal(diamonds + 30, Run.Player.diamonds);
    }

    [Fact]
    public void BannerIsShownInTheLevelGameAndRemovedOnTheBoard()
    {
        Run.Start();
        // Level 1 opens GameScene, which shows the banner. A level-2 save opens the board, which
        // hides it.
        Assert.True(com.galvitor.onesdk.OneSDKJNIBridge.BannerShown);
        Run.Saved(p => p.level = 2);
        Assert.False(com.galvitor.onesdk.OneSDKJNIBridge.BannerShown);
    }

    [Fact]
    public void InterstitialKeepsIntervalFiveSecondAndRemovedAdsRules()
    {
        Run.Saved(p => p.level = 2);
        AdsManager ads = UnitySingleton<AdsManager>.Instance;
        // With the default interval the first interstitial is refused. After SetAdInterval(0) one
        // is shown, but another is still refused right after and 0.2 seconds later.
        Assert.False(ads.ShowInterstitial(AdsPlace.Pass));
        ads.SetAdInterval(0);
        Assert.True(ads.ShowInterstitial(AdsPlace.Pass));
        Assert.False(ads.ShowInterstitial(AdsPlace.Pass));
        Engine.Advance(0.2f);
        Assert.False(ads.ShowInterstitial(AdsPlace.Pass));
        UnitySingleton<PlayerMan>.Instance.RemoveAds();
        // After RemoveAds, interstitials are refused even when they are enabled again.
        ads.EnabledInterstitial(true);
        Assert.False(ads.ShowInterstitial(AdsPlace.Pass));
    }

    [Fact]
    public void OlderSaveIsFilledAndConsecutiveLoginDaysCount()
    {
        // A save with no mergeData and no skins gets both filled in on load, including egg skin 1.
        Run.Saved(p => { p.level = 2; p.mergeData = null; p.allSkinMap.Clear(); });
        Assert.NotNull(Run.Player.mergeData);
        Assert.True(UnitySingleton<PlayerMan>.Instance.HasSkin(1, ItemType.EGG_SKIN));
        PlayerMan man = UnitySingleton<PlayerMan>.Instance;
        int today = man.CurrentDay();
        Run.Player.lastLoginDay = today - 1;
        Run.Player.consecutiveLoginDays = 3;
        // A login yesterday with 3 days gives 4. A second check on the same day still gives 4.
        Assert.Equal(4, man.CheckConsecutiveLoginDay());
        Assert.Equal(4, man.CheckConsecutiveLoginDay());
        Run.Player.lastLoginDay = today - 2;
        // A gap of two days resets the count to 1.
        Assert.Equal(1, man.CheckConsecutiveLoginDay());
        Run.Player.lastLoginDay = today + 1;
        Run.Player.consecutiveLoginDays = 0;
        // A last login in the future with a count of 0 also gives 1.
        Assert.Equal(1, man.CheckConsecutiveLoginDay());
    }
}
