/*
 * Shows a popup for one buff in one of two modes: a normal offer taken by watching an ad or paying
 * diamonds, or a bonus reward claimed for free or through an ad. The static creators load the
 * BuffView prefab, call one of the two InitWith methods to fill the shared name, description and
 * icon, then pop it through DialogManager. Button handlers pass the grant to MergeMan and close on
 * success. Close runs the stored callback once, ends the buff guide if this popup started it, and
 * requests an interstitial.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using System.Resources;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using I2.Loc;

using TimeSpan      = System.TimeSpan;
using DateTime      = System.DateTime;
using BigInteger    = System.Numerics.BigInteger;
using Debug         = UnityEngine.Debug;
using Random        = UnityEngine.Random;
using Object        = System.Object;
using Math          = System.Math;

using Newtonsoft.Json.Linq;

using DG.Tweening;

public class BufDetailComponent : MonoBehaviour
{
    public Text lbBufName;
    public Text lbBufDesc;

    public Image spBuf;
    public GameObject ndBufWatchAds;

    public GameObject ndNormal;
    public GameObject ndBonus;

    public GameObject ndBonusAds;
    public GameObject ndBonusFree;
    public GameObject ndClose;
    

    /// <summary>
    /// Set only by InitWith; InitWithBufBonus leaves it unset and keeps the buff type in bufBonus
    /// instead.
    /// </summary>
    BufType bufType;

    /// <summary>
    /// Becomes true when this popup shows the X2Buf guide; it makes the watch-ads button grant
    /// bufBonus directly, and lets HideGuide finish the guide.
    /// </summary>
    bool guided;

    Action closeCallback;

    BufConfig bufConfig;

    BufBonusConfig bufBonus;

    bool isFree;

    public void InitWith(BufType bufType, Action closeCallback)
    {
        ndNormal.active = true;
        ndBonus.active = false;

        this.bufType = bufType;
        this.closeCallback = closeCallback;

        bufConfig = UnitySingleton<ConfigMan>.Instance.GetBufConfig(bufType);

        lbBufName.text = LocalizationManager.GetTranslation(bufConfig.nameKey);
        lbBufDesc.text = string.Format(LocalizationManager.GetTranslation(bufConfig.descKey),
            UnitySingleton<Utils>.Instance.GetFormatTime(bufConfig.timeSecond));

        UnitySingleton<Utils>.Instance.SetSpriteFrame(spBuf, "UI", bufConfig.image);

        spBuf.SetNativeSize();

        UnitySingleton<MergeMan>.Instance.LogUseBuf(bufType, ItemLogType.Open);

        // The guide appears only when the highest unlocked skin id is at least 5 and the X2Buf
        // step is unfinished. The callback runs 0.1 s later, after CreateAndPopBufDetail has
        // called Popup, so the button position is read once the dialog is up.
        if (UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() >= 5 && !UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.X2Buf))
        {
            DOTween.Sequence().AppendInterval(0.1f).AppendCallback(() =>
            {
                var pos = ndBufWatchAds.transform.position;
                UnitySingleton<GuideMan>.Instance.ShowGuide(pos);

                guided = true;

                // During the guide the offer becomes a 300-second bonus for the same buff, and the
                // description is rewritten with that duration in place of the config's.
                bufBonus = new BufBonusConfig();
                bufBonus.type = bufType;
                bufBonus.timeSecond = 300;

                lbBufDesc.text = string.Format(LocalizationManager.GetTranslation(bufConfig.descKey),
                UnitySingleton<Utils>.Instance.GetFormatTime(bufBonus.timeSecond));
            });
        }
    }

    public void InitWithBufBonus(BufBonusConfig bufBonus, bool free, Action closeCallback)
    {
        ndNormal.active = false;
        ndBonus.active = true;

        this.bufBonus = bufBonus;
        this.isFree = free;

        // A paid reward shows the ad claim node; a free one shows the free claim node and hides
        // ndClose.
        if (!free)
        {
            ndBonusAds.active = true;
            ndBonusFree.active = false;
        }
        else
        {
            ndBonusAds.active = false;
            ndBonusFree.active = true;
            ndClose.SetActive(false);
        }


        this.closeCallback = closeCallback;


        this.bufConfig = UnitySingleton<ConfigMan>.Instance.GetBufConfig(this.bufBonus.type);

        lbBufName.text = LocalizationManager.GetTranslation(bufConfig.nameKey);
        lbBufDesc.text = string.Format(LocalizationManager.GetTranslation(bufConfig.descKey),
            UnitySingleton<Utils>.Instance.GetFormatTime(bufBonus.timeSecond));

        UnitySingleton<Utils>.Instance.SetSpriteFrame(spBuf, "UI", bufConfig.image);
    }

    public void OnWatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        HideGuide();

        // While guided, no ad runs and bufBonus is applied at once; otherwise MergeMan runs the ad
        // flow and closes the popup from its callback.
        if (guided)
        {
            UnitySingleton<MergeMan>.Instance.UseBufByTime(bufBonus.type, bufBonus.timeSecond);

            Close();
        }
        else
        {
            UnitySingleton<MergeMan>.Instance.WatchAdsUseBuf(bufType, "use_buf", () =>
            {
                Close();
            });
        }
    }

    public void OnCostDiamondsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        // Closes only when MergeMan returns true for the diamond purchase; on false the popup
        // stays open.
        if(UnitySingleton<MergeMan>.Instance.CostDiamondUseBuf(bufType))
        {
            Close();
        }
    }

    public void OnClaimClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        if (isFree)
        {
            UnitySingleton<MergeMan>.Instance.UseBufByTime(bufBonus.type, bufBonus.timeSecond);

            Close();
        }
        else
        {
            UnitySingleton<MergeMan>.Instance.WatchAdsUseBuf(bufBonus.type, "use_buf_bonus", () =>
            {
                Close();
            });
        }
    }

    private void HideGuide()
    {
        // The step is saved and hidden only by the popup that showed the guide, and only while the
        // step is unfinished; it runs from both OnWatchAdsClicked and Close.
        if (guided && !UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.X2Buf))
        {
            UnitySingleton<GuideMan>.Instance.SaveGuideCourse(GuideStep.X2Buf);
            UnitySingleton<GuideMan>.Instance.ResetArrowZIndex();
            UnitySingleton<GuideMan>.Instance.Hide();
        }
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);

        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, new Dictionary<String, String>());
    }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
        // The callback is cleared after its first call, so a repeated Close does not run it again.
        if (closeCallback != null)
        {
            closeCallback.Invoke();
            closeCallback = null;
        }

        HideGuide();

        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
    }

    public static void CreateAndPopBufDetail(BufType bufType, Action closeCallback = null)
    {
        // Both creators build a fresh copy of the same prefab; the mode depends only on which
        // InitWith runs before Popup.
        var comp = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Merge/BuffView")).GetComponent<BufDetailComponent>();

        comp.InitWith(bufType, closeCallback);

        comp.Popup();
    }

    public static void CreateAndPopBufReward(BufBonusConfig bufBonus, bool isFree, Action closeAction)
    {
        var comp = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Merge/BuffView")).GetComponent<BufDetailComponent>();

        comp.InitWithBufBonus(bufBonus, isFree, closeAction);

        comp.Popup();
    }
}
