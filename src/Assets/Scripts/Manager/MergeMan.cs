/*
 * Runs the merge board's game loop and economy on top of the saved merge data held by PlayerMan.
 * Update advances its own elapsed-time clock, and roughly once per second it pays income, drops
 * timed boxes into empty slots, opens boxes whose timers have run out, runs the auto-merge buff
 * and counts down buff time. Purchases, merges, deletions and buff use all edit that slot, skin
 * and buff state in place. They then call FlushMergeStorageData to broadcast the change and
 * persist it, and OnSlotSkinUpdated to drain queued boxes into any slot that has come free.
 * StartGenerate must be called before any ticking happens, and StartMerge/StopMerge toggle
 * scene-dependent behaviour such as deferred popups.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using Newtonsoft.Json;
using System.Numerics;

public class MergeMan : UnitySingleton<MergeMan> {
    /// <summary>
    /// Value of elapsedTime when the last timed drop box was placed; compared against
    /// lastGenerateDeltaTime.
    /// </summary>
    public float lastGenerateDropBallTime;
    /// <summary>
    /// Seconds that must pass on the elapsedTime clock before the next timed drop: 15 to 19
    /// normally, 3 while DropSpeedUp is active.
    /// </summary>
    public int lastGenerateDeltaTime = 15;
    public float lastAutoMergeTime;
    public float lastAutoPurchaseTime;
    public float lastPlayAddCoinsTime;

    /// <summary>
    /// Popups queued while the merge scene is not shown; StartMerge runs them in order and clears
    /// the list.
    /// </summary>
    public List<Action> delayShowFuncs = new List<Action>();

    /// <summary>
    /// Seconds accumulated only while not stopped. Drop-box end times and every throttle timer in
    /// this class are measured on this clock.
    /// </summary>
    private float elapsedTime;
    private float lastElapsedTime;
    private bool inMergeScene;

    public int currentFreeSkinId;

    /// <summary>
    /// Starts true, so Update does nothing until StartGenerate is called.
    /// </summary>
    private bool stopped = true;

    public void StartGenerate() {
        stopped = false;
    }

    public void Clear() {
        stopped = true;
    }

    public void SetInMergeScene(bool value) {
        inMergeScene = value;
    }

    /// <summary>
    /// Maps a buff type to the analytics event name used by LogUseBuf; any other type, such as
    /// IncomeAccelerate, gets an empty name.
    /// </summary>
    public string GetBufLogName(BufType type) {
        string itemName = "";
        switch (type) {
            case BufType.IncomeSpeedUp2X:
                itemName = "GoldX2Buff";
                break;
            case BufType.IncomeSpeedUp4X:
                itemName = "GoldX4Buff";
                break;
            case BufType.DropSpeedUp:
                itemName = "DropBuff";
                break;
            case BufType.AutoMerge:
                itemName = "AutoBuff";
                break;
        }
        return itemName;
    }

    /// <summary>
    /// Accumulates frame time and runs the periodic steps once the clock has moved more than one
    /// second past the last tick. A long frame still yields a single tick, so the per-tick work,
    /// such as the one-second buff decrement, is not scaled by how late the tick is.
    /// </summary>
    public void Update() {
        if (stopped) {
            return;
        }

        elapsedTime += Time.deltaTime;

        if (elapsedTime - lastElapsedTime > 1f) {
            lastElapsedTime = elapsedTime;

            OnUpdateGenerateCoins();
            OnUpdateGenerateDropBall();
            OnUpdateDropBallStatus();
            OnUpdateAutoMerge();
            OnUpdateBufTime();
        }
        
    }

    /// <summary>
    /// Pays one tick of income: base income from all occupied slots, times the 2X/4X multiplier and
    /// the accelerate factor.
    /// </summary>
    public void OnUpdateGenerateCoins() {
        var coins = GetIncomeCoins();
        UnitySingleton<PlayerMan>.Instance.AddCoins(coins, "generate_coins");
    }

    /// <summary>
    /// Timed drops start only after both listed guide steps are finished, and only once
    /// lastGenerateDeltaTime seconds have passed since the previous drop.
    /// </summary>
    public void OnUpdateGenerateDropBall() {
        if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.ClickPurchaseSkin)) {
            return;
        }

        if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.Merge)) {
            return;
        }

        if (elapsedTime - lastGenerateDropBallTime < lastGenerateDeltaTime) {
            return;
        }

        var slotId = GetEmptySlotId();

        // The timer is reset only when a box is actually placed, so with a full board the check
        // repeats every tick and a box drops as soon as a slot frees.
        if (slotId > 0) {
            // pop drop ball
            lastGenerateDropBallTime = elapsedTime;

            if (!HasBuf(BufType.DropSpeedUp)) {
                // Unity's integer Random.Range excludes the upper bound, so the interval is 15 to
                // 19 seconds.
                lastGenerateDeltaTime = UnityEngine.Random.Range(15, 20);
            }
            else {
                lastGenerateDeltaTime = 3;
            }
            
            var skinId = GetDropSkinId();
            DropBox(skinId, slotId, DropBoxLevel.Normal);
        }
    }

    /// <summary>
    /// Takes one second off every buff that has time left and is not paused; only DropSpeedUp is
    /// ever paused, by StopMerge. Storage is flushed only if something changed.
    /// </summary>
    public void OnUpdateBufTime() {
        var isChanged = false;
        var bufData = GetMergeStorageData().bufData;

        foreach (var data in bufData.Values) {
            if (!data.stopped && data.bufTime > 0) {
                data.bufTime -= 1;
                isChanged = true;
            }
        }

        if (isChanged) {
            FlushMergeStorageData();
        }
    }

    /// <summary>
    /// Overload that also drains the queued boxes once the box is placed.
    /// </summary>
    public void DropBox(int skinId, int slotId, DropBoxLevel dropBoxLevel) {
        DropBox(skinId, slotId, dropBoxLevel, false);
    }

    /// <summary>
    /// Puts a closed box holding skinId into the slot and sets when it opens itself: 5 seconds with
    /// AutoMerge, otherwise 20 to 29 seconds. OnUpdateDropBallStatus later converts it into the
    /// slot's skin. dontUpdate is passed as true by OnSlotSkinUpdated, which is already draining
    /// the queue, so the drain does not re-enter itself. This method does not flush storage.
    /// </summary>
    public void DropBox(int skinId, int slotId, DropBoxLevel dropBoxLevel, bool dontUpdate) {
        var slotData = GetSlotData(slotId);
        slotData.dropSkinId = skinId;

        // auto merge 
        if (HasBuf(BufType.AutoMerge)) {
            slotData.dropEndTime = elapsedTime + 5;
        }
        else {
            slotData.dropEndTime = elapsedTime + UnityEngine.Random.Range(20, 30);
        }

        slotData.dropBoxLevel = dropBoxLevel;
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, GetSlotIdEvent(slotId));
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_DROP_BOX_ANIM, GetSlotIdEvent(slotId));

        if (!dontUpdate) {
            OnSlotSkinUpdated();
        }
    }

    public SlotEventData GetSlotIdEvent(int slotId) {
        return new SlotEventData {
            slotId = slotId
        };
    }

    public BufEventData GetBufTypeEvent(BufType type) {
        return new BufEventData {
            bufType = type
        };
    }

    /// <summary>
    /// Remembers a box that had no free slot; OnSlotSkinUpdated places queued boxes in FIFO order
    /// once slots free up.
    /// </summary>
    public void AddDropBoxQueue(int skinId, DropBoxLevel dropBoxLevel) {
        var mergeData = GetMergeStorageData();
        var data = new DropBoxData();
        data.skinId = skinId;
        data.dropBoxLevel = dropBoxLevel;
        mergeData.dropBoxList.Add(data);
        FlushMergeStorageData();
    }

    /// <summary>
    /// Places the box immediately when an open empty slot exists, otherwise queues it.
    /// </summary>
    public void FindSlotAndDropBox(int skinId, DropBoxLevel dropBoxLevel) {
        var slotId = GetEmptySlotId();
        if (slotId > 0) {
            DropBox(skinId, slotId, dropBoxLevel);
        }
        else {
            AddDropBoxQueue(skinId, dropBoxLevel);
        }
    }

    /// <summary>
    /// Opens each box whose end time has passed and moves the boxed skin into the slot. End time -2
    /// marks a box held by the upgrade popup in OpenDropSkin and is skipped. Only slot values
    /// change, never the dictionary's keys, so iterating Keys while editing is allowed.
    /// </summary>
    public void OnUpdateDropBallStatus() {
        var isChanged = false;
        var mergeData = GetMergeStorageData();

        foreach (var slotId in mergeData.slotData.Keys) {
            var slotData = mergeData.slotData[slotId];

            if (slotData.dropSkinId > 0 && slotData.dropEndTime != -2f && slotData.dropEndTime - elapsedTime <= 0) {
                slotData.skinId = slotData.dropSkinId;
                slotData.dropSkinId = -1;
                slotData.dropEndTime = -1;

                OnSlotSkinGenerated(slotId);

                // update state
                isChanged = true;

                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, GetSlotIdEvent(slotId));
                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_OPEN_BOX_ANIM, GetSlotIdEvent(slotId));
            }
        }

        if (isChanged) {
            FlushMergeStorageData();
        }
    }

    /// <summary>
    /// AUTO merge lv 
    /// </summary>
    public void OnUpdateAutoMerge() {
        // Auto-merge runs only while its buff has time left. Because this is called once per
        // roughly one-second tick, the 1.6 s purchase gap works out to every second tick, and the
        // 0.6 s merge gap to every tick.
        if (!HasBuf(BufType.AutoMerge)) { 
            return;
        }

        // purchase
        if (elapsedTime - lastAutoPurchaseTime >= 1.6f) {
            lastAutoPurchaseTime = elapsedTime;
            StartQuickPurchase();
        }

        // merge
        if (elapsedTime - lastAutoMergeTime >= 0.6f) {
            lastAutoMergeTime = elapsedTime;
            StartAutoMerge();
        }
    }

    /// <summary>
    /// Raises SKIN_GENERATED for the slot; used whenever a skin appears in a slot by box, purchase
    /// or upgrade.
    /// </summary>
    public void OnSlotSkinGenerated(int slotId) {
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.SKIN_GENERATED, GetSlotIdEvent(slotId));
    }

    /// <summary>
    /// Opens a box by hand. With 20% chance (0 to 19 of 0 to 99) it offers an upgrade, but only if
    /// GetUpgradedToSkinId returns a higher id than the boxed one.
    /// </summary>
    public void OpenDropSkin(int slotId) {
        var rate = UnityEngine.Random.Range(0, 100);
        var isUpgrade = false;
        if (rate < 20) {
            isUpgrade = true;
        }

        var slotData = GetSlotData(slotId);
        var upgradedToSkinId = GetUpgradedToSkinId(slotData.dropSkinId);

        // already upgraded
        if (upgradedToSkinId <= slotData.dropSkinId) {
            isUpgrade = false;
        }

        if (isUpgrade) {
            // Holds the box: -2 stops OnUpdateDropBallStatus from opening it while the popup is
            // up. Either popup answer then clears it via UpgradeSlotSkin or OnDropSkinCollected.
            slotData.dropEndTime = -2f;

            UpgradeSkinComponent.CreateAndPop(slotData.dropSkinId, upgradedToSkinId, (upgraded) => {
                if (upgraded) {
                    this.UpgradeSlotSkin(slotId, slotData.dropSkinId, upgradedToSkinId);
                }
                else {
                    this.OnDropSkinCollected(slotId, slotData.dropSkinId);
                }
            });
        }
        else {
            this.OnDropSkinCollected(slotId, slotData.dropSkinId);
        }
    }

    /// <summary>
    /// Reaction to a purchase the player cannot afford. If a higher skin can be offered, it shows
    /// the upgrade popup; otherwise it shows the free-skin popup for the same skin. Either way an
    /// accepted offer places a High box, or queues it when the board is full. The callback runs
    /// whatever the answer, and the "coins_not_enough" tip is shown at once, without waiting for
    /// the popup.
    /// </summary>
    public void PopupLackCoins(int skinId, Action callback) {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("audio/lack_coins", false);

        // upgrade 
        var upgradedToSkinId = GetUpgradedToSkinId(skinId);
        if (skinId < upgradedToSkinId) { 
            UpgradeSkinComponent.CreateAndPop(skinId, upgradedToSkinId, (upgraded) => {
                if (upgraded) {
                    UnitySingleton<PlayerMan>.Instance.AddTotalUpgradeSkinCount();
                    // pop drop ball
					var emptySlotId = GetEmptySlotId();
					if (emptySlotId > 0) {
						DropBox(upgradedToSkinId, emptySlotId, DropBoxLevel.High);
					}
					else {
						AddDropBoxQueue(upgradedToSkinId, DropBoxLevel.High);
					}
                }
                
                if (callback != null) {
                    callback();
                }
            });
        }
        else { // free skin
            FreeSkinComponent.CreateAndPop(GetSkinConfig(skinId), (purchased) => {
                if (purchased) {
                    // pop drop ball
					var emptySlotId = GetEmptySlotId();
					if (emptySlotId > 0) {
						DropBox(skinId, emptySlotId, DropBoxLevel.High);
					}
					else {
						AddDropBoxQueue(skinId, DropBoxLevel.High);
					}
                }
                
                if (callback != null) {
                    callback();
                }
            });
        }

        // show not enough
        TipsComponent.CreateAndPop(LocalizationManager.GetTranslation("coins_not_enough"), null);
    }

    /// <summary>
    /// Only checks and charges the fixed upgrade price in diamonds, and returns whether it did; the
    /// caller performs the upgrade. If the player is short, the lack-of-diamonds popup is shown.
    /// </summary>
    public bool CostDiamondUpgradeSlotSkin(int originalSkinId, int upgradedToSkinId) {
        if (UnitySingleton<PlayerMan>.Instance.GetDiamonds() >= Constant.upgradeSkinDiamonds) {
            UnitySingleton<PlayerMan>.Instance.AddDiamonds(-Constant.upgradeSkinDiamonds, "upgrade_skin", "upgrade-skin-" + upgradedToSkinId, 1);

            return true;
        }

        // lack of diamonds
        LackDiamondsComponent.CreateAndPop(null);

        return false; 
    }

    /// <summary>
    /// Charges the config's base diamond price, without the purchase-count surcharge that
    /// GetSkinDiamondPrice adds.
    /// </summary>
    public bool CostDiamondPurchaseSkin(int skinId) {
        var skinData = GetSkinConfig(skinId);
        if (UnitySingleton<PlayerMan>.Instance.GetDiamonds() >= skinData.diamonds) {
            UnitySingleton<PlayerMan>.Instance.AddDiamonds(-skinData.diamonds, "free_skin", "free-skin-" + skinId, 1);
            return true;
        }

        // lack of diamonds
        LackDiamondsComponent.CreateAndPop(null);

        return false;
    }

    /// <summary>
    /// Replaces the box with the upgraded skin directly, with no drop timer, then flushes and plays
    /// the open animation.
    /// </summary>
    public void UpgradeSlotSkin(int slotId, int originalSkinId, int upgradedToSkinId) {
        var slotData = GetSlotData(slotId);
        slotData.skinId = upgradedToSkinId;
        slotData.dropSkinId = -1;
        slotData.dropEndTime = 0;
        OnSlotSkinGenerated(slotId);
        FlushMergeStorageData();

        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, GetSlotIdEvent(slotId));
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_OPEN_BOX_ANIM, GetSlotIdEvent(slotId));
    }

    /// <summary>
    /// Charges the buff's configured diamond price, then starts or extends the buff and logs it;
    /// returns false after showing the lack-of-diamonds popup.
    /// </summary>
    public bool CostDiamondUseBuf(BufType bufType) {
        BufConfig bufConfig = UnitySingleton<ConfigMan>.Instance.GetBufConfig(bufType);
        if (UnitySingleton<PlayerMan>.Instance.GetDiamonds() >= bufConfig.diamonds) {
            UnitySingleton<PlayerMan>.Instance.AddDiamonds(-bufConfig.diamonds, "use_buf", "buf-" + bufType, 1);
            UseBuf(bufType);
            LogUseBuf(bufType, ItemLogType.UseDiamonds);
            return true;
        }

        // lack of diamonds
        LackDiamondsComponent.CreateAndPop(null);
        return false;
    }

    /// <summary>
    /// The buff is applied and the callback invoked only when the reward video reports it was
    /// watched.
    /// </summary>
    public void WatchAdsUseBuf(BufType bufType, string name, Action callback) {
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo(name, (watched) => {
            if (watched) {
                this.UseBuf(bufType);
                this.LogUseBuf(bufType, ItemLogType.WatchAds);

                if (callback != null) {
                    callback();
                }
            }
        });
    }

    public void LogUseBuf(BufType bufType, ItemLogType itemLogType) {
        var dict = new Dictionary<string, string>();
        dict.Add("type", itemLogType.ToString());
        UnitySingleton<AnalyseManager>.Instance.TrackEvent(GetBufLogName(bufType), dict);
    }

    /// <summary>
    /// An ad triples the offline coins, while CostDiamondMultiCoins doubles them.
    /// </summary>
    public void WatchAdsMultiCoins(BigInteger coins, Action callback) {
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("offline_multi", (watched) => {
            if (watched) {
                this.MultiOfflineCoins(coins, 3);

                var dict = new Dictionary<string, string>();
                dict.Add("type", ItemLogType.WatchAds.ToString());
                UnitySingleton<AnalyseManager>.Instance.TrackEvent("OfflineEarnings", dict);

                if (callback != null) {
                    callback();
                }
            }
        });
    }

    public bool CostDiamondMultiCoins(BigInteger coins) {
        if (UnitySingleton<PlayerMan>.Instance.GetDiamonds() >= Constant.offlineCostDiamonds) {
            UnitySingleton<PlayerMan>.Instance.AddDiamonds(-Constant.offlineCostDiamonds, "offline_multi", "offline_multi", 1);

            this.MultiOfflineCoins(coins, 2);

            var dict = new Dictionary<string, string>();
            dict.Add("type", ItemLogType.UseDiamonds.ToString());
            UnitySingleton<AnalyseManager>.Instance.TrackEvent("OfflineEarnings", dict);

            return true;
        }

        // lack of diamonds
        LackDiamondsComponent.CreateAndPop(null);
        return false;
    }

    /// <summary>
    /// Adds coins times multi, for example 500 × 3 = 1500, and shows that total in a
    /// comma-formatted reward popup.
    /// </summary>
    public void MultiOfflineCoins(BigInteger coins, int multi) {
        UnitySingleton<PlayerMan>.Instance.AddCoins(coins * multi, "multi_offline");
        PlayAddCoinsAudio();

        var icon = UnitySingleton<Utils>.Instance.GetSpriteFrame("UI", "icon_coin_3");
        var comma = UnitySingleton<Utils>.Instance.GetCommaNum(coins * multi, false);

        GetItemComponent.CreateAndPop(icon, comma, (rewarded) => {});
    }

    /// <summary>
    /// 获取配置
    /// </summary>
    public BufConfig GetBufConfig(BufType bufType) {
        return UnitySingleton<ConfigMan>.Instance.GetBufConfig(bufType);
    }

    /// <summary>
    /// 拿正在使用的数据
    /// </summary>
    public BufData GetBufData(BufType bufType) {
        // Unlike GetSkinData, a missing entry yields a new BufData that is not added to the map,
        // so edits to it are not stored.
        var bufDataMap = GetMergeStorageData().bufData;

        if (bufDataMap.ContainsKey(bufType)) {
            return bufDataMap[bufType];
        }
        return new BufData();
    }

    public long GetBufLeftTime(BufType bufType) {
        // Clamped at 0 because bufTime can go negative, for example after Update2XBufTime
        // subtracts a long absence.
        return Math.Max(this.GetBufData(bufType).bufTime, 0);
    }

    /// <summary>
    /// 用于显示
    /// </summary>
    public bool HasBuf(BufType bufType) {
        return GetBufLeftTime(bufType) > 0;
    }

    /// <summary>
    /// Adds the buff's configured duration; UseBufByTime adds a caller-chosen duration instead.
    /// </summary>
    public void UseBuf(BufType bufType) {
        var config = GetBufConfig(bufType);
        UseBufAddTime(bufType, config.timeSecond);
    }

    public void UseBufByTime(BufType bufType, int timeSecond) {
        UseBufAddTime(bufType, timeSecond);
    }

    /// <summary>
    /// Stacks time on any remaining duration: 120 s left plus a 300 s use gives 420 s, while an
    /// expired buff counts from 0. Creates the entry on first use.
    /// </summary>
    public void UseBufAddTime(BufType bufType, int timeSecond) {
        var mergeData = GetMergeStorageData();

        if (!mergeData.bufData.ContainsKey(bufType)) {
            var data = new BufData();
            data.bufTime = 0;
            mergeData.bufData.Add(bufType, data);
        }

        var leftTime = mergeData.bufData[bufType].bufTime;

        if (leftTime <= 0) {
            leftTime = 0;

            // 重置
            if (bufType == BufType.DropSpeedUp) {
                // A freshly started DropSpeedUp shortens the current drop interval at once, not
                // only after the next drop.
                lastGenerateDeltaTime = 3;
            }
        }

        // Starting or extending AutoMerge pulls every pending box that would open later than 5 s
        // from now down to 5 s; for example, one due in 22 s now opens in 5 s.
        if (bufType == BufType.AutoMerge) {
            foreach (var slotId in mergeData.slotData.Keys) {
                var slotData = mergeData.slotData[slotId];

                if (slotData.dropSkinId > 0 && slotData.dropEndTime - elapsedTime > 5) {
                    slotData.dropEndTime = elapsedTime + 5;
                }
            }
        }

        mergeData.bufData[bufType].bufTime = leftTime + timeSecond;
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_BUF, GetBufTypeEvent(bufType));

        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("audio/use_buf", false);
    }

    /// <summary>
    /// The 4X buff takes precedence over 2X; the two never multiply together.
    /// </summary>
    public int GetCoinsMulti() {
        if (this.HasBuf(BufType.IncomeSpeedUp4X)) {
            return 4;
        }
        else if (this.HasBuf(BufType.IncomeSpeedUp2X)) { 
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// Doubles income while the IncomeAccelerate buff is active. This stacks with GetCoinsMulti, so
    /// a base of 100 with 4X and accelerate yields 800.
    /// </summary>
    public int GetCoinsAccelerate() {
        if (this.HasBuf(BufType.IncomeAccelerate)) {   
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// 获取升级后的skinid
    /// </summary>
    public int GetUpgradedToSkinId(int originalSkinId) {
        // Returns the same id when no upgrade applies, which callers detect with a "not greater"
        // check. With max unlocked 12 and original 5, the gap is 7, so the result is 7 (30%) or 8
        // (70%). With original 8, the gap is 4 and 8 is returned.
        var unlockedMaxSkinId = GetMergeStorageData().unlockedMaxSkinId;

        if (unlockedMaxSkinId - originalSkinId <= 4) {
            return originalSkinId;
        }
        
        if (UnityEngine.Random.Range(0, 100) < 30) {
            return unlockedMaxSkinId - 5;
        }
        else {
            return unlockedMaxSkinId - 4;
        }
    }

    /// <summary>
    /// Moves the boxed skin into the slot unchanged and clears the box state.
    /// </summary>
    public void OnDropSkinCollected(int slotId, int skinId) {
        var slotData = GetSlotData(slotId);
        slotData.skinId = skinId;
        slotData.dropSkinId = -1;
        slotData.dropEndTime = -1;
        FlushMergeStorageData();

        OnSlotSkinGenerated(slotId);

        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, GetSlotIdEvent(slotId));
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_OPEN_BOX_ANIM, GetSlotIdEvent(slotId));
    }

    /// <summary>
    /// The live saved merge state; every read and write in this class goes through this object.
    /// </summary>
    public MergeData GetMergeStorageData() {
        return UnitySingleton<PlayerMan>.Instance.player.mergeData;
    }

    /// <summary>
    /// Tells slot views to update, then has PlayerMan persist the player.
    /// </summary>
    public void FlushMergeStorageData() {
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.UPDATE_SLOT_VIEW, null);
        UnitySingleton<PlayerMan>.Instance.FlushToStorage();
    }

    /// <summary>
    /// 获取配置
    /// </summary>
    public MergeSkinConfig GetSkinConfig(int skinId) {
        return UnitySingleton<ConfigMan>.Instance.GetMergeSkinById(skinId);
    }

    /// <summary>
    /// 获取动态数据
    /// </summary>
    public SkinData GetSkinData(int skinId) {
        // Creates and stores an empty SkinData the first time a skin id is asked for, so callers
        // always get a persistent entry.
        var mergeData = GetMergeStorageData();

        if (!mergeData.skinData.ContainsKey(skinId)) {
            var data = new SkinData();
            mergeData.skinData.Add(skinId, data);
        }

        return mergeData.skinData[skinId];
    }

    /// <summary>
    /// 获取线上所有收益金币
    /// </summary>
    public BigInteger GetIncomeCoins() {
        return GetBaseIncomeCoins() * GetCoinsMulti() * GetCoinsAccelerate();
    }

    /// <summary>
    /// Sums the per-slot income of every occupied slot, skipping ids with no config, with no buff
    /// factors applied. Offline earnings use this base value.
    /// </summary>
    public BigInteger GetBaseIncomeCoins() {
        // count all income
        BigInteger sum = 0;

        foreach (var slotData in GetMergeStorageData().slotData.Values) {
            if (slotData.skinId > 0) {
                var skinConfig = GetSkinConfig(slotData.skinId);

                if (skinConfig != null) {
                    sum += skinConfig.GetRealIncomeCoins();
                }
            }
        }
        
        return sum;
    }

    /// <summary>
    /// Handles a drag from start to end. Equal skins merge into the next id in end and clear start,
    /// unless the next id exceeds the last configured skin (ReachMax). Two different skins both at
    /// or above 0 swap. Otherwise, if end has no pending box, the contents move. Only Merged,
    /// Exchanged and Moved flush storage. Example: two skin-3 slots give end skin 4, and if 4 is
    /// above the unlocked max, a new max is recorded.
    /// </summary>
    public MergeResult MergeSlot(int startSlotId, int endSlotId) {
        var startSlotData = GetSlotData(startSlotId);
        var endSlotData = GetSlotData(endSlotId);

        var startSkinId = startSlotData.skinId;
        var endSkinId = endSlotData.skinId;
        var endDropSkinId = endSlotData.dropSkinId;

        var result = MergeResult.None;
        
        if (startSkinId == endSkinId) {
            if (endSkinId + 1 <= GetMaxConfigSkinId()) {
                startSlotData.skinId = -1;
                startSlotData.dropSkinId = -1;
                endSlotData.skinId = endSkinId + 1;

                if (endSlotData.skinId > GetMergeStorageData().unlockedMaxSkinId) {
                    OnUpdateMaxSkinId(endSlotData.skinId);
                }

                UnitySingleton<PlayerMan>.Instance.AddTotalMergeCount();

                result = MergeResult.Merged;
                OnSlotSkinUpdated();
            }
            else {
                result = MergeResult.ReachMax;
            }
        }
        else if (startSkinId != endSkinId && startSkinId >= 0 && endSkinId >= 0) {
            startSlotData.skinId = endSkinId;
            endSlotData.skinId = startSkinId;

            result = MergeResult.Exchanged;
            OnSlotSkinUpdated();
        }
        else if (startSkinId >= 0 && endDropSkinId < 0) {
            endSlotData.skinId = startSkinId;
            startSlotData.skinId = endSkinId;

            result = MergeResult.Moved;
            OnSlotSkinUpdated();
        }

        if (result != MergeResult.None && result != MergeResult.ReachMax) {
            FlushMergeStorageData();
        }

        return result;
    }

    /// <summary>
    /// Records a new highest skin. If its config unlocks a slot, the slot whose id equals the new
    /// open count is opened, which relies on open slots being numbered 1..openSlotCount. Setting
    /// the current skin and showing the popup wait one second on a DOTween sequence.
    /// </summary>
    public void OnUpdateMaxSkinId(int maxSkinId) {
        GetMergeStorageData().unlockedMaxSkinId = maxSkinId;

        var maxSkinConfig = GetSkinConfig(maxSkinId);
        if (maxSkinConfig.unlockSlot) {
            GetMergeStorageData().openSlotCount += 1;

            var slotData = GetSlotData(GetMergeStorageData().openSlotCount);
            slotData.state = "open";
            slotData.skinId = -1;
            slotData.dropSkinId = -1;
            slotData.dropEndTime = 0;

            FlushMergeStorageData();
        }

        // 新建筑
        var dict = new Dictionary<string, string>();
        dict.Add("id", "" + maxSkinId);
        UnitySingleton<AnalyseManager>.Instance.TrackEvent("MergeLV", dict);
        DOTween.Sequence().AppendInterval(1).AppendCallback(() => {
            UnitySingleton<PlayerMan>.Instance.SetCurrentSkinId(maxSkinId, ItemType.SKIN, false);

            var skinConfig = GetSkinConfig(maxSkinId);
            this.PopupNewSkin(skinConfig, maxSkinConfig.unlockSlot);

            if (maxSkinConfig.unlockSlot) {
                // 通知刷新
                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOTS, null);
            }
        });
    }

    /// <summary>
    /// Shows the unlocked-skin reward; when it closes, skin views are refreshed, and if a slot was
    /// unlocked too a second popup announces it.
    /// </summary>
    void PopupSkinUnlock(MergeSkinConfig config, bool unlockSlot) {
        GetItemComponent.CreateAndPopUnlockSkin(config, (b) => {
            UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent("UpdateSkin", null);
            UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.MAX_SKIN_UPDATED, null);
            if (unlockSlot) {
                var soilSprite = Resources.Load<SpriteAtlas>("UI").GetSprite("soil");
                var text = LocalizationManager.GetTranslation("unlock_new_slot");
                GetItemComponent.CreateAndPop(soilSprite, text, null);
            }
        });
    }

    /// <summary>
    /// Outside the merge scene the popup is deferred to delayShowFuncs and shown by StartMerge.
    /// </summary>
    public void PopupNewSkin(MergeSkinConfig maxSkinCfg, bool unlockSlot) {
        Action action = () => {
            PopupSkinUnlock(maxSkinCfg, unlockSlot);
        };

        if (inMergeScene) {
            action();
        } else {
            delayShowFuncs.Add(action);
        }
    }

    /// <summary>
    /// Drains the queued boxes in FIFO order into empty slots until the queue or the free slots run
    /// out. Each placed box makes its slot non-empty, so the next GetEmptySlotId call finds a
    /// different slot. It does not flush by itself.
    /// </summary>
    public void OnSlotSkinUpdated() {
        var dropBoxList = GetMergeStorageData().dropBoxList;

        while (dropBoxList.Count > 0) {
            int slotId = GetEmptySlotId();
            if (slotId <= 0) {
                break;
            }

            var data = dropBoxList[0];
            dropBoxList.RemoveAt(0);
            DropBox(data.skinId, slotId, data.dropBoxLevel, true);
        }
    }

    /// <summary>
    /// Unknown slot ids return a new SlotData with skinId -1 that is not stored, so edits to it are
    /// not kept.
    /// </summary>
    public SlotData GetSlotData(int slotId) {
        var mergeData = GetMergeStorageData();

        if (mergeData.slotData.ContainsKey(slotId)) {
            return mergeData.slotData[slotId];
        }

        return new SlotData {
            skinId = -1
        };
    }

    /// <summary>
    /// Opens a bought slot and counts it in both purchasedSlotCount and openSlotCount. Returns
    /// false if the slot was already open. Queued boxes may drop into it right away.
    /// </summary>
    public bool PurchaseSlot(int slotId) {
        var slotData = GetSlotData(slotId);

        if (slotData.state == "open") {
            return false;
        }

        slotData.state = "open";

        UnitySingleton<AnalyseManager>.Instance.TrackEvent("SlotAD");

        GetMergeStorageData().purchasedSlotCount += 1;
        GetMergeStorageData().openSlotCount += 1;

        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOTS, null);
        OnSlotSkinUpdated();
        FlushMergeStorageData();

        return true;
    }

    /// <summary>
    /// Uses the stored, inflated price once one exists; otherwise the config's initial price.
    /// </summary>
    public BigInteger GetSkinPrice(int skinId) {
        var skinCfg = GetSkinConfig(skinId);

        var skinData = GetSkinData(skinId);
        BigInteger price = skinData.GetPrice();
        
        if (price > 0) {
            return price;
        }

        return skinCfg.GetRealInitCoins();
    }

    /// <summary>
    /// 獲取鑽石价格
    /// </summary>
    public int GetSkinDiamondPrice(int skinId) {
        // Adds 5 diamonds for every three diamond purchases of this skin: with 7 purchases, 7 / 3
        // = 2, so base + 10.
        var skinCfg = GetSkinConfig(skinId);

        var skinData = GetSkinData(skinId);

        if (skinData.diamondPurchaseCount > 0) {
            return skinCfg.diamonds + ((skinData.diamondPurchaseCount / 3) * 5);
        }

        return skinCfg.diamonds;
    }

    public bool IsCoinsEnough(int skinId) {
        var currentPrice = this.GetSkinPrice(skinId);
        
        if (UnitySingleton<PlayerMan>.Instance.player.GetCoins() >= currentPrice) {
            return true;
        }

        return false;
    }

    public bool IsDiamondEnough(int skinId) {
        var dp = GetSkinDiamondPrice(skinId);

        if (UnitySingleton<PlayerMan>.Instance.player.diamonds >= dp) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 返回购买的slot，1表示第一个slot
    /// </summary>
    public int PurchaseSkin(int skinId, bool isInStore = false, bool withoutNoti = false) {
        var skinCfg = GetSkinConfig(skinId);
        var skinData = GetSkinData(skinId);

        var currentPrice = GetSkinPrice(skinId);

        if (UnitySingleton<PlayerMan>.Instance.player.GetCoins() >= currentPrice) {
            // return slotid
            var emptySlotId = GetEmptySlotId();
            if (emptySlotId > 0) {
                if (isInStore) {
                    DropBox(skinId, emptySlotId, DropBoxLevel.Medium);
                }
                else {
                    var slotData = GetSlotData(emptySlotId);
                    slotData.skinId = skinId;
                    OnSlotSkinGenerated(emptySlotId);
                }
                
                UnitySingleton<PlayerMan>.Instance.AddCoins(-currentPrice, "purchase_skin");

                var price = skinData.GetPrice();
                if (price > 0) {
                    skinData.SetPrice(price * new BigInteger(skinCfg.purchaseRatio * 1000)/1000);
                }
                else {
                    skinData.SetPrice(skinCfg.GetRealInitCoins() * new BigInteger(skinCfg.purchaseRatio * 1000)/1000);
                }
                
                this.PlayPurchaseSkinAudio();

                if (!withoutNoti) {
                    TipsComponent.CreateAndPop(LocalizationManager.GetTranslation("purchase_success"), null);
                }

                FlushMergeStorageData();
                OnSlotSkinUpdated();

                this.LogPurchaseSkin(skinId, "coins");

                return emptySlotId;
            }
        }

        return -1;
    }

    /// <summary>
    /// Charges the diamond price, places a High box and bumps diamondPurchaseCount, which raises
    /// later diamond prices. Returns -1 without charging when diamonds or free slots are lacking.
    /// </summary>
    public int PurchaseSkinWithDiamonds(int skinId) {
        var skinData = GetSkinData(skinId);

        var dp = GetSkinDiamondPrice(skinId);

        if (UnitySingleton<PlayerMan>.Instance.player.diamonds >= dp) {
            // return slotid
            var emptySlotId = GetEmptySlotId();
            if (emptySlotId > 0) {
                DropBox(skinId, emptySlotId, DropBoxLevel.High);
                this.PlayPurchaseSkinAudio();

                UnitySingleton<PlayerMan>.Instance.AddDiamonds(-dp, "purchase_skin", "purchase-skin-" + skinId, 1);

                // 刷新按钮
                skinData.diamondPurchaseCount += 1;

                // noti
                TipsComponent.CreateAndPop(LocalizationManager.GetTranslation("purchase_success"), null);

                FlushMergeStorageData();
                OnSlotSkinUpdated();

                var dict = new Dictionary<string, string>();
                dict.Add("skinid", "" + skinId);
                UnitySingleton<AnalyseManager>.Instance.TrackEvent("BuyLV_2_3", dict);

                // log
                LogPurchaseSkin(skinId, "diamonds");

                return emptySlotId;
            }
        }
        
        return -1;
    }

    /// <summary>
    /// After a watched ad, the skin always arrives: as a High box in a free slot, or queued when
    /// the board is full.
    /// </summary>
    public void PurchaseSkinWatchAds(int skinId, Action callback) {
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("purchase_skin", (watched) => {
            if (watched) {
                var emptySlotId = GetEmptySlotId();
                if (emptySlotId > 0) {
                    DropBox(skinId, emptySlotId, DropBoxLevel.High);
                    this.PlayPurchaseSkinAudio();
                    FlushMergeStorageData();
                    OnSlotSkinUpdated();
                }
                else {
                    AddDropBoxQueue(skinId, DropBoxLevel.High);
                }

                TipsComponent.CreateAndPop(LocalizationManager.GetTranslation("purchase_success"), null);

                if (callback != null) {
                    callback();
                }

                this.LogPurchaseSkin(skinId, "watch_ads");
            }
        });
    }

    /// <summary>
    /// Sends a "BuyTimes" event carrying the skin id.
    /// </summary>
    public void LogPurchaseSkin(int skinId, string reason) {
        var dict = new Dictionary<string, string>();
        dict.Add("id", "" + skinId);
        UnitySingleton<AnalyseManager>.Instance.TrackEvent("BuyTimes", dict);
    }

    public void PlayPurchaseSkinAudio() {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("audio/purchase_skin");
    }

    public void PlayAddCoinsAudio() {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("audio/add_coins");
    }

    /// <summary>
    /// Throttled so the coin sound plays at most once per second of the elapsedTime clock.
    /// </summary>
    public void PlayGenerateCoinsAudio() {
        if (elapsedTime - lastPlayAddCoinsTime > 1f) {
            lastPlayAddCoinsTime = elapsedTime;
            // 产出金币
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("audio/get_coins");
        }
    }

    /// <summary>
    /// 空位置没有 slot
    /// </summary>
    public int GetEmptySlotId() {
        var mergeData = GetMergeStorageData();

        foreach (var slotId in mergeData.slotData.Keys) {
            var slotData = mergeData.slotData[slotId];

            if (slotData.state != "open") {
                continue;
            }

            if (slotData.skinId <= 0 && slotData.dropSkinId <= 0) {
                return slotId;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sells a placed skin for half its initial config price, using integer division, so 1001 gives
    /// 500. A slot holding only a box cannot be deleted.
    /// </summary>
    public bool DeleteSlotSkin(int slotId) {
        var slotData = GetSlotData(slotId);

        if (slotData.skinId > 0) {
            var realInitCoins = GetSkinConfig(slotData.skinId).GetRealInitCoins();

            UnitySingleton<PlayerMan>.Instance.AddCoins(realInitCoins / 2, "delete_skin");
            PlayAddCoinsAudio();

            slotData.skinId = -1;
            slotData.dropSkinId = -1;
            slotData.dropEndTime = -1;
            FlushMergeStorageData();
            OnSlotSkinUpdated();

            return true;
        }

        return false;
    }

    /// <summary>
    /// 定时投放的弹头
    /// </summary>
    /// <returns>The drop skin identifier.</returns>
    public int GetDropSkinId() {
        var unlockedMaxSkinId = GetMergeStorageData().unlockedMaxSkinId;
        return GetSkinConfig(unlockedMaxSkinId).dropLevel;
    }

    /// <summary>
    /// 这个跟加速器 2x buffer，4 倍buffer 有关系
    /// </summary>
    public BigInteger GetIncomeCoinsWithSlot(int slotId) {
        var slotData = GetSlotData(slotId);

        if (slotData.skinId > 0) {
            return GetSkinConfig(slotData.skinId).GetRealIncomeCoins() * GetCoinsMulti() * GetCoinsAccelerate();
        }

        return 0;
    }

    public BigInteger GetIncomeCoinsWithSkin(int skinId) {
        return GetIncomeCoinsWithSkinCfg(GetSkinConfig(skinId));
    }

    public BigInteger GetIncomeCoinsWithSkinCfg(MergeSkinConfig skinConfig) {
        return skinConfig.GetRealIncomeCoins() * GetCoinsMulti() * GetCoinsAccelerate();
    }

    /// <summary>
    /// 获取推荐的购买滚筒
    /// </summary>
    public int GetRecommendedPurchaseSkinId() {
        var unlockedMaxSkinId = GetMergeStorageData().unlockedMaxSkinId;
        var buyLevel = GetSkinConfig(unlockedMaxSkinId).buyLevel;
        var minCoins = (BigInteger)0;
        var minCoinsLevel = 0;

        for (var i = -1; i <= 1; i ++) {
            var checkLevel = buyLevel + i;
            if (checkLevel >= 1) {
                var currentPrice = GetSkinPrice(checkLevel);
                if (minCoins == 0) {
                    minCoins = currentPrice;
                    minCoinsLevel = checkLevel;
                }
                else {
                    if (currentPrice < minCoins) {
                        minCoins = currentPrice;
                        minCoinsLevel = checkLevel;
                    }
                }
            }
        }

        return Math.Max(minCoinsLevel, 1);
    }

    public bool IsSlotOpened(int slotId) {
        var slotData = GetSlotData(slotId);
        if (slotData.state == "open") {
            return true;
        }

        return false;
    }

    public int GetOpenSlotCount() {
        return GetMergeStorageData().openSlotCount;
    }

    /// <summary>
    /// 需要展示的合成格，正在解锁中的格子也算
    /// </summary>
    public int GetDisplaySlotCount() {
        var openSlot = GetOpenSlotCount();
        if (GetMergeStorageData().purchasedSlotCount < 7 && openSlot >= 6) {
            openSlot += 1;  // 预解锁
        }
        if (openSlot >= 16) { 
            return 16;
        }
        return openSlot;
    }

    /// <summary>
    /// Takes the id of the last entry in the configured skin list.
    /// </summary>
    public int GetMaxConfigSkinId() {
        var skinList = UnitySingleton<ConfigMan>.Instance.mergeSkinList;
        return skinList[skinList.Count - 1].id;
    }

    // 自动合成
    public List<int> GetNeedCombineSlots() {
        var mergeData = GetMergeStorageData();
        var slotList = new List<SlotData>();

        foreach (var slotId in mergeData.slotData.Keys) {
            var slotData = mergeData.slotData[slotId];
            if (slotData.skinId > 0) {
                slotData.__id = slotId;
                slotList.Add(slotData);
            }
        }

        slotList.Sort((a, b) => {
            return a.skinId - b.skinId;
        });

        for (var i = 0; i < slotList.Count - 1; i ++) {
            var slot1 = slotList[i];
            var slot2 = slotList[i + 1];

            if (slot1.skinId == slot2.skinId) {
                var result = new List<int>();
                result.Add(slot1.__id);
                result.Add(slot2.__id);
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// 获取能开的slotid
    /// </summary>
    /// <returns>The open box slot identifier.</returns>
    public int GetOpenBoxSlotId() {
        var mergeData = GetMergeStorageData();

        foreach (var slotId in mergeData.slotData.Keys) {
            var slotData = mergeData.slotData[slotId];

            if (slotData.dropSkinId > 0) {
                return slotId;
            }
        }

        return -1;
    }

    /// <summary>
    /// Scans from 100 downward, so the result is skinId 100 and slotId -1 when no slot holds a skin
    /// below 100.
    /// </summary>
    public SlotInfo GetMinSkinSlotId() {
        var minSkinId = 100;
        var minSkinSlotId = -1;
        var mergeData = GetMergeStorageData();

        foreach (var slotId in mergeData.slotData.Keys) {
            var slotData = mergeData.slotData[slotId];

            if (slotData.skinId > 0) {
                if (minSkinId > slotData.skinId) {
                    minSkinId = slotData.skinId;
                    minSkinSlotId = slotId;
                }
            }
        }

        return new SlotInfo() {
            skinId = minSkinId,
            slotId = minSkinSlotId
        };
    }

    /// <summary>
    /// Merges the lowest matching pair found by GetNeedCombineSlots and, on success, refreshes both
    /// slots and plays the merge animation on the target. Any other result is logged as an error.
    /// </summary>
    public void StartAutoMerge() {
        var slotsToCombine = GetNeedCombineSlots();
        
        if (slotsToCombine != null && slotsToCombine.Count >= 2) {
            var start = slotsToCombine[0];
            var end = slotsToCombine[1];

            var mergeResult = MergeSlot(start, end);

            if (mergeResult == MergeResult.Merged) {
                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, GetSlotIdEvent(start));
                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, GetSlotIdEvent(end));
                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_MERGE_ANIM, GetSlotIdEvent(end));
            }
            else {
                Debug.LogError("unreachable code");
            }
        }
    }

    /// <summary>
    /// Auto-merge's buying step: buys the recommended skin silently, so no success tip appears, and
    /// refreshes the slot and purchase button only if it succeeded.
    /// </summary>
    public void StartQuickPurchase() {
        var currentSkinId = GetRecommendedPurchaseSkinId();
        var emptySlotId = PurchaseSkin(currentSkinId, false, true);

        if (emptySlotId > 0) {
            UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, GetSlotIdEvent(emptySlotId));
            UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_PURCHASE_BUTTON, null);
        }
    }

    /// <summary>
    /// Offline earnings. There are none without a recorded leave time or under 60 seconds away.
    /// Otherwise the base income is multiplied by a number of seconds that grows with diminishing
    /// rates per hour band (0.5, 0.4, 0.3, 0.2, 0.1, 0.1) and becomes a fixed value from 6 hours
    /// on. Example: 2.5 hours gives 3240 + 0.5 × OneHourSeconds × 0.3.
    /// </summary>
    public BigInteger CalculateOfflineCoins() {
        if (UnitySingleton<PlayerMan>.Instance.player.lastLeaveTime <= 0) {
            return 0;
        }

        var offlineMillis = UnitySingleton<Utils>.Instance.GetTotalMilliseconds(DateTime.Now) - UnitySingleton<PlayerMan>.Instance.player.lastLeaveTime;
        var offlineSeconds = offlineMillis / 1000;
        if (offlineSeconds < 60) {
            return 0;
        }

        var incomeCoins = GetBaseIncomeCoins();
        var hour = 1f * offlineSeconds / Constant.OneHourSeconds;

        double ratioInSec = 0;
        if (hour >= 6f) {
            ratioInSec = 5760.00048828125;
        }
        else if (hour >= 5f) {
            ratioInSec = 5400d + (hour - 5f) * Constant.OneHourSeconds * 0.1;
        }
        else if (hour >= 4f) {
            ratioInSec = 5040d + (hour - 4f) * Constant.OneHourSeconds * 0.1;
        }
        else if (hour >= 3f) {
            ratioInSec = 4320d + (hour - 3f) * Constant.OneHourSeconds * 0.2;
        }
        else if (hour >= 2f) {
            ratioInSec = 3240d + (hour - 2f) * Constant.OneHourSeconds * 0.3;
        }
        else if (hour >= 1f) {
            ratioInSec = 1800d + (hour - 1f) * Constant.OneHourSeconds * 0.4;
        }
        else { 
            ratioInSec = hour * Constant.OneHourSeconds * 0.5;
        }

        // The ratio is truncated to three decimals before the multiplication: a ratio of 1800.25
        // with income 10 gives 10 × 1800250 / 1000 = 18002.
        return incomeCoins * new BigInteger(ratioInSec * 1000) / 1000;
    }

    /// <summary>
    /// Shows the offline popup with the computed amount and resets the leave time, so the same
    /// absence is not paid twice. Returns whether anything was shown.
    /// </summary>
    public bool ShowOffline() {
        var offlineEarnings = CalculateOfflineCoins();

        if (offlineEarnings > 0) {
            OfflineCoinsComponent.CreateAndPop(offlineEarnings, null);
            UnitySingleton<PlayerMan>.Instance.ResetLastLeaveTime();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Configured skins with ids up to the highest unlocked one, in config order.
    /// </summary>
    public List<MergeSkinConfig> GetUnlockedSkinList() {
        var list = UnitySingleton<ConfigMan>.Instance.mergeSkinList;
        var result = new List<MergeSkinConfig>();

        var unlockedMaxSkinId = GetMergeStorageData().unlockedMaxSkinId;

        for (var i = 0; i < list.Count; i ++) {
            var skinConfig = list[i];
            if (skinConfig.id <= unlockedMaxSkinId) {
                result.Add(skinConfig);
            }
        }
        return result;
    }

    public int GetUnlockedMaxSkinId() {
        return GetMergeStorageData().unlockedMaxSkinId;
    }

    /// <summary>
    /// Offers a free skin four levels below the max with 40% chance, otherwise five below.
    /// </summary>
    public void SelectFreeSkinId() {
        if (UnityEngine.Random.Range(0, 100) < 40) {
            this.currentFreeSkinId = GetUnlockedMaxSkinId() - 4;
        }
        else {
            this.currentFreeSkinId = GetUnlockedMaxSkinId() - 5;
        }
    }

    public void ResetCurrentFreeSkinId() {
        this.currentFreeSkinId = -1;
    }

    /// <summary>
    /// Sets inMergeScene before running the deferred popups, so a popup requested while they run is
    /// shown at once rather than appended to the list being cleared.
    /// </summary>
    public void StartMerge() {
        ResumeAutoMergeAndDropStormBuf();

        inMergeScene = true;

        // 执行任何被刷新卡住的操作
        for (var i = 0; i < delayShowFuncs.Count; i ++) {
            delayShowFuncs[i]();
        }

        delayShowFuncs.Clear();
    }

    public void StopMerge() {
        StopAutoMergeAndDropStormBuf();

        inMergeScene = false;
    }

    /// <summary>
    /// Only the DropSpeedUp buff is paused; the stopped flag makes OnUpdateBufTime skip it, so it
    /// keeps its time while the player is away from the merge scene.
    /// </summary>
    public void StopAutoMergeAndDropStormBuf() {
        var shouldFlush = false;

        var dropSpeedData = GetBufData(BufType.DropSpeedUp);
        if (dropSpeedData.bufTime > 0) {
            dropSpeedData.stopped = true;
            shouldFlush = true;
        }

        if (shouldFlush) {
            FlushMergeStorageData();
        }
    }

    public void ResumeAutoMergeAndDropStormBuf() {
        var shouldFlush = false;

        var dropSpeedData = GetBufData(BufType.DropSpeedUp);
        if (dropSpeedData.stopped) {
            dropSpeedData.stopped = false;
            shouldFlush = true;
        }
        
        if (shouldFlush) {
            FlushMergeStorageData();
        }
    }

    /// <summary>
    /// Charges the time spent away against the 2X buff only. The result may go below zero, which
    /// GetBufLeftTime clamps to 0: 600 s left after 900 s away leaves -300, read as 0.
    /// </summary>
    public void Update2XBufTime() {
        var data = GetBufData(BufType.IncomeSpeedUp2X);
        if (data.bufTime > 0) {
            if (UnitySingleton<PlayerMan>.Instance.player.lastLeaveTime <= 0) {
                return;
            }

            int offTime = (int)((UnitySingleton<Utils>.Instance.GetCurrentTime() - UnitySingleton<PlayerMan>.Instance.player.lastLeaveTime) / 1000);
            data.bufTime -= offTime;
            FlushMergeStorageData();
        }
    }

    /// <summary>
    /// 判断区域是否已经没有空位置了
    /// </summary>
    public bool IsFullRegion() {
        if (GetEmptySlotId() > 0) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True whenever some pair of slots holds the same skin.
    /// </summary>
    public bool HasNeedMergedSlot() {
        var slots = GetNeedCombineSlots();
        if (slots != null && slots.Count >= 2) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows a buff reward about half the time. Within that, 40% picks a configured bonus (flag
    /// true) and the rest a random buff type with its usual duration (flag false), about 20% and
    /// 30% overall. Returns whether a popup was shown.
    /// </summary>
    public bool CheckAndShowBufBonus() {
        // 出现概率 50%
        if (UnityEngine.Random.Range(0, 100) < 50) {
            return false;
        }

        var bufBonusConfigs = UnitySingleton<ConfigMan>.Instance.bufBonusConfigs;
        
        // 0 - 40%
        if (UnityEngine.Random.Range(0, 100) < 40) {
            BufDetailComponent.CreateAndPopBufReward(bufBonusConfigs[UnityEngine.Random.Range(0, bufBonusConfigs.Count)], true, null);
        }
        // others
        else {
            var bufList = UnitySingleton<ConfigMan>.Instance.bufList;
            var randomBuf = bufList[UnityEngine.Random.Range(0, bufList.Count)];

            BufDetailComponent.CreateAndPopBufReward(new BufBonusConfig {
                type = randomBuf.type,
                timeSecond = randomBuf.timeSecond
            }, false, null);
        }

        return true;
    }
}
