/*
 * Tests for the popups and rewards that follow a level. Each test seeds a save through Run.Saved,
 * then drives the game with Run.Do command strings: clicks on Type.Method handlers (some with an
 * index), contact steps, waits in seconds, taps and swipes. It then checks the text of Run.Screen
 * and the player data in Run.Player or the manager singletons. The later tests call GameMan,
 * PopupMan and PlayerMan directly to pin down the rules behind the screens. Tests that change
 * global state (Console.Error, Constant.MaxPopCount) restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Result gifts, pass popups, key chest, card flip, skin store; and the rules they rest on.</summary>
public class LevelPopupTests
{
    private const string Win = "contact Finish bird";
    private const string Lose = "contact Danger bird";

    /// <summary>
    /// Splitting on the text gives one more piece than there are non-overlapping matches, so "a x b
    /// x" split on "x" gives 3 pieces, and the count is 2.
    /// </summary>
    private static int Count(string text)
    {
        return Run.Screen.Split(text).Length - 1;
    }

    /// <summary>
    /// At level 1, a lost level offers cards and a won level offers a trial skin. Taking the skin
    /// grants a timed skin and makes it current. The wheel cannot be closed while it spins, and it
    /// pays out the prize built from its own config.
    /// </summary>
    [Fact]
    public void ResultOffersCardsThenATrialSkinAndTheBoxWheelPays()
    {
        Run.Saved(p => { p.level = 1; p.guided = true; });
        Run.Do("click GameView.OnTapToStart", Lose, "wait 2");
        Assert.Contains("ndGiftRoot/ndCard: Flip cards", Run.Screen);
        Run.Do("click ResultComponent.SkinClicked", "wait 2"); // no skin on offer: nothing
        // Removing "\r" lets the "\n" match work on either line ending, and the newline right
        // after ResultView proves it is the only dialog open.
        Assert.Contains("dialogs: ResultView\n", Run.Screen.Replace("\r", ""));

        Run.Do("click ResultComponent.RestartClicked", "click GameView.OnTapToStart", Win, "wait 4");
        Assert.Contains("ndGiftRoot/ndSkin: Trial skin", Run.Screen);
        Run.Do("click ResultComponent.SkinClicked", "wait 2");
        Assert.Contains("itemCount: You got a 12-hour trial skin!", Run.Screen);
        // Single fails unless exactly one skin kind has timed entries, and the next line fails
        // unless that kind holds exactly one id.
        var trial = Run.Player.skinTimeMap.Single(m => m.Value.Count > 0);
        int id = trial.Value.Keys.Single();
        Assert.True(PlayerMan.Instance.IsExperienceSkin(trial.Key, id));
        Assert.Equal(id, Run.Player.currentSkinMap[trial.Key]);

        Run.Do("click GetItemComponent.OkClicked", "click ResultComponent.WheelClicked", "wait 1", "click WheelComponent.CloseClicked");
        Assert.Contains("dialogs: WheelView, ResultView", Run.Screen); // closing while it spins is refused
        // The prize is built from the wheel's wheelConfig field so that the payout after the spin
        // can be checked against its type and count.
        ItemConfig won = ((WheelConfig)Run.Field(Object.FindObjectOfType<WheelComponent>(), "wheelConfig")).CreateItemCfg();
        int diamonds = Run.Player.diamonds;
        // Coins are only checked as a lower bound, so any other coins gained during the six-second
        // wait do not fail the test.
        BigInteger coins = Run.Player.GetCoins();
        Run.Do("wait 6", "click GetItemComponent.OkClicked");
        Assert.Contains("dialogs: ResultView", Run.Screen);
        if (won.type == ItemType.DIAMOND) Assert.Equal(diamonds + (int)won.count, Run.Player.diamonds);
        else if (won.type == ItemType.COINS) Assert.True(Run.Player.GetCoins() >= coins + won.count);
        else Assert.True(PlayerMan.Instance.HasSkin(won.skinConfig.id, won.type));
    }

    /// <summary>
    /// Three wins in a row at level 3 are followed by losses. The second win must register
    /// notifications without asking for a review, and the third win asks for the review.
    /// </summary>
    [Fact]
    public void PassPopupsEveryFiveResultsNotificationsAtTwoWinsRatingAtThree()
    {
        Run.Saved(p => { p.level = 3; p.guided = true; });
        // These two calls are only seen as text written to Console.Error, so the stream is
        // captured in a StringWriter and put back in finally for later tests.
        var err = new StringWriter();
        TextWriter old = Console.Error;
        Console.SetError(err);
        try {
            Run.Do("click MergeScene.OnStartClicked", "click GameView.OnTapToStart", Win, "wait 4");
            Run.Do("click ResultComponent.NextClicked", "click MergeScene.OnStartClicked", "click GameView.OnTapToStart", Win, "wait 4");
            Assert.Contains("registerNotification", err.ToString());
            Assert.DoesNotContain("launchAppReview", err.ToString());
            Run.Do("click ResultComponent.NextClicked", "click MergeScene.OnStartClicked", "click GameView.OnTapToStart", Win, "wait 4");
            Assert.Contains("launchAppReview", err.ToString());
        } finally {
            Console.SetError(old);
        }
        // Results 1 to 3 were wins, so result 4 (a loss) shows only ResultView, and result 5 is
        // the first to add the trial-skin BoxView.
        Run.Do("click ResultComponent.RestartClicked", "click GameView.OnTapToStart", Lose, "wait 2");
        Assert.Contains("dialogs: ResultView\n", Run.Screen.Replace("\r", ""));
        Run.Do("click ResultComponent.RestartClicked", "click GameView.OnTapToStart", Lose, "wait 2", "tap");
        Assert.Contains("dialogs: BoxView, ResultView", Run.Screen);
        Assert.Empty(Object.FindObjectsOfType<EggComponent>()); // the tap under the dialogs dropped nothing
        Assert.Contains("BoxView(Clone)/itemCount: Trial Skin", Run.Screen);
        Run.Do("click GetItemComponent.OnWatchAdsClicked", "wait 2");
        Assert.Contains("You got a 12-hour trial skin!", Run.Screen);

        Run.Do("click GetItemComponent.OkClicked");
        // These are results 6 to 10, and the tenth shows the box with the Open button; watching
        // its ad leads on to the card flip.
        for (int i = 0; i < 5; i++)
            Run.Do("click ResultComponent.RestartClicked", "click GameView.OnTapToStart", Lose, "wait 2");
        Assert.Contains("BoxView(Clone)/buttonText: Open", Run.Screen);
        Run.Do("click GetItemComponent.OnWatchAdsClicked", "wait 2");
        Assert.Contains("dialogs: CardView, ResultView", Run.Screen);
    }

    /// <summary>
    /// Three saved keys make a won level open the chest room. Each key opens one box and pays its
    /// reward, and an ad restores three keys. After three rounds all nine boxes show their counts,
    /// and the ad button is gone.
    /// </summary>
    [Fact]
    public void ThreeKeysOpenTheChestEachKeyPaysABoxAnAdRefillsAllNineShowCompleted()
    {
        Run.Saved(p => { p.level = 3; p.guided = true; p.currentKeyCount = 3; });
        Run.Do("click MergeScene.OnStartClicked", "click GameView.OnTapToStart", Win, "wait 4");
        Assert.Contains("dialogs: ChestRoom, ResultView", Run.Screen);
        // Round 0 spends the saved keys, and rounds 1 and 2 first refill them with an ad. The
        // indices round * 3 + k run 0-2, 3-5, 6-8, so each box is opened exactly once.
        for (int round = 0; round < 3; round++) {
            if (round > 0) Run.Do("click BoxComponent.WatchAdsClicked", "wait 2");
            Assert.Equal(3, Count("ndKey/key"));
            for (int k = 0; k < 3; k++) OpenAndCheckPaid(round * 3 + k);
            if (round == 0) {
                // Box 0 is already open and no key is left for box 5, so neither click may change
                // the count of opened boxes.
                Run.Do("click BoxItemComponent.BoxClicked 0", "click BoxItemComponent.BoxClicked 5"); // opened, and no key left
                Assert.Equal(3, Opened().Count);
                Assert.Contains("ndWatchAds: Get 3 keys", Run.Screen);
            }
        }
        Assert.Equal(9, Count("ndItem/lbCount: X"));
        Assert.Contains("ndAllCompleted: All opened", Run.Screen);
        Assert.DoesNotContain("ndWatchAds", Run.Screen);
    }

    /// <summary>
    /// A box counts as opened once its private data field holds a config.
    /// </summary>
    private static List<BoxItemComponent> Opened()
    {
        return Object.FindObjectsOfType<BoxItemComponent>().Where(b => Run.Field(b, "data") != null).ToList();
    }

    /// <summary>
    /// The difference between the opened lists before and after the click must be exactly one box,
    /// and its BoxConfig decides which balance to check. A coin box pays its count times the base
    /// income, so a count of 2 with a base of 100 must add at least 200 coins.
    /// </summary>
    private static void OpenAndCheckPaid(int n)
    {
        List<BoxItemComponent> before = Opened();
        int diamonds = Run.Player.diamonds;
        BigInteger coins = Run.Player.GetCoins();
        Run.Do("click BoxItemComponent.BoxClicked " + n);
        var box = (BoxConfig)Run.Field(Opened().Except(before).Single(), "data");
        if (box.type == ItemType.DIAMOND) Assert.Equal(diamonds + box.count, Run.Player.diamonds);
        else if (box.type == ItemType.COINS) Assert.True(Run.Player.GetCoins() >= coins + box.count * MergeMan.Instance.GetBaseIncomeCoins());
        else Assert.True(PlayerMan.Instance.HasSkin(box.skinConfig.id, box.type));
    }

    /// <summary>
    /// Clicks made while the cards shuffle are ignored. After the shuffle only two picks count, and
    /// their diamond values are paid. All six cards then turn face up, and the ad opens a fresh
    /// CardView without paying again.
    /// </summary>
    [Fact]
    public void CardFlipShufflesTwoPicksPayTheOthersTurnAnAdFlipsAgain()
    {
        Run.Saved(p => p.level = 3);
        CardComponent.CreateAndPop(null);
        Run.Do("click CardItemComponent.OnCardClicked 0"); // still shuffling: ignored
        Assert.DoesNotContain(Object.FindObjectsOfType<CardItemComponent>(), c => c.clicked);
        Run.Do("wait 6");
        // Six face-down cards after the six-second wait show that the shuffle has finished.
        Assert.Equal(6, Count("ndCardBack: ?"));
        Assert.Contains("cardTipsText: Pick two cards", Run.Screen);
        int diamonds = Run.Player.diamonds;
        // The third click comes after two picks and must be refused, as the next assertion checks.
        Run.Do("click CardItemComponent.OnCardClicked 0", "click CardItemComponent.OnCardClicked 3", "click CardItemComponent.OnCardClicked 5");
        CardItemComponent[] picked = Object.FindObjectsOfType<CardItemComponent>().Where(c => c.clicked).ToArray();
        Assert.Equal(2, picked.Length);
        Run.Do("wait 3");
        // Card labels read like "x12", so Substring(1) drops the "x", and the sum of the two
        // picked values must equal the diamond gain.
        Assert.Equal(diamonds + picked.Sum(c => int.Parse(c.lblCount.text.Substring(1))), Run.Player.diamonds);
        Assert.Equal(6, Count("ndCardFront/lblCount: x"));
        Assert.Contains("ndWatch: Flip again", Run.Screen);

        CardComponent first = Object.FindObjectOfType<CardComponent>();
        Run.Do("click CardComponent.WatchAdsClicked", "wait 2");
        Assert.Contains("dialogs: CardView\n", Run.Screen.Replace("\r", ""));
        Assert.NotSame(first, Object.FindObjectOfType<CardComponent>());
        Assert.Equal(diamonds + picked.Sum(c => int.Parse(c.lblCount.text.Substring(1))), Run.Player.diamonds);
    }

    [Fact]
    public void SkinStoreTabsPagesRandomUnlockFreeDiamondsAndChoosingAnOwnedSkin()
    {
        // 120 diamonds are below the bird price of 150 but above the egg price of 100.
        Run.Saved(p => { p.level = 3; p.diamonds = 120; });
        Run.Do("click MergeScene.OnSelectSkinClicked", "swipe 0 1");
        Assert.Contains("indicator2: page 2", Run.Screen);
        Assert.Contains("lbGetSkinDiamonds: 150", Run.Screen);
        Run.Do("click StoreComponent.DiamondGetSkinClicked", "wait 4"); // 120 < 150: the button is off
        Assert.Equal(120, Run.Player.diamonds);

        Run.Do("click StoreComponent.EggTabClicked");
        Assert.Contains("btnEggOn: [Egg]", Run.Screen);
        Assert.Contains("lbGetSkinDiamonds: 100", Run.Screen);
        // The egg draw costs 100, which leaves 20. The wall tab click comes during the draw and
        // must not switch tabs.
        Run.Do("click StoreComponent.DiamondGetSkinClicked", "click StoreComponent.WallTabClicked", "wait 3.5");
        Assert.Contains("btnEggOn: [Egg]", Run.Screen); // the tabs are off while it draws
        Assert.Contains("GetItemView(Clone)/itemCount: +1", Run.Screen);
        Assert.Equal(20, Run.Player.diamonds);
        // The default egg skin (id 1) and the drawn one are owned, and the drawn one becomes
        // current.
        Assert.Equal(2, Run.Player.allSkinMap[ItemType.EGG_SKIN].Count(s => s.Value));
        Assert.NotEqual(1, Run.Player.currentSkinMap[ItemType.EGG_SKIN]);
        Assert.Equal(2, Count("spSkin: owned"));

        Run.Do("click GetItemComponent.OkClicked", "click SkinItemComponent.SkinClicked 0");
        Assert.Equal(1, Run.Player.currentSkinMap[ItemType.EGG_SKIN]);
        // The ad pays 30 diamonds here, taking the balance from 20 to 50.
        Run.Do("click StoreComponent.WatchAdsGetDiamondsClicked", "wait 2", "click GetItemComponent.OkClicked");
        Assert.Equal(50, Run.Player.diamonds);

        // a bird bought in the store is owned beside the birds unlocked by merging, and chosen
        UnitySingleton<PlayerMan>.Instance.AddDiamonds(100, "test");
        // The balance goes from 50 to 150, and the bird at price 150 brings it back to 50.
        Run.Do("click StoreComponent.BirdTabClicked", "swipe 0 0", "click StoreComponent.DiamondGetSkinClicked", "wait 4", "click GetItemComponent.OkClicked");
        Assert.Equal(50, Run.Player.diamonds);
        int bird = Run.Player.currentSkinMap[ItemType.SKIN];
        Assert.NotEqual(1, bird);
        Assert.True(UnitySingleton<PlayerMan>.Instance.HasSkin(bird, ItemType.SKIN));
        Assert.Equal(2, Count("spSkin: owned"));
    }

    /// <summary>
    /// Each row is {min, max, weight}. A row with weight 0 is never picked, and two rows of weight
    /// 50 are both picked within 300 tries. The level-2 multipliers stay in 5-20 and 20-50.
    /// </summary>
    [Fact]
    public void GetRandomCfgPicksARowByWeightAndAValueInItsRange()
    {
        Run.Saved(p => p.level = 2);
        GameMan man = GameMan.Instance;
        var seen = new HashSet<int>();
        for (int i = 0; i < 300; i++) {
            Assert.InRange(man.GetPassWinMulti(), 5, 20);
            Assert.InRange(man.GetDiamondsMulti(), 20, 50);
            Assert.InRange(man.GetRandomCfg(new int[,] { { 1, 2, 0 }, { 7, 9, 100 } }), 7, 9);
            Assert.InRange(man.GetRandomCfg(new int[,] { { 3, 4, 10 } }), 3, 4); // weights under 100: the first row
            seen.Add(man.GetRandomCfg(new int[,] { { 1, 1, 50 }, { 2, 2, 50 } }));
        }
        Assert.Equal(new HashSet<int> { 1, 2 }, seen);
    }

    /// <summary>
    /// The nine rewards are a Box skin first, then two from boxReward2, then six from boxReward3.
    /// Once all Box egg skins are claimed, the first slot falls back to an unowned wall skin, and
    /// once those are claimed too, it falls back to 50 diamonds.
    /// </summary>
    [Fact]
    public void GetBoxRewardsFallsBackToTheOtherSkinKindThenToFiftyDiamonds()
    {
        Run.Saved(p => p.level = 3);
        BoxRewardConfig cfg = ConfigMan.Instance.boxRewardConfig;
        List<BoxConfig> rewards = GameMan.Instance.GetBoxRewards();
        Assert.Equal(9, rewards.Count);
        Assert.All(rewards.Skip(1).Take(2), r => Assert.Contains(r, cfg.boxReward2));
        Assert.All(rewards.Skip(3), r => Assert.Contains(r, cfg.boxReward3));
        Assert.Equal(SkinType.Box, rewards[0].skinConfig.type);

        // Shuffle puts each item first equally often (expected 100 of 900)
        UnityEngine.Random.InitState(3);
        var firsts = new int[9];
        for (int i = 0; i < 900; i++) {
            List<int> items = Enumerable.Range(0, 9).ToList();
            Utils.Instance.Shuffle(items);
            firsts[items[0]]++;
        }
        Assert.All(firsts, n => Assert.InRange(n, 60, 140));

        foreach (SkinConfig s in ConfigMan.Instance.GetSkinListByType(SkinType.Box, ItemType.EGG_SKIN))
            PlayerMan.Instance.SetClaimedSkin(s.id, ItemType.EGG_SKIN);
        // The first reward is drawn at random, so ten draws make a stray egg skin or an owned wall
        // skin likely to show.
        for (int i = 0; i < 10; i++) {
            BoxConfig top = GameMan.Instance.GetBoxRewards()[0];
            Assert.Equal(ItemType.WALL_SKIN, top.type);
            Assert.False(PlayerMan.Instance.HasSkin(top.skinConfig.id, ItemType.WALL_SKIN));
        }

        foreach (SkinConfig s in ConfigMan.Instance.GetSkinListByType(SkinType.Box, ItemType.WALL_SKIN))
            PlayerMan.Instance.SetClaimedSkin(s.id, ItemType.WALL_SKIN);
        for (int i = 0; i < 10; i++) {
            BoxConfig top = GameMan.Instance.GetBoxRewards()[0];
            Assert.Equal(ItemType.DIAMOND, top.type);
            Assert.Equal(50, top.count);
        }
    }

    [Fact]
    public void TryShowPassPopupCountsResultsTakesTheLeastShownAndResets()
    {
        Run.Saved(p => p.level = 3);
        PopupMan popups = PopupMan.Instance;
        int maxPop = Constant.MaxPopCount;
        // A cap of 1 lets each pass popup kind show only once per cycle, which keeps results 15 to
        // 25 silent.
        Constant.MaxPopCount = 1;
        try {
            var shown = new List<int>();
            for (int r = 1; r <= 30; r++) {
                popups.AddResultCount();
                if (popups.TryShowPassPopup()) shown.Add(r);
                // Result 5 shows the trial-skin box and result 10 shows the box-opening one.
                if (r == 5) Assert.Contains("BoxView(Clone)/itemCount: Trial Skin", Run.Screen);
                if (r == 10) Assert.Contains("BoxView(Clone)/buttonText: Open", Run.Screen);
            }
            // every 5th result; both kinds shown once (MaxPopCount 1) so 15-25 show none; 10 results later the counts reset
            Assert.Equal(new List<int> { 5, 10, 30 }, shown);

            // At level 2 with no keys given, the fifth new result shows nothing. Setting three
            // keys makes the same call open ChestRoom.
            Run.Player.level = 2;
            for (int r = 0; r < 5; r++) popups.AddResultCount();
            Assert.False(popups.TryShowPassPopup());
            Run.Player.currentKeyCount = 3;
            Assert.True(popups.TryShowPassPopup());
            Assert.Contains("dialogs: ChestRoom", Run.Screen);

            // the box wheel is offered for an ad on its own call, not among the pass popups
            Assert.True(popups.CheckWatchAdsOpenBox(null));
            Assert.Contains("dialogs: BoxView, ChestRoom", Run.Screen);
            // The first call opens BoxView and returns true, and a call right after it returns
            // false.
            Assert.False(popups.CheckWatchAdsOpenBox(null));
        } finally {
            Constant.MaxPopCount = maxPop;
        }
    }

    /// <summary>
    /// A trial skin ends 12 hours after it is set. Once both trials are past their end time, one
    /// expiry dialog shows for each skin. The closed dialog loses its skin, and the egg falls back
    /// to id 1. The wall skin is kept after the ad, with its time cleared to 0.
    /// </summary>
    [Fact]
    public void TrialSkinLastsTwelveHoursThenExpiresKeptForAnAdOrLost()
    {
        Run.Saved(p => p.level = 3);
        PlayerMan man = PlayerMan.Instance;
        long now = Utils.Instance.GetTotalMilliseconds(DateTime.Now);
        Assert.Equal(0, man.GetSkinTime(ItemType.EGG_SKIN, 4));
        man.SetSkinTime(ItemType.EGG_SKIN, 4);
        man.SetClaimedSkin(4, ItemType.EGG_SKIN);
        man.SetCurrentSkinId(4, ItemType.EGG_SKIN);
        man.SetSkinTime(ItemType.WALL_SKIN, 5);
        man.SetClaimedSkin(5, ItemType.WALL_SKIN);
        // 43200000 ms is 12 hours, and 5 seconds either way covers the time between reading now
        // and setting the skin.
        Assert.InRange(man.GetSkinTime(ItemType.EGG_SKIN, 4) - now, 43200000L - 5000, 43200000L + 5000);
        Assert.True(man.IsExperienceSkin(ItemType.EGG_SKIN, 4));
        Assert.False(PopupMan.Instance.CheckExpiredSkin());

        // End times 1 ms before now make both trials expired without any waiting.
        Run.Player.skinTimeMap[ItemType.EGG_SKIN][4] = now - 1;
        Run.Player.skinTimeMap[ItemType.WALL_SKIN][5] = now - 1;
        Assert.False(man.IsExperienceSkin(ItemType.EGG_SKIN, 4));
        Assert.True(PopupMan.Instance.CheckExpiredSkin());
        Assert.Equal(2, Count("itemCount: Your trial skin has expired."));
        Run.Do("click GetItemComponent.CloseClicked 0", "click GetItemComponent.OnWatchAdsClicked", "wait 2");
        Assert.False(man.HasSkin(4, ItemType.EGG_SKIN));
        Assert.Equal(1, man.GetCurrentSkinId(ItemType.EGG_SKIN));
        Assert.True(man.HasSkin(5, ItemType.WALL_SKIN));
        Assert.Equal(0, man.GetSkinTime(ItemType.WALL_SKIN, 5));
    }
}
