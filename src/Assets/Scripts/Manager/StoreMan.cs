/*
 * Runs rewarded video ads and hands out rewards. CheckAndShowRewardVideo stores the reward name
 * and a result action, and the IAdListener callbacks registered in Start decide the outcome. Ad
 * begin resets a reward flag, the finish report sets it, and ad end reads it half a second later
 * to grant or decline. Only one pending action is kept at a time. The claim helpers turn an
 * ItemConfig or BoxConfig into PlayerMan and MergeMan changes, and the lucky-spin helpers chain a
 * video, a spin and a reward dialog.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using DG.Tweening;
using Entity;
using UnityEngine;
using UnityEngine.U2D;

public class StoreMan : UnitySingleton<StoreMan>, IAdListener
{
    /// <summary>
    /// Used in the analytics event and in the diamond reward reason. Each request overwrites it,
    /// even when no ad is shown.
    /// </summary>
    string rewardVideoName = "";

    /// <summary>
    /// Pending result action; it is cleared after being called so each ad result is delivered once.
    /// </summary>
    private Action<bool> watchAdsAction;

    void Start()
    {
        AdsManager.Instance.SetAdListener(this);
    }

    /// <summary>
    /// When no video is ready, resultAction gets false at once and nothing is stored.
    /// </summary>
    public void CheckAndShowRewardVideo(string rewardName, Action<bool> resultAction)
    {
        rewardVideoName = rewardName;

        if (AdsManager.Instance.IsRewardVideoReady())
        {
            watchAdsAction = resultAction;

            AdsManager.Instance.ShowRewardVideoAd(gameObject.name);
        }
        else
        {
            resultAction?.Invoke(false);

            resultAction = null;
        }
    }

    /// <summary>
    /// Reset when an ad begins and set by OnRewardedVideoFinished.
    /// </summary>
    bool isRewarded = false;

    public void OnRewardedVideoFinished(bool rewarded)
    {
        Debug.Log("OnRewardedVideoFinished:" + rewarded);

        isRewarded = rewarded;

    }

    public void OnInterstitialAdEnd(string channelName)
    {
        
        
    }

    public void OnShowVideoAdBegin()
    {
        Debug.Log("OnShowVideoAdBegin");

        isRewarded = false;

    }

    /// <summary>
    /// The flag is read after a 0.5 s DOTween delay, so a reward report that arrives within that
    /// time still counts. A decline goes to the pending action, which is then cleared.
    /// </summary>
    public void OnShowVideoAdEnd()
    {
        Debug.Log("OnShowVideoAdEnd");

        DOTween.Sequence().AppendInterval(0.5f).AppendCallback(()=> {

            if (isRewarded)
            {
                OnRewardedVideoRewarded();
            }
            else
            {
                watchAdsAction?.Invoke(false);

                watchAdsAction = null;
            }
        });
        
    }

    /// <summary>
    /// Tracks the source and counts the view, then passes the reward to the pending action. With no
    /// pending action, Constant.WatchAdsDiamonds is shown and added once the dialog's callback
    /// runs.
    /// </summary>
    private void OnRewardedVideoRewarded()
    {
        Dictionary<string, string> map = new Dictionary<string, string>();
        map.Add("name", rewardVideoName);
        AnalyseManager.Instance.TrackEvent("WatchRVSource", map);

        //统计rv总数
        PlayerMan.Instance.AddRewardedAdCount();

        if (watchAdsAction != null)
        {
            watchAdsAction(true);
            watchAdsAction = null;
        }
        else
        {

            //解锁默认奖品
            Sprite icon = Resources.Load<SpriteAtlas>("UI").GetSprite("diamond");
            GetItemComponent.CreateAndPop(icon, "+" + Constant.WatchAdsDiamonds, (w) =>
            {
                // Logged as income named "reward_video_" plus the latest reward name.
                PlayerMan.Instance.AddDiamonds(Constant.WatchAdsDiamonds, "reward_video_" + rewardVideoName,"none",0);
            });
        }
    }

    /// <summary>
    /// Owns and equips the skin, then deducts unlockDiamonds as spending on one skin item. Example:
    /// unlockDiamonds 200 calls AddDiamonds(-200, ...), which logs 200 spent.
    /// </summary>
    public void OnRandomSkinOwned(SkinConfig skinCfg, int unlockDiamonds, ItemType itemType)
    {
        PlayerMan.Instance.SetClaimedSkin(skinCfg.id, itemType);

        PlayerMan.Instance.SetCurrentSkinId(skinCfg.id, itemType,true);


        PlayerMan.Instance.AddDiamonds(-unlockDiamonds, "random_skin","skin",1);

        Dictionary<string, string> param = new Dictionary<string, string>();
        param["skinId"] = "" + skinCfg.id;
        AnalyseManager.Instance.TrackEvent("RandomGetSkin" + GameMan.Instance.GetItemName(itemType), param);
    }

    /// <summary>
    /// Owns and equips the skin with an update event, then tracks its id under an event named for
    /// the item type.
    /// </summary>
    public void ClaimSkin(SkinConfig skinCfg, ItemType itemType)
    {
        PlayerMan.Instance.SetClaimedSkin(skinCfg.id, itemType);

        PlayerMan.Instance.SetCurrentSkinId(skinCfg.id, itemType,true);

        Dictionary<string, string> param = new Dictionary<string, string>();
        param["skinId"] = "" + skinCfg.id;
        AnalyseManager.Instance.TrackEvent("ClaimSkin" + GameMan.Instance.GetItemName(itemType), param);
    }

    public void PopupDoubleItemDlg(ItemConfig itemCfg, string rewardName, Action callback)
    {
        // The reward is applied only when the dialog's callback runs.
        GetItemComponent.CreateAndPop(itemCfg.GetSprite(), "+" + itemCfg.count, (v) => {
            ClaimItemReward(itemCfg, rewardName, callback);

        });
    }

    /// <summary>
    /// The label is "+count" with commas, except merge SKIN items, which show "LV." with the id and
    /// name. The reward is applied from the dialog's callback.
    /// </summary>
    public void PopupRewardItemDlg(ItemConfig itemCfg, string rewardName, Action callback = null)
    {
        BigInteger multiCount = itemCfg.count;
        string str = "+" + Utils.Instance.GetCommaNum(multiCount, false);

        ItemType itemType = itemCfg.type;
        if (itemType == ItemType.SKIN)
        {
            str = "LV." + itemCfg.skinConfig.id + " " + itemCfg.skinConfig.GetName();
        }

        GetItemComponent.CreateAndPop(itemCfg.GetSprite(), str, (w)=> {

            ClaimItemReward(itemCfg, rewardName, callback);
        });
    }

    /// <summary>
    /// Applies one reward by type and then calls callback; other types only run the callback.
    /// Diamonds are cast to int, merge skins drop one high box, and BOX drops count medium boxes,
    /// each with a skin id from MergeMan.
    /// </summary>
    private void ClaimItemReward(ItemConfig itemCfg, string rewardName, Action callback)
    {
        BigInteger multiCount = itemCfg.count;

        if (itemCfg.type == ItemType.DIAMOND)
        {
            PlayerMan.Instance.AddDiamonds((int)multiCount, rewardName,"",0);
        }
        else if (itemCfg.type == ItemType.EGG_SKIN || itemCfg.type == ItemType.WALL_SKIN)
        {

            ClaimSkin(itemCfg.skinConfig, itemCfg.type);

            if (itemCfg.experienceSkin)
            {
                PlayerMan.Instance.SetClaimedSkin(itemCfg.skinConfig.id, itemCfg.type);
            }
        }
        else if (itemCfg.type == ItemType.SKIN)
        {
            int skinId = itemCfg.skinConfig.id;
            MergeMan.Instance.FindSlotAndDropBox(skinId, DropBoxLevel.High);
        }else if(itemCfg.type == ItemType.COINS)
        {
            PlayerMan.Instance.AddCoins(multiCount, rewardName);
        }else if(itemCfg.type == ItemType.BOX)
        {
            for(int i = 0; i < itemCfg.count; i++)
            {
                int skinId = MergeMan.Instance.GetDropSkinId();
                MergeMan.Instance.FindSlotAndDropBox(skinId, DropBoxLevel.Medium);
            }
        }

        callback?.Invoke();
    }


    /// <summary>
    /// The amount comes from GameMan before the video. If the video is rewarded, the lucky spin
    /// shows it, then the reward dialog adds it as diamonds and finally calls callback; otherwise
    /// callback runs at once.
    /// </summary>
    public void CheckAndGetRandomDiamonds(string name, Action callback)
    {
        int diamondsCount = GameMan.Instance.GetDiamondsMulti();

        CheckAndShowRewardVideo(name, (rewarded) => {

            if (rewarded)
            {
                ItemConfig itemCfg = new ItemConfig();
                itemCfg.count = diamondsCount;
                itemCfg.type = ItemType.DIAMOND;
                itemCfg.image = "diamond";

                LuckySpinComponent.CreateAndPop(diamondsCount, Constant.MultiDiamondsRange, () => 
                {
                    PopupRewardItemDlg(itemCfg, "reward_video_" + name, ()=> 
                    {
                        callback?.Invoke();
                    });
                    
                });
            }
            else
            {
                callback?.Invoke();
            }

        });
    }

    /// <summary>
    /// The callback receives the multiplier after the spin when the video is rewarded, or 0 when it
    /// is not.
    /// </summary>
    public void CheckAndGetRandomMulti(string name, Action<int> callback)
    {
        int multi = GameMan.Instance.GetPassWinMulti();
        CheckAndShowRewardVideo(name, (rewarded) => {

            if (rewarded)
            {
                LuckySpinComponent.CreateAndPop(multi, Constant.MultiClaimRange, () =>
                {
                    callback?.Invoke(multi);
                });
            }
            else
            {
                callback?.Invoke(0);
            }

        });
    }

    /// <summary>
    /// Skin types go through ClaimSkin and diamonds add count directly. Coins add count times
    /// MergeMan's base income, so 3 with a base of 50 gives 150. Other types grant nothing.
    /// </summary>
    public void ClaimBoxReward(BoxConfig boxConfig)
    {
        if(boxConfig.type == ItemType.SKIN)
        {
            ClaimSkin(boxConfig.skinConfig, ItemType.SKIN);
        }
        else if(boxConfig.type == ItemType.EGG_SKIN)
        {
            ClaimSkin(boxConfig.skinConfig, ItemType.EGG_SKIN);
        }
        else if (boxConfig.type == ItemType.WALL_SKIN)
        {
            ClaimSkin(boxConfig.skinConfig, ItemType.WALL_SKIN);
        }
        else if (boxConfig.type == ItemType.DIAMOND)
        {
            PlayerMan.Instance.AddDiamonds(boxConfig.count, "box_reward", "", 0);
        }
        else if (boxConfig.type == ItemType.COINS)
        {
          
            PlayerMan.Instance.AddCoins(boxConfig.count * MergeMan.Instance.GetBaseIncomeCoins(), "box_reward");
        }
    }
}
