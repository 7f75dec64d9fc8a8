/// <summary>
/// Plain data: an ad interval and when it was last shown.
/// </summary>
public class AdPlaceInfo
{
    public int interval;
    public long lastShowTime;
}
