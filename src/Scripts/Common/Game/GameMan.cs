/*
 * Coordinates the game flow as a singleton. The scene's GameView registers itself through
 * InitGameView, and many calls here simply forward to it. Win, fail, refresh and skip events
 * update session counters, send LevelPass/LevelFail analytics and move the player's level forward
 * through PlayerMan. The level stops rising at Constant.MaxLevel + 1, which CheckAndEnterGameScene
 * reads as all levels passed and announces once before loading GameScene. It also makes random
 * picks: unowned skins, weighted multipliers, mystery-box reward lists and draws from boxConfigs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using I2.Loc;

public class GameMan: UnitySingleton<GameMan>
{
    /// <summary>
    /// Set by InitGameView; the forwarding methods (GetBirdPosition, OnEnterEnd, RemoveEgg,
    /// DestroyWall and others) need it assigned first.
    /// </summary>
    public GameView gameView;
    /// <summary>
    /// Group indices marked as movable; an index never passed to SetMoveGroup reads as not movable,
    /// and ClearMoveMap resets every group.
    /// </summary>
    public Dictionary<int, bool> moveMap = new Dictionary<int, bool>();
    private ItemType lastItemType;
    /// <summary>
    /// Wins counted since this instance was created; ShowRate and ShowNotification read it.
    /// </summary>
    private int successCount;
    /// <summary>
    /// Consecutive failures: OnGameEnd and OnGameRefresh raise it, and OnGameWin and SkipLevel
    /// reset it to zero.
    /// </summary>
    private int failedCount;
    private bool isFirstEnter = true;
    public bool firstEnter = true;
    public int perfectCount = 0;
    /// <summary>
    /// Set once the all-completed notice has been shown, so later CheckAndEnterGameScene calls load
    /// the scene directly.
    /// </summary>
    public bool poppedAllPassed = false;
    bool rated = false;
    // game status
    public bool gaming = false;

    //获取到的盲盒数据
    public List<BoxConfig> boxConfigs = null;
    /// <summary>
    /// Count of opened boxes; while it is below 6, RandomBox lowers the chance of drawing index 0.
    /// </summary>
    public int unlockBoxCount = 0;

    public int level;

    public void InitGameView(GameView view)
    {
        this.gameView = view;
    }

    public void SetMoveGroup(int index)
    {
        this.moveMap[index] = true;
    }

    public bool CanMoveByGroup(int index)
    {
        return this.moveMap.ContainsKey(index) && this.moveMap[index];
    }

    public void ClearMoveMap()
    {
        this.moveMap.Clear();
    }

    public Vector3 GetBirdPosition()
    {
        return gameView.GetBirdPosition();
    }

    public void OnGameStart()
    {
        // OnGameWin sets guided to true, so the newbie popup keeps appearing until the first win.
        if (!UnitySingleton<PlayerMan>.Instance.player.guided)
        {
            NewbieComponent.CreateAndPop();
        }
    }

    public int GetFailCount()
    {
        return failedCount;
    }

    public void OnGameEnd()
    {
        UnitySingleton<PopupMan>.Instance.AddResultCount();
        failedCount++;
        var results = new Dictionary<string, string>();
        results.Add("level", $"{UnitySingleton<PlayerMan>.Instance.GetLevel()}");
        UnitySingleton<AnalyseManager>.Instance.TrackEvent("LevelFail", results);
    }

    public void OnEnterEnd()
    {
        gameView.OnEnterEnd();
    }

    public void OnEnterSuccess()
    {
        gameView.OnEnterSuccess();
    }

    public void RemoveEgg(GameObject egg)
    {
        gameView.RemoveEgg(egg);
    }

    public void OnGameRefresh()
    {
        failedCount++;
    }

    public void OnGameWin()
    {
        UnitySingleton<PlayerMan>.Instance.ClearDiePosition();
        UnitySingleton<PopupMan>.Instance.AddResultCount();

        int level = UnitySingleton<PlayerMan>.Instance.GetLevel();
        UnitySingleton<PlayerMan>.Instance.SetGuided(true);
        {
            var results = new Dictionary<string, string>();
            results.Add("level", $"{level}");
            UnitySingleton<AnalyseManager>.Instance.TrackEvent("LevelPass", results);
        }
        successCount++;
        failedCount = 0;
        // At level == MaxLevel the player moves to MaxLevel + 1, the value CheckAndEnterGameScene
        // treats as every level passed; past that the level no longer rises.
        if (level <= Constant.MaxLevel)
            UnitySingleton<PlayerMan>.Instance.SetLevel(level + 1);
    }

    public LevelConfig GetLevelConfig()
    {
        return UnitySingleton<ConfigMan>.Instance.GetLevelConfig(UnitySingleton<PlayerMan>.Instance.GetLevel());
    }

    //随机获得一个未解锁的皮肤
    public SkinConfig GetRandomSkinCfg(List<SkinConfig> skinList, ItemType itemType)
    {
        // Picks uniformly among entries the player doesn't own; returns null when every entry is
        // owned or the list is empty.
        List<SkinConfig> lockedSkins = new List<SkinConfig>();
        for (int i = 0; i < skinList.Count; i++)
        {
            SkinConfig item = skinList[i];
            if (!UnitySingleton<PlayerMan>.Instance.HasSkin(item.id, itemType))
            {
                lockedSkins.Add(item);
            }
        }
        if (lockedSkins.Count <= 0)
            return null;
        else
        {
            int random = UnityEngine.Random.Range(0, lockedSkins.Count);
            return lockedSkins[random];
        }
    }

    //皮肤是否全部解锁完成
    public bool IsSkinAllUnlocked(List<SkinConfig> skinList, ItemType itemType)
    {
        for (int i = 0; i < skinList.Count; i++)
        {
            SkinConfig item = skinList[i];
            if (!UnitySingleton<PlayerMan>.Instance.HasSkin(item.id, itemType))
            {
                return false;
            }
        }
        return true;
    }

    public void CheckAndEnterGameScene()
    {
        if (poppedAllPassed){
            SceneManager.LoadScene("GameScene");
            return;
        }
        int level = UnitySingleton<PlayerMan>.Instance.GetLevel();
        // poppedAllPassed is set before the popup so the notice appears at most once; the scene
        // loads only from the confirm callback.
        if (level > Constant.MaxLevel)
        {
            poppedAllPassed = true;
            NoticeComponent.CreateAndPopYes(LocalizationManager.GetTranslation("all_completed"), () =>
            {
                SceneManager.LoadScene("GameScene");
            } , LocalizationManager.GetTranslation("continue_title"));
        }
        else
        {
            SceneManager.LoadScene("GameScene");
        }
    }

    public void ShowRate()
    {
        if (rated)
            return;
        // Fires at the first win count that is a positive multiple of 3 (e.g. the 3rd win); after
        // that, rated blocks every later request.
        if (successCount > 0 && successCount % 3 == 0)
        {
            rated = true;
            UnitySingleton<RateManager>.Instance.LaunchAppReview();
        }
    }

    public void ShowNotification()
    {
        // Registers only when the win count is exactly 2.
        if (successCount == 2)
        {
            UnitySingleton<NotificationManager>.Instance.RegisterNotification();
        }
    }

    public bool CanShowSkinReminder()
	{
        // True when the player has at least the first RandomUnlockDiamonds price and at least one
        // bird skin or egg skin is still locked.
        return UnitySingleton<PlayerMan>.Instance.GetDiamonds() >= Constant.RandomUnlockDiamonds[0] && (!IsSkinAllUnlocked(ConfigMan.Instance.skinConfigs, ItemType.SKIN) || !IsSkinAllUnlocked(ConfigMan.Instance.eggConfigs, ItemType.EGG_SKIN));
	}

    public void SkipLevel()
    {
        failedCount = 0;
        UnitySingleton<PlayerMan>.Instance.ClearDiePosition();
        int level = UnitySingleton<PlayerMan>.Instance.GetLevel();
        if (level <= Constant.MaxLevel)
        {
            // Uses the same cap as OnGameWin; CheckAndEnterGameScene then either reloads the scene
            // or shows the all-completed notice.
            UnitySingleton<PlayerMan>.Instance.SetLevel(UnitySingleton<PlayerMan>.Instance.GetLevel() + 1);
        }
        CheckAndEnterGameScene();
    }

    public void AddPerfectCount(int num)
    {
        gameView.AddPerfectCount(num);
    }

    public void DestroyWall(GameObject wall, string tag)
    {
        gameView.DestroyWall(wall, tag);
    }
    
    public void CollectKey(GameObject obj)
    {
        gameView.CollectKey(obj);
    }

    /// <summary>
    /// Each row of possibilityCfg is {min, max, weight}. A roll in 0..99 walks the cumulative
    /// weights to choose a row, then a value in min..max inclusive is returned (end + 1 because the
    /// int Random.Range excludes its upper bound). Example: rows {1,2,50} and {3,5,50} with roll
    /// 70: 0+50 &gt; 70 fails, preNum becomes 50, 50+50 &gt; 70 picks row 2, giving 3, 4 or 5. If
    /// the weights sum below 100 and the roll passes them all, row 0's range is used.
    /// </summary>
    public int GetRandomCfg(int[,] possibilityCfg)
    {
        int random = UnityEngine.Random.Range(0, 100);
        int preNum = 0;
        int start = possibilityCfg[0, 0];
        int end = possibilityCfg[0, 1];
        for (int i = 0, len = possibilityCfg.GetLength(0); i < len; i++)
        {
            if ((preNum + possibilityCfg[i, 2]) > random)
            {
                start = possibilityCfg[i, 0];
                end = possibilityCfg[i, 1];
                break;
            }
            else
            {
                preNum += possibilityCfg[i, 2];
            }
        }
        return UnityEngine.Random.Range(start, end + 1);
    }

    public int GetPassWinMulti()
    {
        return GetRandomCfg(Constant.MultiClaimPossibility);
    }

    public int GetDiamondsMulti()
    {
        return GetRandomCfg(Constant.MultiDiamondsPossibility);
    }

    /// <summary>
    /// Stored last wheel time plus FreeWheelHours × OneHourSeconds, minus the current
    /// GetTotalMilliseconds value; the result stays positive while that computed deadline is still
    /// ahead.
    /// </summary>
    public long GetWheelLeftTime()
    {
        return UnitySingleton<PlayerMan>.Instance.GetLastWheelTime() + Constant.FreeWheelHours*Constant.OneHourSeconds - UnitySingleton<Utils>.Instance.GetTotalMilliseconds(DateTime.Now);
    }
    public SkinConfig GetRandomSkin(SkinType skinType, ItemType itemType)
    {
        // Same selection as GetRandomSkinCfg, but ConfigMan supplies the candidates by skin type
        // and item type.
        List<SkinConfig> skinList = UnitySingleton<ConfigMan>.Instance.GetSkinListByType(skinType, itemType);
        List<SkinConfig> lockedSkins = new List<SkinConfig>();
        for (int i = 0; i < skinList.Count; i++)
        {
            SkinConfig item = skinList[i];
            if (!UnitySingleton<PlayerMan>.Instance.HasSkin(item.id,itemType))
            {
                lockedSkins.Add(item);
            }
        }

        if (lockedSkins.Count <= 0)
            return null;
        else
        {
            int random = UnityEngine.Random.Range(0, lockedSkins.Count);
            return lockedSkins[random];
        }
    }

    /// <summary>
    /// Builds nine rewards: one from boxReward1, then the first two of boxReward2 and the first six
    /// of boxReward3 after each is shuffled. Those two lists need at least 2 and 6 entries, or
    /// indexing throws.
    /// </summary>
    public List<BoxConfig> GetBoxRewards()
    {
        BoxRewardConfig cfg = UnitySingleton<ConfigMan>.Instance.boxRewardConfig;
        List<BoxConfig> boxReward1 = cfg.boxReward1;
        List<BoxConfig> boxReward2 = cfg.boxReward2;
        List<BoxConfig> boxReward3 = cfg.boxReward3;
        List<BoxConfig> list = new List<BoxConfig>();
        //random
        BoxConfig boxReward1Item = boxReward1[UnityEngine.Random.Range(0, boxReward1.Count)];

        switch (boxReward1Item.type)
        {
            case ItemType.EGG_SKIN:
                // When no unowned egg skin is left, this switches to boxReward1[0] and tries a
                // wall skin; the WALL_SKIN case mirrors it with boxReward1[1] and an egg skin.
                boxReward1Item.skinConfig = GetRandomSkin(SkinType.Box, ItemType.EGG_SKIN);
                if (boxReward1Item.skinConfig == null)
                {
                    boxReward1Item = boxReward1[0];
                    boxReward1Item.skinConfig = GetRandomSkin(SkinType.Box, ItemType.WALL_SKIN);
                }
                break;
            case ItemType.WALL_SKIN:
                boxReward1Item.skinConfig = GetRandomSkin(SkinType.Box, ItemType.WALL_SKIN);
                if (boxReward1Item.skinConfig == null)
                {
                    boxReward1Item = boxReward1[1];
                    boxReward1Item.skinConfig = GetRandomSkin(SkinType.Box, ItemType.EGG_SKIN);
                }
                break;
            default:
                {
                    Debug.Log("error:reward type:" + boxReward1Item.type);
                }
                break;
        }
        // If no skin was assigned (every candidate owned, or a type that is neither skin kind and
        // carries none), the slot becomes 50 diamonds.
        if (boxReward1Item.skinConfig == null)
        {
            boxReward1Item = new BoxConfig();
            boxReward1Item.type = ItemType.DIAMOND;
            boxReward1Item.count = 50;
        }
        list.Add(boxReward1Item);
        //shuffle
        UnitySingleton<Utils>.Instance.Shuffle(boxReward2);
        //get first two items,in the list
        for (int i = 0; i < 2; i++)
        {
            list.Add(boxReward2[i]);
        }

        //shuffle
        UnitySingleton<Utils>.Instance.Shuffle(boxReward3);
        //get first 6 items,in the list
        for (int i = 0; i < 6; i++)
        {
            list.Add(boxReward3[i]);
        }
        return list;
    }

    /// <summary>
    /// Draws without replacement: the chosen entry is removed from boxConfigs, so each call shrinks
    /// the list, and an empty or null list makes the lookup throw. Index 0 gets one re-roll while
    /// fewer than 3 boxes are opened, and a 50% chance of a re-roll from 3 to 5 opened; the re-roll
    /// can still land on 0.
    /// </summary>
    public BoxConfig RandomBox()
    {
        var boxes = boxConfigs;
        int openedCount = unlockBoxCount;
        int idx = UnityEngine.Random.Range(0, boxes.Count);
        if (openedCount < 3 && idx == 0)
        {
            idx = UnityEngine.Random.Range(0, boxes.Count);
        }
        else if (openedCount < 6 && idx == 0 && UnityEngine.Random.Range(0, 100) < 50)
        {
            idx = UnityEngine.Random.Range(0, boxes.Count);
        }
        var boxCfg = boxes[idx];
        boxes.Remove(boxCfg);
        return boxCfg;
    }
	/// <summary>
	/// Unlisted types yield "None", whereas GetItemAtlasName falls back to the bird atlas.
	/// </summary>
	public string GetItemName(ItemType type)
	{
        switch (type)
        {
            case ItemType.SKIN:
                return "Bird";
            case ItemType.EGG_SKIN:
                return "Egg";
            case ItemType.WALL_SKIN:
                return "Wall";
            default:
                return "None";
        }
    }

    public string GetItemAtlasName(ItemType type)
    {
        switch (type)
        {
            case ItemType.SKIN:
                return "SkinsUI";
            case ItemType.EGG_SKIN:
                return "EggsUI";
            case ItemType.WALL_SKIN:
                return "WallsUI";
            default:
                return "SkinsUI";
        }
    }
}
