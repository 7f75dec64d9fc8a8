/*
 * Tests the merge board both through scripted input and through MergeMan's methods directly. Every
 * test first calls Board, which writes a save and starts a run. Run.Do commands then drive the
 * scene, and results are read back as text from Run.Screen or from the manager's slot, buf and
 * price state. Man and Run.Player are looked up after Board, so they refer to that run.
 */
using System.Linq;
using System.Numerics;
using Entity;
using UnityEngine;
using Xunit;

/// <summary>The merge board (MergeScene), and the MergeMan rules they rest on.</summary>
public class MergeBoardTests
{
    /// <summary>
    /// Resolved on each access rather than cached, so it returns UnitySingleton's current MergeMan.
    /// </summary>
    private static MergeMan Man { get { return UnitySingleton<MergeMan>.Instance; } }

    // a saved player on the board: level 2, the guides done, the highest skin, open slots, skins as slot, skin, slot, skin...
    private static void Board(int max, int open, params int[] slotSkins)
    {
        // Slot 1 is cleared before the pairs apply, so the board holds only the skins passed in,
        // with slot indices starting at 1. For example, Board(2, 4, 1, 1, 2, 2) opens slots 1 to 4
        // and puts skin 1 in slot 1 and skin 2 in slot 2.
        Run.Saved(p => {
            p.level = 2;
            p.guideCourseArray.AddRange(new[] { GuideStep.ClickPurchaseSkin, GuideStep.Merge, GuideStep.OpenSkinBox,
                GuideStep.X2Buf, GuideStep.Delete, GuideStep.StartGame });
            p.mergeData.unlockedMaxSkinId = max;
            p.mergeData.openSlotCount = open;
            // Slots above open keep the default save's state, which the screen shows as lock, as
            // slot 7 does after six are opened.
            for (int i = 1; i <= open; i++) p.mergeData.slotData[i].state = "open";
            p.mergeData.slotData[1].skinId = -1;
            // Pairs are read two values at a time, and an unpaired trailing value is skipped
            // because i + 1 must stay in range.
            for (int i = 0; i + 1 < slotSkins.Length; i += 2) p.mergeData.slotData[slotSkins[i]].skinId = slotSkins[i + 1];
        });
    }

    private static string Line()
    {
        // First throws when no line starts with "board: ", so a screen without the board fails the
        // test here.
        return Run.Screen.Split('\n').First(l => l.StartsWith("board: "));
    }

    [Fact]
    public void IncomeTicksIntoTheCoinsWithTheBufAndEachSlotShowsItsIncome()
    {
        // Skin 1 earns 5 and skin 2 earns 11 a second, as the popup tests state, so the 2X buf
        // makes the total (5 + 11) * 2 = 32.
        Board(2, 4, 1, 1, 2, 2);
        Man.UseBufAddTime(BufType.IncomeSpeedUp2X, 100);
        BigInteger before = Run.Player.GetCoins();
        Run.Do("wait 5");
        BigInteger gained = Run.Player.GetCoins() - before;
        Assert.Contains("lblIncomeCoins: 32/秒", Run.Screen);
        // Coins arrive only in whole ticks of 32, and five seconds of waiting yields at least four
        // of them.
        Assert.True(gained >= 4 * 32 && gained % 32 == 0);
        Assert.Contains("lblCoins: " + UnitySingleton<Utils>.Instance.GetCommaNum(Run.Player.GetCoins()), Run.Screen);
        Assert.Contains("lbIncome: +50", Run.Screen);
        Assert.Contains("lbIncome: +110", Run.Screen);

        // The unit fields scale by powers of 1000, so 2 with unit 7 is 2 * 1000^7 = 2e21, beyond
        // long's maximum of about 9.2e18. CalculateRealCoins is run again so the added entry gets
        // its real values.
        var big = new MergeSkinConfig { initCoins = 2, initCoinsUnit = 7, incomeCoins = 3, incomeCoinsUnit = 7 };
        ConfigMan.Instance.mergeSkinList.Add(big);
        ConfigMan.Instance.CalculateRealCoins();
        Assert.Equal(2 * BigInteger.Pow(1000, 7), big.realInitCoins);   // past the range of long
        Assert.Equal(3 * BigInteger.Pow(1000, 7), big.realIncomeCoins);
    }

