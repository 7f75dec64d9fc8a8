// 从 1 开始：默认值不是任何一种物品（StoreComponent.SetCurrentTab 以默认值表示"还没有选页"）
public enum ItemType
{
    SKIN = 1,
    EGG_SKIN,
    WALL_SKIN,
    DIAMOND,
    COINS,
    BOX,
}

// 从 1 开始：普通皮肤的配置不写 type，既不是宝箱皮肤也不是转盘皮肤
public enum SkinType
{
    Box = 1,
    Wheel,
}

/// <summary>
/// Unlike ItemType and SkinType these start at 0, so IncomeSpeedUp2X is the default value.
/// </summary>
public enum BufType
{
    IncomeSpeedUp2X,
    IncomeSpeedUp4X,
    DropSpeedUp,
    AutoMerge,
    IncomeAccelerate,
}

public enum DropBoxLevel
{
    Normal,
    Medium,
    High,
}

/// <summary>
/// None is 0 and so the value of any unset MergeResult.
/// </summary>
public enum MergeResult
{
    None,
    Moved,
    Exchanged,
    Merged,
    ReachMax,
}

public enum ItemLogType
{
    Open,
    UseDiamonds,
    WatchAds,
}

public enum GuideStep
{
    ClickPurchaseSkin,
    Merge,
    OpenSkinBox,
    X2Buf,
    Delete,
    StartGame,
}
