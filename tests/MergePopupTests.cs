/*
 * Tests the board's popups and timed features end to end. Enter writes a save to a fresh prefs
 * file and starts the game on it; the tests then drive the UI with Run.Do and read rows of
 * Run.Screen. Row 0 names the scene, row 1 lists the open dialogs and row 2 is the board. Restart
 * flushes PlayerMan to storage before starting again from the same prefs, so edits to Run.Player
 * carry into the next start. Run.Field reads private fields to expose reward amounts and schedules
 * that the screen doesn't show.
 */
using System;
using System.Linq;
using System.Numerics;
using Entity;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>The board's skin shop, offline earnings, fly gift, free rewards, guides, settings, back key,
/// auto popups and the daily bonus.</summary>
public class MergePopupTests
{
    /// <summary>Starts on the board as a returning player would (level 2, guides done, today's bonus claimed, the board's
    /// auto popups on), with the save changed by the action.</summary>
    private static void Enter(Action<PlayerInfo> change)
    {
        PlayerInfo player = PlayerInfo.CreateDefault();
        player.level = 2;
        player.guided = true;
        // With every GuideStep marked done, no guide arrow or hand appears unless a test clears
        // the array.
        player.guideCourseArray.AddRange((GuideStep[])Enum.GetValues(typeof(GuideStep)));
        player.lastClaimDailyBonusDay = Today();
        // The change runs after the defaults, so it can override any of them.
        change(player);
        // Each call gets a new prefs file, so no earlier test's save reaches this start.
        PlayerPrefs.FilePath = Run.NewPrefs();
        PlayerPrefs.SetString("player_key", JsonConvert.SerializeObject(player));
        PlayerPrefs.SetInt("firstOpenGame", 0);
        Run.Start(PlayerPrefs.FilePath);
    }

    private static void Restart()
    {
        UnitySingleton<PlayerMan>.Instance.FlushToStorage();
        Run.Start(Run.Prefs);
    }

    private static int Today() { return Utils.Instance.GetDayByTs(Utils.Instance.GetCurrentTime()); }
    private static long Now() { return Utils.Instance.GetCurrentTime(); }
    private static MergeMan Merge { get { return UnitySingleton<MergeMan>.Instance; } }
    private static string Board { get { return Run.Screen.Split('\n')[2]; } }
    private static string Dialogs { get { return Run.Screen.Split('\n')[1]; } }

    [Fact]
    public void SkinShopSellsForCoinsForDiamondsAndTheFreeSkinForAnAd()
    {
        Enter(p => {
            p.SetCoins(100000);
            p.diamonds = 100;
            p.mergeData.unlockedMaxSkinId = 10;
            p.mergeData.openSlotCount = 8;
            for (int i = 5; i <= 8; i++) p.mergeData.slotData[i].state = "open";
        });
        Run.Do("click MergeScene.OnSkinStoreClicked");
        Assert.Equal("dialogs: ShopView", Dialogs);
        // Cell arguments count from 0, so cell 1 sells skin 2 and cell 6 sells skin 7. The two
        // coin buys fill slots 2 and 3, and each raises the price by a tenth, rounded down: 240,
        // 264, 290.
        Run.Do("click MergeSkinCell.CoinsClicked 1", "click MergeSkinCell.CoinsClicked 1");
        Assert.StartsWith("board: 1:L1 | 2:L2 | 3:L2 | 4:-", Board);
        Assert.Contains("ndCoinsButton/lbCostCoins: 290", Run.Screen);     // 240, 264, 290

        // Diamond buys arrive as boxes. Three cost 22 and the fourth 27, leaving 100 - 66 - 27 =
        // 7.
        for (int i = 0; i < 4; i++) Run.Do("click MergeSkinCell.DiamondClicked 6");
        Assert.Equal(100 - 3 * 22 - 27, Run.Player.diamonds);
        Assert.Contains("4:box | 5:box | 6:box | 7:box | 8:-", Board);
        Run.Do("click MergeSkinCell.DiamondClicked 7");                      // 24 diamonds, 7 left
        Assert.Equal("dialogs: LackDiamondsView, ShopView", Dialogs);
        Assert.Equal(7, Run.Player.diamonds);

        // Claiming the free skin through an ad sets currentFreeSkinId to -1, and its box opens
        // into that skin in slot 8.
        int free = Merge.currentFreeSkinId;
        Run.Do("click LackDiamondsComponent.CloseClicked", "click MergeSkinCell.WatchAdsClicked " + (free - 1), "wait 1");
        Assert.Equal(-1, Merge.currentFreeSkinId);
        Run.Do("wait 30");
        Assert.Contains("4:L7 | 5:L7 | 6:L7 | 7:L7 | 8:L" + free, Board);

        // after the visit the free badge hides for a minute, then shows again
        GameObject badge = UnityEngine.Object.FindObjectOfType<MergeScene>().ndStoreFree;
        Run.Do("click MergeStoreComponent.CloseClicked", "wait 30");
        Assert.False(badge.activeSelf);
        Run.Do("wait 31");
        Assert.True(badge.activeSelf);
    }