    [Fact]
    public void QuickPurchaseBuysAtARisingPriceAndTellsWhenCoinsAreShortOrTheBoardIsFull()
    {
        Board(1, 4, 1, 1);
        // With 250 coins the first buy costs 100 and the next 110, which leaves 40. The third
        // click meets a price of 121 and opens FreeSkin with the shortage tip instead.
        Run.Player.SetCoins(250);
        Run.Do("click MergeScene.OnPurchaseSkinClicked");
        Assert.Contains("board: 1:L1 | 2:L1 | 3:- | 4:-", Run.Screen);
        Assert.Contains("lblPurchaseCost: 110", Run.Screen);
        Run.Do("click MergeScene.OnPurchaseSkinClicked", "click MergeScene.OnPurchaseSkinClicked");
        Assert.Contains("3:L1 | 4:-", Run.Screen);
        Assert.Contains("dialogs: FreeSkin", Run.Screen);
        Assert.Contains("lbTips: Not enough coins!", Run.Screen);
        Run.Do("click FreeSkinComponent.CloseClicked");
        // Adding 1000 raises the coins to 1040, enough to fill slot 4 at 121, so the next click
        // finds no empty slot.
        UnitySingleton<PlayerMan>.Instance.AddCoins(1000, "test");
        Run.Do("click MergeScene.OnPurchaseSkinClicked", "click MergeScene.OnPurchaseSkinClicked");
        Assert.Contains("4:L1", Run.Screen);
        Assert.Contains("lbTips: No empty slot!", Run.Screen);
    }

    [Fact]
    public void DragMergesIntoANewLevelThatOpensASlotSwapsMovesAndNoticesTheTop()
    {
        // Slots 1 and 2 hold LV.2, slot 3 LV.1, and slots 4 and 5 LV.36. Merging the LV.2 pair
        // reaches LV.3, a new highest level, which shows NewSkin and then opens slot 6.
        Board(2, 5, 1, 2, 2, 2, 3, 1, 4, 36, 5, 36);
        Run.Do("drag 1 2", "wait 1");
        Assert.Contains("dialogs: NewSkin", Run.Screen);
        Assert.Contains("itemCount: LV.3 Robin", Run.Screen);
        Run.Do("click GetItemComponent.OkClicked");
        Assert.Contains("itemCount: New slot unlocked!", Run.Screen);
        Run.Do("click GetItemComponent.OkClicked", "drag 4 5");
        Assert.Contains("lbInfo: This bird is already at the highest level!", Run.Screen);
        // Slot 2's LV.3 then swaps with slot 3's LV.1 and moves on into empty slot 6. The drag
        // into locked slot 7 leaves it there.
        Run.Do("click NoticeComponent.OkClicked", "drag 2 3", "drag 3 6", "drag 6 7");
        Assert.Equal("board: 1:- | 2:L1 | 3:- | 4:L36 | 5:L36 | 6:L3 | 7:lock", Line());
        Assert.Equal(3, Man.GetUnlockedMaxSkinId());
    }

    [Fact]
    public void DraggingToTheBinSellsForHalfTheBasePrice()
    {
        Board(3, 4, 1, 3);
        BigInteger before = Run.Player.GetCoins();
        // Only the first drag sells, because the second finds slot 1 empty, so 288 is the single
        // sale of the LV.3.
        Run.Do("drag 1 bin", "drag 1 bin");
        Assert.Equal(before + 288, Run.Player.GetCoins());
        Assert.Contains("board: 1:- | 2:- | 3:- | 4:-", Run.Screen);
    }

