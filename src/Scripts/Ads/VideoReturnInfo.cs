// onVideoAdFinished 的 JSON
[System.Serializable]
public class VideoReturnInfo
{
    public bool isSkipped;
}