    [Fact]
    public void OfflineEarningsPayOnceTwiceForDiamondsOrThriceForAnAd()
    {
        // Each pass restarts with two hours away and an LV.5 in slot 1, then claims through one
        // button. Closing pays the reward once, diamonds pay it twice for 20, and the ad pays it
        // three times.
        foreach (var (button, multi, cost) in new[] { ("CloseClicked", 1, 0), ("OnCostDiamondsClicked", 2, 20), ("OnWatchAdsClicked", 3, 0) }) {
            Enter(p => { p.lastLeaveTime = Now() - 2 * 3600 * 1000; p.mergeData.slotData[1].skinId = 5; });
            Assert.Equal("dialogs: OffLine", Dialogs);
            BigInteger reward = (BigInteger)Run.Field(UnityEngine.Object.FindObjectOfType<OfflineCoinsComponent>(), "rewardCoins");
            Assert.Contains("lbOfflineCoins: " + Utils.Instance.GetCommaNum(reward), Run.Screen);
            BigInteger coins = Run.Player.GetCoins();
            Run.Do("click OfflineCoinsComponent." + button, "wait 1");
            Assert.Contains("GetItemView(Clone)/itemCount: " + Utils.Instance.GetCommaNum(reward * multi), Run.Screen);
            Assert.InRange(Run.Player.GetCoins() - coins - reward * multi, 0, 2 * 107);   // and the board's income meanwhile
            Assert.Equal(Constant.DefaultUserDiamonds - cost, Run.Player.diamonds);
            // The claim resets lastLeaveTime to 0, and as the curve test shows, 0 pays no offline
            // coins.
            Assert.Equal(0, Run.Player.lastLeaveTime);
        }

        // With one hour away and 10 diamonds, the doubled claim at 20 opens LackDiamondsView and
        // spends nothing.
        Enter(p => { p.lastLeaveTime = Now() - 3600 * 1000; p.diamonds = 10; });
        Run.Do("click OfflineCoinsComponent.OnCostDiamondsClicked");
        Assert.Equal("dialogs: LackDiamondsView, OffLine", Dialogs);
        Assert.Equal(10, Run.Player.diamonds);
    }

    [Fact]
    public void OfflineCoinsFollowTheCurveOfHoursAway()
    {
        Run.Saved(p => p.level = 2);   // one LV.1 on the board: 5 coins a second
        foreach (var (hours, coins) in new[] { (0.0, 0), (59 / 3600.0, 0), (0.5, 4500), (1, 9000), (1.5, 12600), (2, 16200),
                (2.5, 18900), (3, 21600), (4, 25200), (4.5, 26100), (5, 27000), (6, 28800), (24, 28800) }) {
            // lastLeaveTime is in milliseconds. At 5 coins a second an hour is worth 18000, and
            // the table pays half of that in hour one, 40% in hour two, 30% in hour three, 20% in
            // hour four and 10% in hours five and six. That gives 9000 + 7200 + 5400 + 3600 + 1800
            // + 1800 = 28800, with nothing after six hours and nothing for 59 seconds.
            Run.Player.lastLeaveTime = hours == 0 ? 0 : Now() - (long)(hours * 3600 * 1000);
            Assert.Equal(new BigInteger(coins), Merge.CalculateOfflineCoins());
        }
    }