    [Fact]
    public void BoxesDropOpenByTimeAndOnTapWhichMayOfferAnUpgrade()
    {
        Board(10, 4, 1, 10);
        // A box lands in slot 2 within 16 seconds and opens by itself within the next 30, here
        // into LV.4, while another falls in slot 3.
        Run.Do("wait 16");
        Assert.Contains("2:box", Run.Screen);
        Run.Do("wait 30");
        Assert.Contains("board: 1:L10 | 2:L4 | 3:box", Run.Screen);
        UnityEngine.Random.InitState(1647); // its first draws are under 20: the box offers an upgrade
        Run.Do("tap 3");
        Assert.Contains("dialogs: UpgradeSkin", Run.Screen);
        Assert.Contains("lbFromSkinLevel: LV.4 Finch", Run.Screen);
        Run.Do("click UpgradeSkinComponent.OnWatchAdsClicked", "wait 1");
        // With LV.10 the highest, an upgrade of LV.4 goes to LV.5 or LV.6, as the upgrade test
        // shows.
        Assert.Matches("3:L[56] ", Line());
    }

    [Fact]
    public void ALockedSlotOpensForAWatchedAd()
    {
        Board(5, 6, 1, 3);
        Assert.Contains("7:lock", Run.Screen);
        // After skipad the ad isn't completed, so the first tap leaves slot 7 locked. The second
        // tap's ad opens it, and the lock moves on to slot 8.
        Run.Do("skipad", "tap 7", "wait 1");
        Assert.Contains("7:lock", Run.Screen);
        Run.Do("tap 7", "wait 1");
        Assert.Contains("dialogs: GetItemView", Run.Screen);
        Assert.Contains("7:- | 8:lock", Run.Screen);
        Assert.True(Man.IsSlotOpened(7));
    }

    [Fact]
    public void BufsStartByDiamondsOrAdCountDownAutoMergeMergesAndShortDiamondsOpenLackDiamonds()
    {
        // Two LV.1 and one LV.2 earn (5 + 5 + 11) * 2 = 42 under the 2X buf, which costs 10 of the
        // 25 diamonds. Auto merge then joins the LV.1 pair and the resulting LV.2 pair into LV.3.
        Board(4, 4, 1, 1, 2, 1, 3, 2);
        Run.Player.diamonds = 25;
        Run.Do("click MergeScene.OnCoinsMulti2XClicked", "click BufDetailComponent.OnCostDiamondsClicked", "wait 1");
        Assert.Contains("lbBuffMulti: 09:5", Run.Screen);
        Assert.Contains("lblIncomeCoins: 42/秒", Run.Screen);
        Assert.Equal(15, Run.Player.diamonds);
        Run.Do("click MergeScene.OnAutoMergeClicked", "click BufDetailComponent.OnWatchAdsClicked", "wait 3");
        Assert.Contains("lbAutoMerge: 04:5", Run.Screen);
        Assert.Contains("L3", Line());
        // The drop storm costs more than the 15 diamonds left, so LackDiamondsView opens over
        // BuffView and neither the bufs nor the diamonds change.
        Run.Do("click MergeScene.OnDropStormClicked", "click BufDetailComponent.OnCostDiamondsClicked");
        Assert.Contains("dialogs: LackDiamondsView, BuffView", Run.Screen);
        Assert.False(Man.HasBuf(BufType.DropSpeedUp));
        Assert.Equal(15, Run.Player.diamonds);
    }

