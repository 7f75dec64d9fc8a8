/*
 * Shows the coins earned while offline and lets the player collect them by watching an ad, by
 * spending diamonds, or by closing. InitWith stores the amount, shows it with commas and logs an
 * open event. Each collection path passes the stored amount to MergeMan, then Close runs the
 * caller's callback once.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

public class OfflineCoinsComponent : MonoBehaviour
{
    public Text lbOfflineCoins;

    Action closeCallback;
    private BigInteger rewardCoins = 0;
    int costDiamonds;

    public void InitWith(BigInteger rewardCoins, Action closeCallback)
    {
        this.closeCallback = closeCallback;
        this.rewardCoins = rewardCoins;
        lbOfflineCoins.text = UnitySingleton<Utils>.Instance.GetCommaNum(this.rewardCoins, false);

        var param = new Dictionary<string, string>();
        param.Add("type", ItemLogType.Open + "");
        UnitySingleton<AnalyseManager>.Instance.TrackEvent("OfflineEarnings", param);
    }

    public void OnWatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // Close waits for MergeMan's callback, so the popup stays up until the ad flow calls back.
        UnitySingleton<MergeMan>.Instance.WatchAdsMultiCoins(rewardCoins, () =>
        {
            Close();
        });
    }

    public void OnCostDiamondsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // The popup stays open when MergeMan reports the diamond payment failed.
        if (UnitySingleton<MergeMan>.Instance.CostDiamondMultiCoins(rewardCoins))
        {
            Close();
        }
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);
        // Closing still passes the reward to MergeMan, with a factor of 1, before the popup
        // closes.
        UnitySingleton<MergeMan>.Instance.MultiOfflineCoins(rewardCoins, 1);
        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, new Dictionary<string, string>());
    }
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
        // The callback is cleared after its first call, so a second Close does not run it again.
        if (closeCallback != null)
        {
            closeCallback();
            closeCallback = null;
        }
    }


    public static void CreateAndPop(BigInteger rewardCoins, Action closeCallback)
    {
        var obj = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/OffLine"));
        OfflineCoinsComponent comp = obj.GetComponent<OfflineCoinsComponent>();
        comp.InitWith(rewardCoins, closeCallback);
        comp.Popup();
    }
}
