/*
 * Holds the game's static configuration. Plain data classes are filled from JSON text assets under
 * Resources, and the ConfigMan singleton keeps one list per file. Reload must run before any
 * lookup, because every getter indexes or scans those lists, and CalculateRealCoins derives the
 * BigInteger coin values from the merge skin list. The box, daily bonus and wheel entries each
 * turn themselves into an ItemConfig, which picks a sprite atlas by item type. LevelConfig turns
 * its raw integer rows into cached GridConfig rectangles and merges touching wall rectangles.
 * RequestServerCfg separately fetches a small JSON object over HTTP and overrides the ad interval
 * and popup limit.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Numerics;

/// <summary>
/// One rectangle of a level, built by LevelConfig from a five-integer row [x, y, width, height,
/// color]. It covers x through x + width − 1 and y through y + height − 1, which is how
/// CheckNeighbourAndMerge tests adjacency.
/// </summary>
public class GridConfig {
    public int x;
    public int y;
    public int width;
    public int height;
    public int color;
}
/// <summary>
/// Shape of the HTTP response parsed by RequestServerCfg with JsonUtility. A missing key reads as
/// 0, and zero values leave the current setting unchanged.
/// </summary>
public class ServerCfg {
    public int interval;
    public int maxPopCount;
    public int mergeInterval;
}
public class CardConfig {
    public int id;
    public int start;
    public int end;
    public int count;
}

public class BoxConfig {
    public int count;
    public ItemType type;
    public SkinConfig skinConfig;
    public bool experienceSkin;

    /// <summary>
    /// Skin, egg and wall types copy the image name from skinConfig, so those entries need a
    /// non-null skinConfig. Diamonds and coins get fixed UI sprite names, and any other type leaves
    /// image null. Unlike the daily bonus and wheel versions, skinConfig itself is not passed on to
    /// the item.
    /// </summary>
    public ItemConfig CreateItemCfg()
    {
        ItemConfig itemConfig = new ItemConfig();
        itemConfig.count = count;
        itemConfig.type = type;
        itemConfig.experienceSkin = experienceSkin;
        switch (type)
        {
            case ItemType.SKIN:
                {
                    itemConfig.image = skinConfig.image;
                }
                break;
            case ItemType.EGG_SKIN:
                {
                    itemConfig.image = skinConfig.image;
                }
                break;
            case ItemType.WALL_SKIN:
                {
                    itemConfig.image = skinConfig.image;
                }
                break;
            case ItemType.DIAMOND:
                {
                    itemConfig.image = "diamond_2";
                }
                break;
            case ItemType.COINS:
                {
                    itemConfig.image = "icon_coin_2";
                }
                break;
        }
        return itemConfig;
    }
}

/// <summary>
/// Three separate reward pools read from one JSON object.
/// </summary>
public class BoxRewardConfig {
    public List<BoxConfig> boxReward1;
    public List<BoxConfig> boxReward2;
    public List<BoxConfig> boxReward3;
}

public class SkinConfig
{
    public int id;
    public String image;
    public SkinType type;
    public String name;
    public String enName = "";

    public String GetName() {
        return name;
    }
}

public class DailyBonusConfig {
    public int id;
    public ItemType type;
    public int count;
    public int extra;
    public string image;
    public bool experienceSkin;
    public SkinConfig skinConfig;

    /// <summary>
    /// Skin images are built from a prefix plus extra, so for skin types extra holds the skin
    /// number. For example, extra 3 yields "skin_3" for SKIN, "egg_3" for EGG_SKIN and "road_3" for
    /// WALL_SKIN. Diamonds and coins keep the configured image, and other types leave image null.
    /// </summary>
    public ItemConfig CreateItemCfg()
    {
        ItemConfig itemConfig = new ItemConfig();
        itemConfig.count = count;
        itemConfig.type = type;
        itemConfig.skinConfig = this.skinConfig;
        itemConfig.experienceSkin = experienceSkin;
        switch (type)
        {
            case ItemType.SKIN:
                {
                    itemConfig.image = "skin_" + extra;
                }
                break;
            case ItemType.EGG_SKIN:
                {
                    itemConfig.image = "egg_" + extra;
                }
                break;
            case ItemType.WALL_SKIN:
                {
                    itemConfig.image = "road_" + extra;
                }
                break;
            case ItemType.DIAMOND:
                {
                    itemConfig.image = image;
                }
                break;
            case ItemType.COINS:
                {
                    itemConfig.image = image;
                }
                break;
        }
        return itemConfig;
    }
}

public class ItemConfig {
    public ItemType type;
    /// <summary>
    /// A BigInteger, so coin rewards derived from MergeSkinConfig's real values are not bounded by
    /// long.
    /// </summary>
    public BigInteger count;
    public string image;
    public SkinConfig skinConfig;
    public MergeSkinConfig mergeSkinConfig;
    public bool experienceSkin;

    /// <summary>
    /// Loads the atlas through Resources on every call and looks the sprite up by image, so image
    /// must name a sprite inside that atlas. Skins, eggs and walls each have their own atlas;
    /// diamonds, coins and boxes share "UI"; any other type returns null.
    /// </summary>
    public Sprite GetSprite() {
        switch (type) {
            case ItemType.SKIN:
                {
                  return  Resources.Load<UnityEngine.U2D.SpriteAtlas>("SkinsUI").GetSprite(image);
                }
            case ItemType.EGG_SKIN:
                {
                    return Resources.Load<UnityEngine.U2D.SpriteAtlas>("EggsUI").GetSprite(image);
                }
            case ItemType.WALL_SKIN:
                {
                    return Resources.Load<UnityEngine.U2D.SpriteAtlas>("WallsUI").GetSprite(image);
                }
            case ItemType.DIAMOND:
                {
                    return Resources.Load<UnityEngine.U2D.SpriteAtlas>("UI").GetSprite(image);
                }
            case ItemType.COINS:
                {
                    return Resources.Load<UnityEngine.U2D.SpriteAtlas>("UI").GetSprite(image);
                }
            case ItemType.BOX:
                {
                    return Resources.Load<UnityEngine.U2D.SpriteAtlas>("UI").GetSprite(image);
                }
            default:
                {
                    return null;
                }
        }
    }
}

/// <summary>
/// One wheel slot. WheelComponent uses id as the 1-based slot position and probability as a
/// percentage weight out of 100. It reads extra["skinIdOffset"] for skin slots and
/// extra["timeInSecond"] for coin slots.
/// </summary>
public class WheelConfig {
    public int id;
    public ItemType type;
    public BigInteger count;
    public string image;
    public int probability;
    public bool experienceSkin;
    public Dictionary<string, int> extra;
    public SkinConfig skinConfig;

    /// <summary>
    /// Works like BoxConfig.CreateItemCfg but also handles BOX, which keeps the configured image.
    /// For skin types, skinConfig must already be set; WheelComponent.RefreshWheel fills it before
    /// the spin.
    /// </summary>
    public ItemConfig CreateItemCfg()
    {
        ItemConfig itemConfig = new ItemConfig();
        itemConfig.count = count;
        itemConfig.type = type;
        itemConfig.skinConfig = this.skinConfig;
        itemConfig.experienceSkin = experienceSkin;
        switch (type)
        {
            case ItemType.SKIN:
                {
                    itemConfig.image = skinConfig.image;
                }
                break;
            case ItemType.EGG_SKIN:
                {
                    itemConfig.image = skinConfig.image;
                }
                break;
            case ItemType.WALL_SKIN:
                {
                    itemConfig.image = skinConfig.image;
                }
                break;
            case ItemType.DIAMOND:
                {
                    itemConfig.image = "diamond_2";
                }
                break;
            case ItemType.COINS:
                {
                    itemConfig.image = "icon_coin_2";
                }
                break;
            case ItemType.BOX:
                {
                    itemConfig.image = image;
                }
                break;
        }
        return itemConfig;
    }
}

[System.Serializable]
public class LevelConfig {
    public int id;
    public float b;
    public float starTime;
    public int pixelWidth;
    public int pixelHeight;
    public int width;
    public int height;
    /// <summary>
    /// Each inner list is one rectangle as [x, y, width, height, color]. Rows with fewer than five
    /// values make the grid getters throw.
    /// </summary>
    public List<List<int>> bricks;
    public List<List<int>> obstacles;
    /// <summary>
    /// These are not public, so the JSON load leaves them null; they serve as caches that the
    /// getters fill on their first call.
    /// </summary>
    List<GridConfig> gridConfigs;
    List<GridConfig> wallGridConfigs;

    public float getItemProbability() {
        return b;
    }

    /// <summary>
    /// Built once and cached, so later changes to bricks are not reflected.
    /// </summary>
    public List<GridConfig> GetGridConfigs() {
        if(gridConfigs != null) {
            return gridConfigs;
        }
        gridConfigs = new List<GridConfig>();
        for(int i = 0; i < bricks.Count; i ++) {
            List<int> gridParams = bricks[i];
            GridConfig grid = new GridConfig();
            grid.x = gridParams[0];
            grid.y = gridParams[1];
            grid.width = gridParams[2];
            grid.height = gridParams[3];
            grid.color = gridParams[4];
            gridConfigs.Add(grid);
        }
        return gridConfigs;
    }

    public List<GridConfig> GetWallGridConfigs() {
        if (wallGridConfigs != null) {
            return wallGridConfigs;
        }
        wallGridConfigs = new List<GridConfig>();
        for (int i = 0; i < obstacles.Count; i++)
        {
            List<int> gridParams = obstacles[i];
            GridConfig grid = new GridConfig();
            grid.x = gridParams[0];
            grid.y = gridParams[1];
            grid.width = gridParams[2];
            grid.height = gridParams[3];
            grid.color = gridParams[4];
            wallGridConfigs.Add(grid);
        }
        // Repeatedly merges any pair of touching wall rectangles until a full pass finds none.
        // After each merge the list has changed, so both loops break and the scan restarts from
        // the first entry. Every merge removes two entries and adds one, so there are at most
        // count − 1 merges. Merged rectangles are appended at the end and keep color 0, because
        // CheckNeighbourAndMerge never sets color.
        bool dirty = true;
        while (dirty) {
            dirty = false;
            for (int i = 0; i < wallGridConfigs.Count; i++) {
                GridConfig gridA = wallGridConfigs[i];
                for (int j = 0; j < wallGridConfigs.Count; j++) {
                    GridConfig gridB = wallGridConfigs[j];
                    // Reference comparison, so a rectangle is never paired with itself.
                    if(gridA != gridB) {
                        GridConfig newGrid = CheckNeighbourAndMerge(gridA, gridB);
                        if (newGrid != null) {
                            dirty = true;
                            wallGridConfigs.Remove(gridA);
                            wallGridConfigs.Remove(gridB);
                            wallGridConfigs.Add(newGrid);
                            break;
                        }
                    }
                }
                if (dirty)
                {
                    break;
                }
            }
        }
        return wallGridConfigs;
    }

    /// <summary>
    /// Returns the union of two rectangles that share a full edge, or null. Joins along x need
    /// equal y and height; joins along y need equal x and width. B's side is tried in order:
    /// smaller x, larger x, smaller y, larger y. Example: B at x 2 with width 3 covers columns 2 to
    /// 4, and A is at x 5 with width 4. Since 5 − 1 equals 2 + 3 − 1, the result is x 2, width 7,
    /// with the shared y and height.
    /// </summary>
    private GridConfig CheckNeighbourAndMerge(GridConfig gridA, GridConfig gridB) {
        GridConfig newGridConfig = new GridConfig();
        //左边展开
        bool hasChange = false;
        if ((gridA.x - 1) == gridB.x + gridB.width - 1 && gridA.y == gridB.y && gridA.height == gridB.height) {
            //B全部在A左边
            newGridConfig.x = gridB.x;
            newGridConfig.y = gridB.y;
            newGridConfig.width = gridA.width + gridB.width;
            newGridConfig.height = gridA.height;
            hasChange = true;
        }
        //右边展开
        else if (gridA.x + gridA.width == gridB.x && gridA.y == gridB.y && gridA.height == gridB.height)
        {
            //B全部在A右边
            newGridConfig.x = gridA.x;
            newGridConfig.y = gridA.y;
            newGridConfig.width = gridA.width + gridB.width;
            newGridConfig.height = gridA.height;
            hasChange = true;
        }
        //上边展开
        else if ((gridA.y - 1) == gridB.y + gridB.height - 1 && gridA.x == gridB.x && gridA.width == gridB.width) {
            //B全部在A上边
            newGridConfig.x = gridB.x;
            newGridConfig.y = gridB.y;
            newGridConfig.width = gridA.width;
            newGridConfig.height = gridA.height + gridB.height;
            hasChange = true;
        }
        //下边展开
        else if (gridA.y + gridA.height == gridB.y && gridA.x == gridB.x && gridA.width == gridB.width)
        {
            //B全部在A下边
            newGridConfig.x = gridA.x;
            newGridConfig.y = gridA.y;
            newGridConfig.width = gridA.width;
            newGridConfig.height = gridA.height + gridB.height;
            hasChange = true;
        }
        if (hasChange) {
            return newGridConfig;
        }
        return null;
    }
}
public class BufConfig
{
    public int id;
    public BufType type;
    public int diamonds;
    public int timeSecond;
    public string image = "";
    public string name = "";
    public string nameKey = "";
    public string descKey = "";
}

/// <summary>
/// Coin amounts are stored in the JSON as a number (initCoins, incomeCoins) plus a unit exponent.
/// ConfigMan.CalculateRealCoins overwrites the BigInteger real values from them.
/// </summary>
public class MergeSkinConfig {
    public int id;
    public string name = "";
    public string enName = "";
    public string image = "";
    public int initCoins;
    public BigInteger realIncomeCoins = 0;
    public float incomeCoins;
    public BigInteger realInitCoins = 0;
    public double purchaseRatio;
    public int initCoinsUnit;
    public int incomeCoinsUnit;
    public int buyLevel;
    public int dropLevel;
    public int diamonds;
    public bool unlockSlot;
    public float invincibleTime;
    public BigInteger GetRealIncomeCoins() {
        return realIncomeCoins;
    }

    public BigInteger GetRealInitCoins() {
        return realInitCoins;
    }

    public string GetName() {
        return name;
    }
}

public class SlotConfig
{
    public int id;
    public int slotCount;
    /// <summary>
    /// Initialized here, so a JSON entry without posList still yields an empty list.
    /// </summary>
    public List<List<float>> posList = new List<List<float>>();
}

public class BufBonusConfig {
    public BufType type;
    public int timeSecond;
}

public class ConfigMan : UnitySingleton<ConfigMan> {
    /// <summary>
    /// Resources paths without a file extension, as Resources.Load expects.
    /// </summary>
    public static string LEVEL_CONFIG = "Config/LevelConfigs";
    public static string DAILY_BONUS_CONFIGS = "Config/DailyBonusConfigs";
    public static string DAILY_BONUS2_CONFIGS = "Config/DailyBonus2Configs";
    public static string WHEEL_CONFIGS = "Config/WheelConfigs";
    public static string CARD_CONFIGS = "Config/CardConfigs";
    public static string BOX_CONFIGS = "Config/BoxConfigs";
    public static string EGG_CONFIGS = "Config/EggConfigs";
    public static string BUF_CONFIGS = "Config/BufConfigs";
    public static string MERGE_CONFIGS = "Config/MergeConfigs";
    public static string SLOT_CONFIGS = "Config/SlotConfigs";
    public static string BUF_BONUS_CONFIGS = "Config/BufBonusConfigs";
    public static string MERGE_WHEEL_CONFIGS = "Config/MergeWheelConfigs";
    public static string WALL_CONFIGS = "Config/WallConfigs";

    public List<LevelConfig> levelConfigs;
    public List<DailyBonusConfig> dailyBonusList;
    public List<WheelConfig> wheelConfigList;
    public List<CardConfig> cardConfigList;
    public BoxRewardConfig boxRewardConfig;
    public List<SkinConfig> eggConfigs;
    public List<DailyBonusConfig> dailyBonus2List;
    public List<BufConfig> bufList;
    public List<MergeSkinConfig> mergeSkinList;
    public List<SkinConfig> skinConfigs;
    public List<SlotConfig> slotList;
    public List<BufBonusConfig> bufBonusConfigs;
    public List<WheelConfig> mergeWheelConfigList;
    public List<SkinConfig> wallConfigs;

    /// <summary>
    /// Replaces every field with a freshly deserialized object, so objects handed out before a
    /// reload keep the old data. skinConfigs and mergeSkinList are both read from MERGE_CONFIGS
    /// into two separate lists of different types. CalculateRealCoins runs last because it needs
    /// mergeSkinList loaded.
    /// </summary>
    public void Reload()
    {
        levelConfigs = loadConfig<List<LevelConfig>>(LEVEL_CONFIG);
        skinConfigs = loadConfig<List<SkinConfig>>(MERGE_CONFIGS);
        dailyBonusList = loadConfig<List<DailyBonusConfig>>(DAILY_BONUS_CONFIGS);
        wheelConfigList = loadConfig<List<WheelConfig>>(WHEEL_CONFIGS);
        cardConfigList = loadConfig<List<CardConfig>>(CARD_CONFIGS);
        boxRewardConfig = loadConfig<BoxRewardConfig>(BOX_CONFIGS);
        eggConfigs = loadConfig<List<SkinConfig>>(EGG_CONFIGS);
        dailyBonus2List = loadConfig<List<DailyBonusConfig>>(DAILY_BONUS2_CONFIGS);
        bufList = loadConfig<List<BufConfig>>(BUF_CONFIGS);
        mergeSkinList = loadConfig<List<MergeSkinConfig>>(MERGE_CONFIGS);
        slotList = loadConfig<List<SlotConfig>>(SLOT_CONFIGS);
        bufBonusConfigs = loadConfig<List<BufBonusConfig>>(BUF_BONUS_CONFIGS);
        mergeWheelConfigList = loadConfig<List<WheelConfig>>(MERGE_WHEEL_CONFIGS);
        wallConfigs = loadConfig<List<SkinConfig>>(WALL_CONFIGS);
        CalculateRealCoins();
    }

    /// <summary>
    /// Multiplies each amount by 1000 per unit. For example, incomeCoins 1.5 with incomeCoinsUnit 2
    /// gives 1.5 × 1,000,000 = 1,500,000. The product is a double, so it has double precision, and
    /// the BigInteger cast drops any fraction.
    /// </summary>
    public void CalculateRealCoins() {
        foreach (MergeSkinConfig cfg in mergeSkinList) {
            cfg.realIncomeCoins = (BigInteger)(cfg.incomeCoins * Math.Pow(1000d, cfg.incomeCoinsUnit));
            cfg.realInitCoins = (BigInteger)(cfg.initCoins * Math.Pow(1000d, cfg.initCoinsUnit));
        }
    }

    /// <summary>
    /// Replaces each daily bonus whose reward the player already owns with the entry at the same
    /// index in dailyBonus2List, so list length and positions stay the same. dailyBonus2List needs
    /// at least as many entries as dailyBonusList. The change is made in place and lasts until the
    /// next Reload.
    /// </summary>
    public void ReplaceConfig() {
        for (int i = 0; i < dailyBonusList.Count; i++) {
            DailyBonusConfig cfg = dailyBonusList[i];
            if (UnitySingleton<PlayerMan>.Instance.HasSkin(cfg.extra, cfg.type)) {
                dailyBonusList.RemoveAt(i);
                dailyBonusList.Insert(i, dailyBonus2List[i]);
            }
        }
    }

    /// <summary>
    /// The request is asynchronous. The callback applies only positive values, so a zero or missing
    /// field keeps the current ad interval and MaxPopCount, and a failed request changes nothing.
    /// </summary>
    public void RequestServerCfg() {
        Debug.Log("RequestServerCfg");
        UnitySingleton<HttpManager>.Instance.DoGet(Constant.ConfigUrl, (bool succeed, string result) => {
            Debug.Log("Server Response:" + result);
            if (succeed) {
                ServerCfg cfg = JsonUtility.FromJson<ServerCfg>(result);
                if(cfg != null) {
                    if(cfg.mergeInterval > 0) {
                        UnitySingleton<AdsManager>.Instance.SetAdInterval(cfg.mergeInterval);
                    }
                    if(cfg.maxPopCount > 0) {
                        Constant.MaxPopCount = cfg.maxPopCount;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Resources.Load returns null for a missing path, and configFile.text then throws. Newtonsoft
    /// fills the nested list and dictionary fields used by these classes.
    /// </summary>
    private T loadConfig<T>(string path)
    {
        TextAsset configFile = Resources.Load<TextAsset>(path);
        return JsonConvert.DeserializeObject<T>(configFile.text);
    }

    /// <summary>
    /// Returns the last entry's id, so levels are expected in ascending id order.
    /// </summary>
    public int GetMaxLevel() {
        return levelConfigs[levelConfigs.Count - 1].id;
    }

    /// <summary>
    /// Level ids are 1-based positions. With 10 levels, id 3 returns index 2, and any id of 10 or
    /// more returns the last level at index 9.
    /// </summary>
    public LevelConfig GetLevelConfig(int id) {
        if (id < levelConfigs.Count)
        {
            return levelConfigs[id - 1];
        }
        return levelConfigs[levelConfigs.Count - 1];
    }

    /// <summary>
    /// id is a 1-based position in the list for the item type. Item types other than egg and wall
    /// skins fall back to skinConfigs.
    /// </summary>
    public SkinConfig GetSkinConfig(int id, ItemType itemType)
    {
        List<SkinConfig> cfgList = skinConfigs;
        switch (itemType) {
            case ItemType.SKIN:
            {
                    cfgList = skinConfigs;
                    break;
            }
            case ItemType.EGG_SKIN:
                {
                    cfgList = eggConfigs;
                    break;
                }
            case ItemType.WALL_SKIN:
                {
                    cfgList = wallConfigs;
                    break;
                }
        }
        return cfgList[id - 1];
    }

    /// <summary>
    /// Filters by SkinType within the list for the item type. For any other item type, cfgList
    /// stays empty and so does the result.
    /// </summary>
    public List<SkinConfig> GetSkinListByType(SkinType type, ItemType itemType)
    {
        List<SkinConfig> retList = new List<SkinConfig>();
        List<SkinConfig> cfgList = new List<SkinConfig>();
        switch (itemType) {
            case ItemType.SKIN:
                {
                    cfgList = skinConfigs;
                    break;
                }
            case ItemType.EGG_SKIN:
                {
                    cfgList = eggConfigs;
                    break;
                }
            case ItemType.WALL_SKIN:
                {
                    cfgList = wallConfigs;
                    break;
                }
        }
        for (int i = 0; i < cfgList.Count; i++)
        {
            if (type == cfgList[i].type) {
                retList.Add(cfgList[i]);
            }
        }
        return retList;
    }
    /// <summary>
    /// Linear search that returns the first match, or null when no entry has that type.
    /// </summary>
    public BufConfig GetBufConfig(BufType bufType) {
        for(int i = 0; i < bufList.Count; i++) {
            BufConfig cfg = bufList[i];
            if(cfg.type == bufType) {
                return cfg;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first layout whose slotCount matches exactly, or null.
    /// </summary>
    public SlotConfig GetSlotConfig(int slotCount)
    {
        for (int i = 0; i < slotList.Count; i++)
        {
            SlotConfig cfg = slotList[i];
            if (cfg.slotCount == slotCount)
            {
                return cfg;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches on the id field rather than on list position, unlike GetSkinConfig; returns null
    /// when no entry matches.
    /// </summary>
    public MergeSkinConfig GetMergeSkinById(int skinId) {
        for(int i = 0; i < mergeSkinList.Count; i++) {
            MergeSkinConfig cfg = mergeSkinList[i];
            if(cfg.id == skinId) {
                return cfg; 
            }
        }
        return null;
    }
}