    [Fact]
    public void MergeSlotMergesReachesMaxExchangesMovesAndLeavesABox()
    {
        Board(2, 6, 1, 2, 2, 2, 3, 36, 4, 36, 5, 1);
        // MergeSlot takes the source slot first and the target second, and the merged, swapped or
        // moved skin ends up in the target. The box in slot 6 makes the last call refuse with
        // None.
        Man.DropBox(1, 6, DropBoxLevel.Normal);
        Assert.Equal(MergeResult.Merged, Man.MergeSlot(1, 2));
        Assert.Equal(new[] { -1, 3 }, new[] { Man.GetSlotData(1).skinId, Man.GetSlotData(2).skinId });
        Assert.Equal(3, Man.GetUnlockedMaxSkinId());
        Assert.True(Man.IsSlotOpened(7));
        Assert.Equal(MergeResult.ReachMax, Man.MergeSlot(3, 4));
        Assert.Equal(MergeResult.Exchanged, Man.MergeSlot(5, 2));
        Assert.Equal(new[] { 3, 1 }, new[] { Man.GetSlotData(5).skinId, Man.GetSlotData(2).skinId });
        Assert.Equal(MergeResult.Moved, Man.MergeSlot(2, 1));
        Assert.Equal(new[] { 1, -1 }, new[] { Man.GetSlotData(1).skinId, Man.GetSlotData(2).skinId });
        Assert.Equal(MergeResult.None, Man.MergeSlot(1, 6));
        Assert.Equal(1, Man.GetSlotData(1).skinId);
    }

    [Fact]
    public void EmptySlotSkipsSkinsBoxesAndClosedSlotsAndAFullBoardQueuesBoxesInOrder()
    {
        Board(1, 4, 1, 1, 3, 1);
        // The lowest open slot holding neither a skin nor a box is chosen: 2 here, then 4 once a
        // box fills 2, and -1 when 4 is filled too.
        Assert.Equal(2, Man.GetEmptySlotId());
        Man.DropBox(1, 2, DropBoxLevel.Normal);
        Assert.Equal(4, Man.GetEmptySlotId());
        Run.Player.mergeData.slotData[4].skinId = 1;
        Assert.Equal(-1, Man.GetEmptySlotId());
        // With no empty slot both calls queue their box. Merging slot 3 into 4 frees slot 3, where
        // the first queued box, skin 5 at High, drops while skin 6 waits.
        Man.FindSlotAndDropBox(5, DropBoxLevel.High);
        Man.AddDropBoxQueue(6, DropBoxLevel.Medium);
        Assert.Equal(2, Run.Player.mergeData.dropBoxList.Count);
        Assert.Equal(MergeResult.Merged, Man.MergeSlot(3, 4));
        SlotData freed = Man.GetSlotData(3);
        Assert.Equal(new[] { 5, (int)DropBoxLevel.High }, new[] { freed.dropSkinId, (int)freed.dropBoxLevel });
        Assert.Equal(6, Run.Player.mergeData.dropBoxList.Single().skinId);
    }

    [Fact]
    public void RecommendedPurchaseIsTheCheapestAroundTheBuyLevel()
    {
        Board(1, 4, 1, 1);
        // With the highest level at 1 the pick is 1, and at 10 it is 5. Pricing skin 5 at 10000
        // moves the pick to 6.
        Assert.Equal(1, Man.GetRecommendedPurchaseSkinId());
        Man.GetMergeStorageData().unlockedMaxSkinId = 10;
        Assert.Equal(5, Man.GetRecommendedPurchaseSkinId());
        Man.GetSkinData(5).SetPrice(10000);
        Assert.Equal(6, Man.GetRecommendedPurchaseSkinId());
    }

    [Fact]
    public void CoinPricesGrowByThePurchaseRatioAndDiamondPricesByFiveEveryThreeBuys()
    {
        Board(1, 8, 1, 1);
        Run.Player.SetCoins(250);
        Run.Player.diamonds = 100;
        // PurchaseSkin returns the slot it filled, 2 then 3, and returns -1 without charging when
        // the 40 coins left fall short of 121.
        Assert.Equal(2, Man.PurchaseSkin(1));
        Assert.Equal(3, Man.PurchaseSkin(1));
        Assert.Equal(121, Man.GetSkinPrice(1));
        Assert.Equal(40, Run.Player.GetCoins());
        Assert.Equal(-1, Man.PurchaseSkin(1));
        Assert.Equal(40, Run.Player.GetCoins());
        for (int i = 0; i < 3; i++) {
            Assert.Equal(10, Man.GetSkinDiamondPrice(1));
            Man.PurchaseSkinWithDiamonds(1);
        }
        // The diamond price is 10 plus 5 for every three diamond buys. Three buys cost 30 and
        // raise it to 15, and a count of 6 gives 10 + 5 * 2 = 20.
        Assert.Equal(15, Man.GetSkinDiamondPrice(1));
        Assert.Equal(70, Run.Player.diamonds);
        Man.GetSkinData(1).diamondPurchaseCount = 6;
        Assert.Equal(20, Man.GetSkinDiamondPrice(1));
    }