    [Fact]
    public void FlyGiftAdSpinsTheMergeWheelAndPaysItsReward()
    {
        Enter(p => { p.mergeData.unlockedMaxSkinId = 6; p.mergeData.slotData[1].skinId = 6; });
        Assert.True(UnityEngine.Object.FindObjectOfType<MergeScene>().ndFlyGift.activeSelf);
        // After skipad no wheel opens. The next click spins the wheel, a close during the spin is
        // ignored, and the reward shows after six seconds.
        Run.Do("skipad", "click MergeScene.OnFlyGiftClicked", "wait 1");
        Assert.Equal("dialogs: ", Dialogs);
        Run.Do("click MergeScene.OnFlyGiftClicked", "wait 1", "click WheelComponent.CloseClicked");   // not while it spins
        Assert.Equal("dialogs: WheelView", Dialogs);
        Run.Do("wait 6");
        Assert.Equal("dialogs: GetItemView, WheelView", Dialogs);
        Assert.Contains("wheel_pin", ((System.Collections.IDictionary)Run.Field(AudioPlayer.Instance, "sources")).Keys.Cast<string>());

        var reward = (WheelConfig)Run.Field(UnityEngine.Object.FindObjectOfType<WheelComponent>(), "wheelConfig");
        int diamonds = Run.Player.diamonds;
        BigInteger coins = Run.Player.GetCoins();
        Run.Do("click GetItemComponent.OkClicked");
        Assert.Equal("dialogs: ", Dialogs);
        // Each reward type is checked its own way. Diamonds must match exactly, coins may include
        // the board's income while waiting, and a box reward puts two boxes on the board.
        if (reward.type == ItemType.DIAMOND) Assert.Equal(diamonds + (int)reward.count, Run.Player.diamonds);
        else if (reward.type == ItemType.COINS) Assert.InRange(Run.Player.GetCoins() - coins - reward.count, 0, 230);
        else if (reward.type == ItemType.BOX) Assert.Equal("board: 1:L6 | 2:box | 3:box | 4:-", Board);
        else Assert.Equal(3, Merge.GetSlotData(2).dropSkinId);   // the skin three levels below the top, in a box

        // leaving the board stops the fly gift's schedule
        object schedule = Run.Field(UnityEngine.Object.FindObjectOfType<MergeScene>(), "flyGiftSequence");
        Run.Do("click MergeScene.OnStartClicked");
        // Run.Field reads the private active flag of the sequence object held from before the
        // scene change.
        Assert.False((bool)Run.Field(schedule, "active"));
    }

    [Fact]
    public void FreeCoinsAndFreeDiamondsForAnAd()
    {
        Enter(p => { p.mergeData.slotData[1].skinId = 3; p.mergeData.slotData[2].skinId = 2; });   // 23 + 11 a second
        Run.Do("skipad", "click MergeScene.OnCoinsClicked", "wait 1");
        Assert.Equal("dialogs: ", Dialogs);
        Run.Do("click MergeScene.OnCoinsClicked", "wait 1");
        // Free coins pay 300 seconds of income, (23 + 11) * 300 = 10200. The range allows one more
        // second of income, 34.
        Assert.Contains("itemCount: +10,200", Run.Screen);
        BigInteger coins = Run.Player.GetCoins();
        Run.Do("click GetItemComponent.OkClicked");
        Assert.InRange(Run.Player.GetCoins() - coins, 10200, 10200 + 34);
        Run.Do("click MergeScene.OnDiamondClicked", "wait 1", "click GetItemComponent.OkClicked");
        Assert.Equal(Constant.DefaultUserDiamonds + 30, Run.Player.diamonds);
    }

