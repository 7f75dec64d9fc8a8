/*
 * Keeps the single saved player record in memory and writes it back to PlayerPrefs as one JSON
 * string under a fixed key. InitData must run before the other methods, since they read or change
 * the player field it fills, either from storage or from PlayerInfo.CreateDefault. Most setters
 * change one field and then call FlushToStorage right away, so every save rewrites the whole
 * record. Currency changes also go to analytics and raise UpdateDiamonds or UpdateCoins events
 * through TTEventDispatcher. Skin trials are kept as expiry timestamps per item type, next to the
 * ownership map.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Entity;
using Newtonsoft.Json;
using UnityEngine;

public class PlayerMan : UnitySingleton<PlayerMan>
{
    /// <summary>
    /// The one PlayerPrefs key that holds the whole serialized record. If it changes, existing
    /// saves are no longer found and a default player is created.
    /// </summary>
    private static string PLAYER_KEY = "player_key";

    /// <summary>
    /// Guards InitData, so later calls keep the in-memory player instead of reloading it.
    /// </summary>
    bool inited = false;

    public PlayerInfo player;

    public void InitData()
    {
        if (inited)
        {
            return;
        }
        inited = true;

        // A missing key returns the given default. With no saved data, a fresh player is created
        // and its starting diamonds are logged as income.
        var content = PlayerPrefs.GetString(PLAYER_KEY, "");
        if (content.Equals(""))
        {
            player = PlayerInfo.CreateDefault();
            AnalyseManager.Instance.AddVirtualCurrency("init_player", player.diamonds);
        }
        else
        {
            player = JsonConvert.DeserializeObject<PlayerInfo>(content);
            PlayerInfo.FixPlayer(player);
        }
    }

    public void FlushToStorage()
    {
        // Serializes the whole record on every call. Reference loops in the object graph are
        // skipped rather than causing an error.
        PlayerPrefs.SetString(PLAYER_KEY, JsonConvert.SerializeObject(player, Formatting.None, new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        }));
    }

    public void RemoveAds()
    {
        player.removeAds = true;

        FlushToStorage();
    }

    public void SetRated()
    {
        player.rated = true;
        FlushToStorage();
    }

    public int GetLevel()
    {
        return player.level;
    }

    /// <summary>
    /// Only raises the stored level, so replaying an earlier level never lowers progress. For
    /// example, with level 7 stored, SetLevel(5) changes nothing and does not save.
    /// </summary>
    public void SetLevel(int level)
    {
        if (player.level < level)
        {
            player.level = level;

            FlushToStorage();
        }
    }

    public void AddInterstitialAdCount()
    {
        player.interstitialAdCount++;

        FlushToStorage();
    }

    public void AddRewardedAdCount()
    {
        player.rewardedAdCount++;

        FlushToStorage();
    }

    /// <summary>
    /// Positive amounts are logged as income under reason and play a sound and a short vibration.
    /// Negative amounts are logged as spending of buyItemCount buyItemName at a cost of -diamonds,
    /// and zero logs nothing. In every case the total is updated, saved and announced with the new
    /// total and the signed delta. Example: with 120 diamonds, AddDiamonds(-50, r, "skin", 1) logs
    /// 50 spent, stores 70 and dispatches (70, -50).
    /// </summary>
    public void AddDiamonds(int diamonds, string reason, string buyItemName = "", int buyItemCount = 0)
    {
        if (diamonds > 0)
        {
            // An empty reason still credits the diamonds, but it is logged as an error under a
            // generic label.
            if (reason != "")
            {
                
                AnalyseManager.Instance.AddVirtualCurrency(reason, diamonds);
            }
            else
            {
                AnalyseManager.Instance.AddVirtualCurrency("unkonw_reason", diamonds);
                Debug.LogError("error addDiamonds unknown reason:" + reason);
            }

            AudioPlayer.Instance.PlayEffectByKey("add_diamonds", false);
            AudioPlayer.Instance.VibrateShort();
        }
        else if(diamonds < 0)
        {
            // Spending without an item name and a positive count is still deducted, but it is
            // logged as an error with a count of zero.
            if (buyItemName.Length > 0 && buyItemCount > 0)
            {
                AnalyseManager.Instance.ConsumeVirtualCurrency(buyItemName, buyItemCount, -diamonds);
            }
            else
            {
                Debug.LogError("error addDiamonds unknown buyItemName:" + buyItemName + ",buyItemCount:" + buyItemCount);
                AnalyseManager.Instance.ConsumeVirtualCurrency("unknown_reason", 0, -diamonds);
            }
        }

        // The sum is stored as is, with no check that it stays at or above zero.
        player.diamonds += diamonds;

        FlushToStorage();

        DiamondsUpdate update = new DiamondsUpdate(player.diamonds, diamonds); ;
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent("UpdateDiamonds", update);
    }

    /// <summary>
    /// Coins are BigInteger and are read and written through GetCoins/SetCoins. The event carries
    /// the new total and the amount that was passed in.
    /// </summary>
    public void AddCoins(System.Numerics.BigInteger coins, string reason)
    {
        player.SetCoins(player.GetCoins() + coins);

        FlushToStorage();

        CoinsUpdate update = new CoinsUpdate(player.GetCoins(), coins);
        TTEventDispatcher.Instance.DispatchEvent("UpdateCoins", update);
    }

    public System.Numerics.BigInteger GetCoins()
    {
        return player.GetCoins();
    }

    public int GetDiamonds()
    {
        return player.diamonds;
    }

    /// <summary>
    /// Regular SKIN ids up to the merge storage's unlockedMaxSkinId count as owned without any map
    /// entry. Every other case needs a true entry in allSkinMap, and a missing type or id means not
    /// owned. Example: with unlockedMaxSkinId 6, HasSkin(4, SKIN) is true, while HasSkin(8, SKIN)
    /// depends on the map.
    /// </summary>
    public bool HasSkin(int id, ItemType itemType)
    {
        if (itemType == ItemType.SKIN)
        {
            if (id <= MergeMan.Instance.GetMergeStorageData().unlockedMaxSkinId)
            {
                return true;
            }
        }

        
        if (!player.allSkinMap.ContainsKey(itemType))
        {
            return false;
        }
        if (!player.allSkinMap[itemType].ContainsKey(id))
        {
            return false;
        }
        return player.allSkinMap[itemType][id];
    }

    /// <summary>
    /// Uses the dictionary indexer, so itemType must already have an entry.
    /// </summary>
    public int GetCurrentSkinId(ItemType itemType)
    {
        return player.currentSkinMap[itemType];
    }

    /// <summary>
    /// Choosing the id that is already current returns early, with no save and no event. Otherwise
    /// the change is saved. If notify is set, one event with no data is dispatched: UpdateEggSkin,
    /// UpdateWallSkin, or UpdateSkin for every other type.
    /// </summary>
    public void SetCurrentSkinId(int id, ItemType itemType, bool notify = true)
    {
        if (id == player.currentSkinMap[itemType])
        {
            return;
        }
        player.currentSkinMap[itemType] = id;

        FlushToStorage();

        if (notify)
        {
            string eventType = "UpdateSkin";
            if (itemType == ItemType.EGG_SKIN)
            {
                eventType = "UpdateEggSkin";
            }else if (itemType == ItemType.WALL_SKIN)
            {
                eventType = "UpdateWallSkin";
            }
            TTEventDispatcher.Instance.DispatchEvent(eventType, null);
        }
    }

    /// <summary>
    /// Needs an existing inner map for itemType. The tracked count is the number of entries for
    /// that type, which includes ids set back to false by RemoveClaimedSkin.
    /// </summary>
    public void SetClaimedSkin(int id, ItemType itemType)
    {
        player.allSkinMap[itemType][id] = true;

        Dictionary<string, string> map = new Dictionary<string, string>();
        map.Add("count", "" + player.allSkinMap[itemType].Count);
        AnalyseManager.Instance.TrackEvent("OwnedSkin" + GameMan.Instance.GetItemName(itemType), map);

        FlushToStorage();
    }

    public void RemoveClaimedSkin(int id, ItemType itemType)
    {
        // Marks the id as not owned but keeps its entry in the map.
        player.allSkinMap[itemType][id] = false;

        FlushToStorage();
    }

    public void SetGuided(bool guided)
    {
        // Skips the save when the flag is unchanged.
        if (guided == player.guided)
        {
            return;
        }
        player.guided = guided;
        FlushToStorage();
    }

    public void SetLastWheelTime(int wheelTime)
    {
        player.lastWheelTime = wheelTime;
        FlushToStorage();
    }

    public int GetLastWheelTime()
    {
        return player.lastWheelTime;
    }

    /// <summary>
    /// Counts whole days since createDt, starting at 1 on the day of registration; with times in
    /// milliseconds, 86400000 is one day. Example: created 36 hours ago gives 129600000 / 86400000
    /// = 1, plus 1, so day 2.
    /// </summary>
    public long GetRegisterDay()
    {
        return (Utils.Instance.GetTotalMilliseconds(DateTime.Now)- player.createDt) / 86400000L + 1;
    }

    public int CurrentDay()
    {
        return Utils.Instance.GetDayByTs(Utils.Instance.GetTotalMilliseconds(DateTime.Now));
    }

    /// <summary>
    /// Compares today's day number with lastLoginDay. The same day adds 0, the next day adds 1, a
    /// gap of two or more days restarts the count at 1, and a clock set backwards counts as the
    /// same day. Example: lastLoginDay 10 with 5 days stored gives 6 if today is 11, or 1 if today
    /// is 13. lastLoginDay is updated here but not saved, so the change lasts only if a later call
    /// flushes.
    /// </summary>
    public int CheckConsecutiveLoginDay() 
    {
        int today = CurrentDay();
        int delta = today - player.lastLoginDay;
        if (delta < 0) {
            Debug.LogError("consecutive login day error, today is smaller than lastLoginDay, maybe you have adjust the time.");
            delta = 0;
        }
        if (delta <= 1) {
            player.consecutiveLoginDays += delta;
        } else {
            player.consecutiveLoginDays = 1;
        }
        player.lastLoginDay = today;
        // Keeps the count at 1 or more, for example when the stored count is 0 and the login falls
        // on the same day.
        if (player.consecutiveLoginDays < 1) {
            player.consecutiveLoginDays = 1;
        }
        return player.consecutiveLoginDays;
    }

    public void SetLastClaimDailyBonusDay(int day)
    {
        player.lastClaimDailyBonusDay = day;
        FlushToStorage();
    }

    /// <summary>
    /// Starts a trial whose expiry is now plus 43200000 ms, which is 12 hours. Calling it again for
    /// the same skin restarts the 12 hours.
    /// </summary>
    public void SetSkinTime(ItemType itemType, int skinId)
    {
        if (!player.skinTimeMap.ContainsKey(itemType))
        {
            player.skinTimeMap[itemType] = new Dictionary<int, long>();
        }
        player.skinTimeMap[itemType][skinId] = Utils.Instance.GetTotalMilliseconds(DateTime.Now) + 43200000L;
        FlushToStorage();
    }

    /// <summary>
    /// Returns the stored expiry, or 0 if the skin never had a trial. For a new type an empty inner
    /// map is created, in memory only.
    /// </summary>
    public long GetSkinTime(ItemType itemType, int skinId)
    {
        if (!player.skinTimeMap.ContainsKey(itemType))
        {
            player.skinTimeMap[itemType] = new Dictionary<int, long>();
        }
        if (player.skinTimeMap[itemType].ContainsKey(skinId))
        {
            return player.skinTimeMap[itemType][skinId];
        }

        return 0;
    }

    /// <summary>
    /// True only while the stored expiry is still in the future. An expired entry stays in the map
    /// until ClearExperienceSkin removes it.
    /// </summary>
    public bool IsExperienceSkin(ItemType itemType, int skinId)
    {
        if (!player.skinTimeMap.ContainsKey(itemType))
        {
            player.skinTimeMap[itemType] = new Dictionary<int, long>();
        }
        if (player.skinTimeMap[itemType].ContainsKey(skinId))
        {
           long value = player.skinTimeMap[itemType][skinId] - Utils.Instance.GetTotalMilliseconds(DateTime.Now);
            if ( value> 0 )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the trial entry and then marks the skin as not owned. A caller that keeps the skin
    /// must call SetClaimedSkin afterwards, as PopupMan's expiry dialog does.
    /// </summary>
    public void ClearExperienceSkin(ItemType itemType, int skinId)
    {
        if (!player.skinTimeMap.ContainsKey(itemType))
        {
            player.skinTimeMap[itemType] = new Dictionary<int, long>();
        }
        player.skinTimeMap[itemType].Remove(skinId);

        //体验的皮肤到期，取消解锁
        RemoveClaimedSkin(skinId, itemType);
    }

    public void AddCurrentKeyCount()
    {
        player.currentKeyCount++;
        FlushToStorage();
    }

    public void SetCurrentKeyCount(int count)
    {
        player.currentKeyCount = count;
        FlushToStorage();
    }

    public void ReduceCurrentKeyCount()
    {
        // Decrements with no lower bound.
        player.currentKeyCount--;
        FlushToStorage();
    }

    public void AddDiePosition(Vector3 pos)
    {
        // Skips positions already in the list, but saves either way.
        if (!player.dieList.Contains(pos))
        {
            player.dieList.Add(pos);
        }

        FlushToStorage();
    }

    public void ClearDiePosition()
    {
        player.dieList.Clear();

        FlushToStorage();
    }

    public void AddKeyCollectedLevel(int level)
    {
        // Changes memory only; the flag is written out by the next flush from another method.
        player.keyCollectedMap[level] = true;
    }

    public bool IsKeyCollected(int level)
    {
        // A level with no entry counts as not collected.
        return player.keyCollectedMap.ContainsKey(level) && player.keyCollectedMap[level];
    }

    public void UpdateLastLeaveTime()
    {
        player.lastLeaveTime = Utils.Instance.GetCurrentTime();
        FlushToStorage();
    }

    public void ResetLastLeaveTime()
    {
        player.lastLeaveTime = 0;
        FlushToStorage();
    }

    public void SaveGuideCourse(GuideStep guideCourse)
    {
        // Each guide step is recorded once; a repeat neither adds nor saves.
        if (!player.guideCourseArray.Contains(guideCourse))
        {
            player.guideCourseArray.Add(guideCourse);
            FlushToStorage();
        }
    }

    public void AddTotalMergeCount()
    {
        player.totalMergeCount++;
        FlushToStorage();
    }

    public void AddTotalUpgradeSkinCount()
    {
        player.totalUpgradeCount++;
        FlushToStorage();
    }
}