    [Fact]
    public void BufTimeAddsUpStartsAgainFromZeroAndAutoMergeHastensBoxes()
    {
        Board(1, 4, 1, 1);
        Assert.False(Man.HasBuf(BufType.IncomeSpeedUp2X));
        Man.UseBufAddTime(BufType.IncomeSpeedUp2X, 60);
        Man.UseBufAddTime(BufType.IncomeSpeedUp2X, 30);
        // Time added to a running buf stacks: 60 + 30 = 90, and while both multipliers run the 4X
        // one decides.
        Assert.Equal(90, Man.GetBufLeftTime(BufType.IncomeSpeedUp2X));
        Assert.True(Man.HasBuf(BufType.IncomeSpeedUp2X));
        Assert.Equal(2, Man.GetCoinsMulti());
        Man.UseBufAddTime(BufType.IncomeSpeedUp4X, 10);
        Assert.Equal(4, Man.GetCoinsMulti());
        Man.GetBufData(BufType.IncomeSpeedUp4X).bufTime = -5;
        Assert.False(Man.HasBuf(BufType.IncomeSpeedUp4X));
        // Once a buf has expired, a new use starts from zero, so 10 is left rather than 10 - 5.
        Man.UseBufAddTime(BufType.IncomeSpeedUp4X, 10);
        Assert.Equal(10, Man.GetBufLeftTime(BufType.IncomeSpeedUp4X));
        Man.DropBox(1, 2, DropBoxLevel.Normal);
        Man.UseBufAddTime(BufType.AutoMerge, 10);
        // Starting auto merge brings the box's opening within 5 seconds of the private
        // elapsedTime.
        Assert.True(Man.GetSlotData(2).dropEndTime <= (float)Run.Field(Man, "elapsedTime") + 5);
    }

    [Fact]
    public void UpgradeGoesToFourOrFiveBelowTheHighestOnlyForSkinsFurtherBelow()
    {
        Board(10, 4, 1, 10);
        // Skins 6 and 9 are within four levels of the top 10 and stay as they are. Skin 4 goes to
        // 5 or 6, and 200 draws make it near certain that both appear.
        Assert.Equal(6, Man.GetUpgradedToSkinId(6));
        Assert.Equal(9, Man.GetUpgradedToSkinId(9));
        var seen = Enumerable.Range(0, 200).Select(i => Man.GetUpgradedToSkinId(4)).Distinct().OrderBy(s => s);
        Assert.Equal(new[] { 5, 6 }, seen);
    }

    [Fact]
    public void DeletingASkinRefundsHalfItsBasePriceAndLeavesEmptyAndBoxSlots()
    {
        Board(20, 4, 1, 20, 2, 2);
        Man.DropBox(1, 3, DropBoxLevel.Normal);
        // Deleting slot 1's LV.20 brings coins to 835000000, and slot 2's LV.2 refunds 120 more.
        // Deleting the now empty slot 2 or slot 3's box returns false, pays nothing and keeps the
        // box.
        Assert.True(Man.DeleteSlotSkin(1));
        Assert.Equal(BigInteger.Parse("835000000"), Run.Player.GetCoins());
        Assert.True(Man.DeleteSlotSkin(2));
        Assert.Equal(BigInteger.Parse("835000120"), Run.Player.GetCoins());
        Assert.False(Man.DeleteSlotSkin(2));
        Assert.False(Man.DeleteSlotSkin(3));
        Assert.Equal(BigInteger.Parse("835000120"), Run.Player.GetCoins());
        Assert.Equal(1, Man.GetSlotData(3).dropSkinId);
    }
}
