/*
 * Decides which popup to show on entry and after each level result, and builds the watch-ad offers
 * for a trial skin, a card flip and a box wheel. CheckAutoPopup runs the entry checks as a chain
 * and stops at the first one that shows something. After a result, TryShowPassPopup opens the box
 * when three keys are held. Otherwise, every few results it tries the skin and card offers, least
 * shown first, with a cap per offer and a reset once they have all declined for long enough.
 * Claimed trial skins get an expiry through PlayerMan.SetSkinTime, and CheckExpiredSkin later
 * offers to keep them or reverts the selection.
 */
using System;
using System.Collections.Generic;
using Entity;
using I2.Loc;
using UnityEngine;
using UnityEngine.U2D;
using Random = UnityEngine.Random;
/// <summary>
/// Pairs an offer's check-and-show function with how many times it has been shown. The function
/// returns true only when it opened a dialog.
/// </summary>
internal class WatchAdsEntity
{
    public Func<Action<bool>, bool> checkAction;
    public int count = 0;
    public WatchAdsEntity(int c, Func<Action<bool>, bool> action)
    {
        count = c;
        checkAction = action;
    }
}



public class PopupMan : UnitySingleton<PopupMan>
{
    /// <summary>
    /// Number of results between pass-popup attempts.
    /// </summary>
    int currentStep = 5;

    private Dictionary<string, WatchAdsEntity> watchAdsMap = new Dictionary<string, WatchAdsEntity>();
    private List<WatchAdsEntity> watchAdsList = new List<WatchAdsEntity>();

    /// <summary>
    /// Only skin and card go into watchAdsList, which the pass popup rotates through. Box is added
    /// to the map afterwards, so its cap is tracked but CheckMinPopDialog never picks it.
    /// </summary>
    public override void SingletonInit()
    {
        watchAdsMap.Add("skin", new WatchAdsEntity(0, CheckWatchAdsGetSkin));
        watchAdsMap.Add("card", new WatchAdsEntity(0, CheckWatchAdsFlipCard));

        foreach (var key in watchAdsMap.Keys)
        {
            watchAdsList.Add(watchAdsMap[key]);
        }

        //开箱转盘不在通关弹窗里轮换
        watchAdsMap.Add("box", new WatchAdsEntity(0, CheckWatchAdsOpenBox));
    }

    private bool showedWheel = false;
    /// <summary>
    /// resultCount at the last attempt, whether or not a dialog appeared.
    /// </summary>
    private int lastPopCount = 0;
    public int resultCount = 0;
    /// <summary>
    /// resultCount recorded the first time every rotating offer declined; 0 means no mark is set.
    /// </summary>
    int allPoppedResult = 0;

    public void AddResultCount()
    {
        resultCount++;
    }

    /// <summary>
    /// Offers the daily wheel at most once for the life of this object, and only when
    /// GetWheelLeftTime reports no time left. Later calls return false even if the wheel is ready
    /// again.
    /// </summary>
    public bool CheckWheel()
    {
        if (!showedWheel)
        {
            showedWheel = true;
            if (GameMan.Instance.GetWheelLeftTime() <= 0)
            {
                WheelComponent.CreateAndPop(WheelType.DAILY_BONUS, null, null);
                return true;
            }
        }

        return false;
    }

