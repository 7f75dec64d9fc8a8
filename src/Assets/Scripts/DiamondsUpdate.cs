// 钻石更新传递
public class DiamondsUpdate : ITTEventData
{
    public int diamonds;

    /// <summary>
    /// Signed change already included in diamonds; negative when diamonds were spent.
    /// </summary>
    public int delta;

    public DiamondsUpdate(int diamonds, int delta)
    {
        this.diamonds = diamonds;
        this.delta = delta;
    }
}