    [Fact]
    public void GuideHandLeadsThroughPurchaseMergeBoxBufBinAndStartSavingEachStep()
    {
        // Clearing the guide array restarts the guides, and the 1000 coins pay for the guided
        // purchase.
        Enter(p => { p.guideCourseArray.Clear(); p.SetCoins(1000); });
        MergeScene scene = UnityEngine.Object.FindObjectOfType<MergeScene>();
        var arrow = (GameObject)Run.Field(UnitySingleton<GuideMan>.Instance, "_arrowNode");
        Assert.True(arrow.activeSelf);
        Assert.Equal(scene.ndPurchase.transform.position, arrow.transform.position);

        // Tapping empty slot 3 must not count as the merge step, so only ClickPurchaseSkin is
        // saved.
        Run.Do("click MergeScene.OnPurchaseSkinClicked", "tap 3");          // an empty slot is no merge
        Assert.Equal(new[] { GuideStep.ClickPurchaseSkin }, Run.Player.guideCourseArray);
        Assert.False(arrow.activeSelf);
        // The cast uses UnityEngine.Object's bool conversion, which is false for null or a
        // destroyed object.
        Assert.True((GameObject)Run.Field(scene, "mergeHand"));
        Run.Do("drag 1 2", "wait 1.5", "click GetItemComponent.OkClicked");
        Assert.Contains(GuideStep.Merge, Run.Player.guideCourseArray);
        Assert.False((GameObject)Run.Field(scene, "mergeHand"));

        Run.Do("wait 20");
        // After twenty seconds a box is on the board, and the arrow points at the slot that
        // GetOpenBoxSlotId returns.
        int box = Merge.GetOpenBoxSlotId();
        Assert.True(arrow.activeSelf);
        Assert.Equal(scene.GetSlotNode(box).transform.position, arrow.transform.position);
        Run.Do("tap " + box);
        Assert.Contains(GuideStep.OpenSkinBox, Run.Player.guideCourseArray);

        // later, with LV.5 reached and a full board without pairs
        MergeData data = Run.Player.mergeData;
        data.unlockedMaxSkinId = 5;
        for (int i = 1; i <= 4; i++) {
            data.slotData[i].skinId = 6 - i;
            data.slotData[i].dropSkinId = -1;
        }
        // Restart flushes the edited slots, LV.5, 4, 3 and 2, which fill the board with no pair.
        // The arrow therefore goes to the start button and the delete hand shows.
        Restart();
        scene = UnityEngine.Object.FindObjectOfType<MergeScene>();
        arrow = (GameObject)Run.Field(UnitySingleton<GuideMan>.Instance, "_arrowNode");
        Assert.Equal(scene.ndStartGame.transform.position, arrow.transform.position);
        Assert.True((GameObject)Run.Field(scene, "deleteHand"));

        Run.Do("click MergeScene.OnCoinsMulti2XClicked");
        Assert.Equal(UnityEngine.Object.FindObjectOfType<BufDetailComponent>().ndBufWatchAds.transform.position, arrow.transform.position);
        Run.Do("click BufDetailComponent.OnWatchAdsClicked");
        Assert.Contains(GuideStep.X2Buf, Run.Player.guideCourseArray);
        Assert.True(Merge.HasBuf(BufType.IncomeSpeedUp2X));
        Run.Do("drag 4 bin");
        Assert.Contains(GuideStep.Delete, Run.Player.guideCourseArray);
        Run.Do("click MergeScene.OnStartClicked");
        Assert.StartsWith("== GameScene", Run.Screen);

        Run.Start(Run.Prefs);
        // The saved array equals every GuideStep in declaration order, so each step was saved
        // once, in order, across the restarts.
        Assert.Equal((GuideStep[])Enum.GetValues(typeof(GuideStep)), Run.Player.guideCourseArray);
    }

