/// <summary>
/// Callbacks for the start, end and result of ads.
/// </summary>
public interface IAdListener
{
    void OnRewardedVideoFinished(bool rewarded);

    void OnInterstitialAdEnd(string channelName);

    void OnShowVideoAdBegin();

    void OnShowVideoAdEnd();
}
