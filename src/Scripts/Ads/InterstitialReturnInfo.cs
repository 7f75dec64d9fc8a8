// onInterstitialAdFinished 的 JSON
[System.Serializable]
public class InterstitialReturnInfo
{
    public string channelName;
}