    [Fact]
    public void SettingsTogglesAreKeptAfterARestart()
    {
        Enter(p => { });
        // Audio is toggled once and vibrate three times, so both end off. After a fresh start the
        // labels and AudioPlayer's flags still read off.
        Run.Do("click MergeScene.OnSettingClicked", "click SettingComponent.AudioClicked",
            "click SettingComponent.VibrateClicked", "click SettingComponent.VibrateClicked", "click SettingComponent.VibrateClicked");
        Assert.Contains("ndAudioOff/lbAudio: Sound: off", Run.Screen);
        Assert.Contains("ndVibrateOff/lbVibrate: Vibrate: off", Run.Screen);
        Run.Do("click SettingComponent.CloseClicked");

        Run.Start(Run.Prefs);
        Run.Do("click MergeScene.OnSettingClicked");
        Assert.Contains("ndAudioOff/lbAudio: Sound: off", Run.Screen);
        Assert.Contains("ndVibrateOff/lbVibrate: Vibrate: off", Run.Screen);
        Assert.False(UnitySingleton<AudioPlayer>.Instance.IsEffectOn());
        Assert.False(UnitySingleton<AudioPlayer>.Instance.IsVibrateOn());
    }

    [Fact]
    public void BackKeyAsksToQuitCancelStaysExitQuits()
    {
        Enter(p => { });
        try {
            // Two presses leave a single NoticeView, and Cancel closes it without quitting.
            Run.Do("key escape", "key escape");
            Assert.Equal("dialogs: NoticeView", Dialogs);
            Assert.Contains("lbInfo: Do you want to quit the game?", Run.Screen);
            Run.Do("click NoticeComponent.CancelClicked");
            Assert.Equal("dialogs: ", Dialogs);
            Assert.False(Application.quitRequested);
            Run.Do("key escape", "click NoticeComponent.OkClicked");
            Assert.True(Application.quitRequested);
            // Quitting stamps lastLeaveTime, which the offline earnings are measured from.
            Assert.True(Run.Player.lastLeaveTime > 0);
        } finally {
            // quitRequested is static, so it is reset here so that later tests don't start with a
            // quit pending.
            Application.quitRequested = false;
        }
    }

    [Fact]
    public void BoardOpensOfflineThenAnExpiredTrialSkinThenABufBonusThenTheDailyBonus()
    {
        Action<PlayerInfo> trialSkinAndBonusDue = p => {
            // The trial for egg skin 3 ended a second ago while the skin is owned and equipped,
            // and yesterday's bonus is unclaimed.
            p.skinTimeMap[ItemType.EGG_SKIN] = new System.Collections.Generic.Dictionary<int, long> { { 3, Now() - 1000 } };
            p.allSkinMap[ItemType.EGG_SKIN][3] = true;
            p.currentSkinMap[ItemType.EGG_SKIN] = 3;
            p.lastClaimDailyBonusDay = Today() - 1;
        };
        // With an hour away as well, OffLine opens first, ahead of the trial and bonus notices.
        Enter(p => { trialSkinAndBonusDue(p); p.lastLeaveTime = Now() - 3600 * 1000; });
        Assert.Equal("dialogs: OffLine", Dialogs);

        Enter(trialSkinAndBonusDue);
        Assert.Equal("dialogs: BoxView", Dialogs);
        Assert.Contains("itemCount: Your trial skin has expired.", Run.Screen);
        // A skipped ad keeps the expiry notice open. Closing it removes the skin and equips skin
        // 1.
        Run.Do("skipad", "click GetItemComponent.OnWatchAdsClicked", "wait 1");
        Assert.Equal("dialogs: BoxView", Dialogs);
        Run.Do("click GetItemComponent.CloseClicked");
        Assert.False(UnitySingleton<PlayerMan>.Instance.HasSkin(3, ItemType.EGG_SKIN));
        Assert.Equal(1, Run.Player.currentSkinMap[ItemType.EGG_SKIN]);

        Enter(p => p.lastClaimDailyBonusDay = Today() - 1);
        Assert.Equal("dialogs: DailyReward", Dialogs);
        Run.Do("click DailyBonusComponent.CloseClicked");

        // back from a lost level: a buf bonus half of the times, else the daily bonus still due
        for (int i = 0; i < 20 && !Dialogs.Contains("BuffView"); i++) {
            Run.Do("click MergeScene.OnStartClicked", "click GameView.OnTapToStart", "wait 0.5", "contact Danger", "wait 3",
                "click ResultComponent.HomeClicked", "wait 1");
            Assert.StartsWith("== MergeScene", Run.Screen);
            Assert.Contains(Dialogs, new[] { "dialogs: BuffView", "dialogs: DailyReward" });
            if (Dialogs.Contains("DailyReward")) Run.Do("click DailyBonusComponent.CloseClicked");
        }
        Assert.Equal("dialogs: BuffView", Dialogs);
    }

