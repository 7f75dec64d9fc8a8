/*
 * Offers to upgrade a slot's skin from one id to another, by rewarded video or by diamonds.
 * InitWith draws both skins with their level and name, logs an open event and plays a sound.
 * Either successful path logs its type, sets upgraded and closes. Close reports upgraded to the
 * caller once and then shows an interstitial. The diamond path charges through MergeMan here,
 * while the ad path makes no MergeMan call and only reports true.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeSkinComponent : MonoBehaviour
{
    public Image spFromSkin;
    public Image spToSkin;
    public Text lbCostDiamonds;
    public Text lbFromSkinLevel;
    public Text lbToSkinLevel;

    int fromSkinId;
    int toSkinId;
    /// <summary>
    /// Reset in InitWith; set only after a watched video or an accepted diamond charge.
    /// </summary>
    bool upgraded = false;

    Action<bool> closeCallback;

    public void InitWith(int fromSkinId, int toSkinId, Action<bool> closeCallback)
    {
        this.fromSkinId = fromSkinId;
        this.toSkinId = toSkinId;
        this.closeCallback = closeCallback;
        upgraded = false;

        UnitySingleton<Utils>.Instance.UpdateSkin(spFromSkin, fromSkinId);
        UnitySingleton<Utils>.Instance.UpdateSkin(spToSkin, toSkinId);

      // The level shown is the id passed in, not a field read from the config, which supplies only
      // the name.
      MergeSkinConfig fromConfig = UnitySingleton<MergeMan>.Instance.GetSkinConfig(this.fromSkinId);
      MergeSkinConfig toConfig = UnitySingleton<MergeMan>.Instance.GetSkinConfig(this.toSkinId);
      lbFromSkinLevel.text = "LV." + fromSkinId + " " + fromConfig.GetName();
      lbToSkinLevel.text = "LV." + toSkinId + " " + toConfig.GetName();

        var param = new Dictionary<string, string>();
        param.Add("type", ItemLogType.Open + "");
        UnitySingleton<AnalyseManager>.Instance.TrackEvent("Upgrade", param);

      UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("get_item");
    }

    public void OnWatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        // If the video is not watched nothing happens and the popup stays open.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("upgrade_slot_skin", (watched) =>
        {
            if (watched)
            {
                var param = new Dictionary<string, string>();
                param.Add("type", ItemLogType.WatchAds + "");
                UnitySingleton<AnalyseManager>.Instance.TrackEvent("Upgrade", param);

                this.upgraded = true;
                this.Close();
            }
        });
    }

    public void OnCostDiamondsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // When MergeMan refuses the charge, nothing is logged and the popup stays open.
        if (UnitySingleton<MergeMan>.Instance.CostDiamondUpgradeSlotSkin(fromSkinId, toSkinId))
         {
            var param = new Dictionary<string, string>();
            param.Add("type", ItemLogType.UseDiamonds + "");
            UnitySingleton<AnalyseManager>.Instance.TrackEvent("Upgrade", param);

            upgraded = true;
            Close();
        }
    }


    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);
        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, new Dictionary<string, string>());
    }
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);

        // Cleared after use so a repeated Close cannot report twice.
        if (closeCallback != null)
        {
            closeCallback(upgraded);
            closeCallback = null;
        }
        // Shown on every close, including after an upgrade.
        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
    }


    public static void CreateAndPop(int fromSkinId, int toSkinId, Action<bool> closeCallback)
    {
        var obj = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/UpgradeSkin"));
        UpgradeSkinComponent comp = obj.GetComponent<UpgradeSkinComponent>();
        comp.InitWith(fromSkinId, toSkinId, closeCallback);
        comp.Popup();
    }
}
