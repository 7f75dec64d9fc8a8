/*
 * Shows a popup that offers one skin in exchange for a rewarded video. CreateAndPop instantiates
 * the prefab, fills the icon, name and level label from the skin config, and hands the object to
 * the dialog manager. The caller learns through the callback whether the video was watched. Both
 * the watch and close buttons end in Close.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

public class FreeSkinComponent : MonoBehaviour
{
    public Text lbSkinLevel;
    public Text lbSkinName;
    public Image spSkin;

    Action<bool> closeCallback;
    /// <summary>
    /// Set only after a completed video; Close passes it to the callback so the caller can tell a
    /// reward from a dismissal.
    /// </summary>
    bool purchased = false;

    public void InitWith(MergeSkinConfig skinCfg, Action<bool> closeCallback)
    {
        this.closeCallback = closeCallback;
        UnitySingleton<Utils>.Instance.SetSpriteFrame(spSkin, "SkinsUI", skinCfg.image);
        lbSkinName.text = skinCfg.GetName();
        lbSkinLevel.text = "LV." + skinCfg.id;
    }

    public void OnWatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("purchase_free_skin", (watched) =>
        {
            if (watched)
            {
                this.purchased = true;
                this.Close();
            }
        });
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
        // The callback is cleared after its first call, so a second Close does not report twice.
        if (closeCallback != null)
        {
            closeCallback(purchased);
            closeCallback = null;
        }
        // An interstitial follows every close, including the rewarded path.
        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
    }


    public static void CreateAndPop(MergeSkinConfig skinCfg,  Action<bool> closeCallback)
    {
        var obj = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/FreeSkin"));
        FreeSkinComponent comp = obj.GetComponent<FreeSkinComponent>();
        comp.InitWith(skinCfg, closeCallback);
        comp.Popup();
    }
}