    [Fact]
    public void DailyBonusFollowsConsecutiveDaysOnceADayWithDoubleDiamondsForAnAd()
    {
        // Logged in yesterday with a one-day streak, so day 1 shows claimed and day 2 does not.
        Enter(p => { p.lastLoginDay = Today() - 1; p.consecutiveLoginDays = 1; p.lastClaimDailyBonusDay = Today() - 1; });
        Assert.Equal("dialogs: DailyReward", Dialogs);
        Assert.Contains("day1/spClaimed/lbClaimed: claimed", Run.Screen);
        Assert.DoesNotContain("day2/spClaimed", Run.Screen);
        // The doubled claim through an ad pays 50 diamonds and works only once. The plain claim
        // afterwards adds 20 and records today as claimed.
        Run.Do("click DailyBonusComponent.DoubleClicked", "wait 1", "click GetItemComponent.OkClicked");
        Assert.Equal(Constant.DefaultUserDiamonds + 50, Run.Player.diamonds);
        Run.Do("click DailyBonusComponent.DoubleClicked", "wait 1");       // once only
        Assert.Equal("dialogs: DailyReward", Dialogs);
        Run.Do("click DailyBonusComponent.ClaimClicked", "click GetItemComponent.OkClicked");
        Assert.Equal(Constant.DefaultUserDiamonds + 50 + 20, Run.Player.diamonds);
        Assert.Equal(Today(), Run.Player.lastClaimDailyBonusDay);

        Run.Start(Run.Prefs);
        Assert.Equal("dialogs: ", Dialogs);

        // the next day
        Run.Player.lastLoginDay--;
        Run.Player.lastClaimDailyBonusDay--;
        // Moving both days back one and flushing through Restart makes this the next consecutive
        // day. Its claim gives egg skin 3 and a streak of 3.
        Restart();
        Assert.Contains("day2/spClaimed/lbClaimed: claimed", Run.Screen);
        Assert.DoesNotContain("day3/spClaimed", Run.Screen);
        Run.Do("click DailyBonusComponent.ClaimClicked", "click GetItemComponent.OkClicked");
        Assert.True(UnitySingleton<PlayerMan>.Instance.HasSkin(3, ItemType.EGG_SKIN));
        Assert.Equal(3, Run.Player.consecutiveLoginDays);

        // a day missed: back to day 1
        Run.Player.lastLoginDay -= 2;
        Run.Player.lastClaimDailyBonusDay -= 2;
        // Moving both days back two breaks the streak, so the count returns to 1 and no day shows
        // claimed.
        Restart();
        Assert.Equal("dialogs: DailyReward", Dialogs);
        Assert.DoesNotContain("lbClaimed", Run.Screen);
        Assert.Equal(1, Run.Player.consecutiveLoginDays);
    }
}
