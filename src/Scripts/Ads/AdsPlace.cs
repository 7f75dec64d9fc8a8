// 从 1 开始：AdsManager.SingletonInit 按 1..个数 转换
public enum AdsPlace
{
    Home = 1,
    Pass,
    Refresh,
    BackGround,
    /// <summary>
    /// Add new places at the end so existing values and the 1..count range stay fixed.
    /// </summary>
    Merge,
}