    public bool CheckDailyBonus()
    {
        // Shows the daily bonus when the last claimed day number is earlier than today's.
        if (PlayerMan.Instance.player.lastClaimDailyBonusDay < Utils.Instance.GetDayByTs(Utils.Instance.GetTotalMilliseconds(DateTime.Now)))
        {
            DailyBonusComponent.CreateAndPop();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each check runs only if the previous one showed nothing: offline earnings (first entry
    /// only), expired trial skins, the buff bonus (later entries only), then the daily bonus.
    /// </summary>
    public void CheckAutoPopup(bool firstEnter)
    {
        if (!CheckOffline(firstEnter))
        {
            if (!CheckExpiredSkin())
            {
                if (!CheckBufBonus(firstEnter))
                {
                    CheckDailyBonus();
                }
            }
        }
    }

    private bool CheckOffline(bool firstEnter)
    {
        if (firstEnter)
        {
            if (MergeMan.Instance.ShowOffline())
            {
                return true;
            }
        }

        return false;
    }

    private bool CheckBufBonus(bool firstEnter)
    {
        if (firstEnter)
        {
            return false;
        }

        return MergeMan.Instance.CheckAndShowBufBonus();
    }

    /// <summary>
    /// Sorts by ascending count so the least-shown offer is tried first, and the first one that
    /// opens a dialog wins. Example: with skin at 2 and card at 1, card is tried first. If every
    /// offer declines and no mark exists yet, the current resultCount is saved to start the reset
    /// countdown.
    /// </summary>
    private bool CheckMinPopDialog(Action<bool> callback)
    {
        watchAdsList.Sort((a, b) =>
        {
            return a.count - b.count;
        });

        for(int i = 0; i < watchAdsList.Count; i++)
        {
            if (watchAdsList[i].checkAction(callback))
            {
                return true;
            }
        }

        if(allPoppedResult == 0)
        {
            allPoppedResult = resultCount;
        }

        return false;
    }


    /// <summary>
    /// The box, with three or more keys, takes priority on every call. Otherwise, above
    /// Constant.PopupLevelLimit, an attempt is made once at least currentStep results have passed
    /// since the last one. Example: with lastPopCount 5, resultCount 9 skips, and 10 attempts and
    /// sets lastPopCount to 10. Returns whether a dialog opened.
    /// </summary>
    public bool TryShowPassPopup(Action<bool> callback = null)
    {
        if (CheckAndShowBox())
        {
            return true;
        }

        bool shown = false;
        if(PlayerMan.Instance.GetLevel() > Constant.PopupLevelLimit)
        {
            if (resultCount > 0)
            {
                if( resultCount - lastPopCount >= currentStep)
                {
                    // Set before the check, so a round in which every offer declines still waits
                    // another full step.
                    lastPopCount = resultCount;

                    shown = CheckMinPopDialog(callback);
                }


                //检测是否要重置数量
                TryResetPopCount();
            }
        }


        return shown;
    }

    public void TryResetPopCount()
    {
        if(allPoppedResult > 0)
        {
            // Once more than Constant.PopupResetLimit results have passed since every offer
            // declined, all rotating counts go back to 0 and the mark is cleared, so capped offers
            // can appear again.
            if (resultCount - allPoppedResult > Constant.PopupResetLimit)
            {
                //exceed check count, then reset.
                allPoppedResult = 0;
                for (int i = 0; i < watchAdsList.Count; i++)
                {
                    watchAdsList[i].count = 0;
                }
            }
        }
    }

    public bool CheckAndShowBox()
    {
        // Three or more keys open the box; no keys are spent here.
        if (PlayerMan.Instance.player.currentKeyCount >= 3)
        {
            BoxComponent.CreateAndPop();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Capped at Constant.MaxPopCount shows. An offer counts as shown as soon as it opens, whether
    /// or not the player watches. Accepting opens the box wheel and reports true when it ends;
    /// declining reports false.
    /// </summary>
    public bool CheckWatchAdsOpenBox(Action<bool> callback)
    {
        if (watchAdsMap["box"].count >= Constant.MaxPopCount)
        {
            return false;
        }

        Sprite sp = Resources.Load<SpriteAtlas>("UI").GetSprite("box");

        string desc = "";
        string buttonDesc = LocalizationManager.GetTranslation("free_title");

        GetItemComponent.CreateAndPopWatchAds(sp, desc, buttonDesc, 1.5f, "open_box", (claimed) =>
        {
            if (claimed)
            {
                WheelComponent.CreateAndPop(WheelType.BOX, null, (wheeled) =>
                {
                    callback?.Invoke(true);
                });
            }
            else
            {
                callback?.Invoke(false);
            }
        });

        watchAdsMap["box"].count += 1;

        return true;
    }

    /// <summary>
    /// Same cap and counting as the box offer. Accepting opens the card flip and reports true when
    /// it closes.
    /// </summary>
    public bool CheckWatchAdsFlipCard(Action<bool> callback)
    {

        if (watchAdsMap["card"].count >= Constant.MaxPopCount)
        {
            return false;
        }

        Sprite sp = Resources.Load<SpriteAtlas>("UI").GetSprite("card_icon");

        string desc = "";
        string buttonDesc = LocalizationManager.GetTranslation("open_title");

        GetItemComponent.CreateAndPopWatchAds(sp, desc, buttonDesc, 1f, "flop_card", (claimed) =>
        {
            if (claimed)
            {
                CardComponent.CreateAndPop(()=> {
                    callback?.Invoke(true);
                });

            }
            else
            {
                callback?.Invoke(false);
            }
        });

        watchAdsMap["card"].count += 1;

        return true;
    }

    /// <summary>
    /// Always declines at once and reports false to the callback.
    /// </summary>
    public bool CheckWatchAdsGetDiamonds(Action<bool> callback)
    {
        callback?.Invoke(false);

        return false;
    }

    /// <summary>
    /// Candidates are the box and wheel skins of the given type that are neither owned nor on an
    /// active trial. One is picked at random, or null is returned when none remain.
    /// </summary>
    public SkinConfig GetRandomSkinConfig(ItemType itemType)
    {
        List<SkinConfig> totalSkinList = ConfigMan.Instance.GetSkinListByType(SkinType.Box, itemType);

        //添加 转盘的体验皮肤
        totalSkinList.AddRange(ConfigMan.Instance.GetSkinListByType(SkinType.Wheel, itemType));

        //没有领取的皮肤
        List<SkinConfig> acceptableSkins = new List<SkinConfig>();
        SkinConfig skinConfig = null;
        for (int i = 0; i < totalSkinList.Count; i++)
        {
            skinConfig = totalSkinList[i];
            bool has = PlayerMan.Instance.HasSkin(skinConfig.id, itemType);

            //已经在体验的
            bool experienced = PlayerMan.Instance.IsExperienceSkin(itemType, skinConfig.id);
            if (!has && !experienced)
            {
                acceptableSkins.Add(skinConfig);
            }
        }

        if (acceptableSkins.Count <= 0)
        {
            return null;
        }

        int n = Random.Range(0, acceptableSkins.Count);
        skinConfig = acceptableSkins[n];
        return skinConfig;
    }

    public bool CheckWatchAdsGetSkin(Action<bool> callback)
    {
        if (watchAdsMap["skin"].count >= Constant.MaxPopCount)
        {
            return false;
        }

        //随机选择蛋皮或者墙皮出售
        int rand = Random.Range(0, 100);
        // Integer Random.Range gives 0 to 99. Values 51 to 99 (49 of them) pick wall skins, and 0
        // to 50 (51 of them) pick egg skins.
        ItemType itemType = rand>50?ItemType.WALL_SKIN: ItemType.EGG_SKIN;
        SkinConfig skinCfg = GetRandomSkinConfig(itemType);
        // No candidate means no dialog and no count, so the rotation moves on to the next offer.
        if (skinCfg != null)
        {
            Sprite sp = Resources.Load<SpriteAtlas>(GameMan.Instance.GetItemAtlasName(itemType)).GetSprite(skinCfg.image);
            string desc = LocalizationManager.GetTranslation("limit_skin_title");
            string buttonDesc = LocalizationManager.GetTranslation("free_title");
            GetItemComponent.CreateAndPopWatchAds(sp, desc, buttonDesc, 1f, "pass_free_skin", (claimed) =>
            {
                if (claimed)
                {
                    // The expiry is set before ownership so the skin counts as a trial; then the
                    // skin is equipped with an event and a confirmation is shown. The callback
                    // gets the claimed flag either way.
                    PlayerMan.Instance.SetSkinTime(itemType, skinCfg.id);
                    PlayerMan.Instance.SetClaimedSkin(skinCfg.id, itemType);
                    PlayerMan.Instance.SetCurrentSkinId(skinCfg.id, itemType,true);

                    GetItemComponent.CreateAndPop(Resources.Load<SpriteAtlas>(GameMan.Instance.GetItemAtlasName(itemType)).GetSprite(skinCfg.image),
                        LocalizationManager.GetTranslation("get_limit_skin"), (w)=> { });
                }
                
                callback?.Invoke(claimed);
            });


            watchAdsMap["skin"].count += 1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks every trial entry of every type and opens one dialog for each skin whose stored
    /// expiry is positive and already past. Returns true if any dialog opened. Entries are left
    /// unchanged until the player answers.
    /// </summary>
    public bool CheckExpiredSkin()
    {
        bool popup = false;
        Dictionary<ItemType, Dictionary<int, long>> infos = PlayerMan.Instance.player.skinTimeMap;
        foreach (var item in infos.Keys)
        {
            var itemEntity = infos[item];
            foreach (int skinId in itemEntity.Keys)
            {
                SkinConfig skinConfig = ConfigMan.Instance.GetSkinConfig(skinId, item);
                long time = itemEntity[skinId];

                if (time > 0 && time <= Utils.Instance.GetTotalMilliseconds(DateTime.Now))
                {
                    Sprite sp = Resources.Load<SpriteAtlas>(GameMan.Instance.GetItemAtlasName(item)).GetSprite(skinConfig.image);
                    string desc = LocalizationManager.GetTranslation("skin_expire_tips");
                    string buttonDesc = LocalizationManager.GetTranslation("forever_title");
                    GetItemComponent.CreateAndPopWatchAds(sp, desc, buttonDesc, 1f, "expire_skin", (claimed) =>
                    {
                        if (claimed)
                        {
                            //获取永久解锁
                            PlayerMan.Instance.ClearExperienceSkin(item, skinId);
                            // Clearing removes the trial and unowns the skin, so ownership must be
                            // set after it; in the reverse order the skin would end up unowned.
                            PlayerMan.Instance.SetClaimedSkin(skinId, item);
                        }
                        else
                        {
                            //经验结束
                            PlayerMan.Instance.ClearExperienceSkin(item, skinId);
                            // Declining unowns the skin and equips id 1 for that type, with an
                            // event.
                            PlayerMan.Instance.SetCurrentSkinId(1, item, true);
                        }
                    });

                    popup = true;
                }
            }
        }

        return popup;
    }
}
