/*
 * End-of-level result dialog for both a pass and a failure. InitWith picks the success or fail
 * view and chooses one gift offer from PopupMan.resultCount. After a 0.3 s delay it grants the
 * base LevelFinishReward on success and runs a chain of follow-up popups. The isClaiming flag
 * blocks the claim, multiplied claim and continue buttons while a reward or video is in progress.
 * Claims end in ShowClaimAnim, which pays any extra diamonds and then leaves for MergeScene; other
 * buttons open reward videos for skip, revive, card, wheel or skin gifts.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;

public class ResultComponent : MonoBehaviour
{
    public Text        resultText;
    public Text        rewardText;
    
    public GameObject  startEffect;
    public GameObject  endEffect;
    
    public GameObject  normalClaim;
    public GameObject  watchAdsClaim;
    public Text        watchAdsClaimText;
    public Text        watchAdsDiamondsText;
    
    public GameObject  successView;
    public GameObject  failView;
    
    public GameObject  skipObject;

    /// <summary>
    /// True from InitWith until the delayed base reward is paid, and again from a claim or continue
    /// tap until its flow finishes or the video is declined.
    /// </summary>
    private bool       isClaiming;
    private System.Action continueAction;
    
    public GameObject ndGiftRoot;
    public GameObject ndWheel;
    public GameObject ndCard;
    public GameObject ndSkin;
    public GameObject spSkin;
    
    /// <summary>
    /// Set only when a skin offer is shown; SkinClicked does nothing while randomSkinConfig is
    /// null.
    /// </summary>
    private SkinConfig randomSkinConfig;
    private ItemType randomItemType;
    
    public void InitWith(bool success, System.Action continueCallback)
    {
        continueAction = continueCallback;
        UnitySingleton<AudioPlayer>.Instance.VibrateShort();

        successView.SetActive(false);
        failView.SetActive(false);
        
        if (success)
        {
            successView.SetActive(true);
            rewardText.text = "+" + Constant.LevelFinishReward;
            normalClaim.SetActive(true);
            watchAdsClaim.SetActive(true);
            
            // WatchAdsClaimClicked later fetches this NumberAnimation with GetComponent, so the
            // component exists only after InitWith ran with success.
            rewardText.gameObject.AddComponent<NumberAnimation>().Init("+");
            
            watchAdsClaim.SetActive(true);
            // The multi_claim_title text is formatted with the lower and upper multiplier from
            // MultiClaimRange.
            watchAdsClaimText.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("multi_claim_title"), Constant.MultiClaimRange[0], Constant.MultiClaimRange[1]);
            skipObject.SetActive(false);
        }
        else
        {
            failView.SetActive(true);
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("level_failed");
            watchAdsDiamondsText.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("multi_diamonds_title"), Constant.MultiDiamondsRange[0], Constant.MultiDiamondsRange[1]);
            
            // The skip button appears from the third failure on (GetFailCount of 3 or more).
            if (UnitySingleton<GameMan>.Instance.GetFailCount() >= 3)
            {
                skipObject.SetActive(true);
            }
            else
            {
                skipObject.SetActive(false);
            }
        }

        //礼包界面
        ndWheel.SetActive(false);
        ndSkin.SetActive(false);
        ndCard.SetActive(false);

        // The gift choice cycles with resultCount: remainder 0 or 2 tries a skin and falls back to
        // the card, and remainder 1 shows the card. For example, resultCount 4 gives remainder 1,
        // so the card.
        if (UnitySingleton<PopupMan>.Instance.resultCount % 3 == 0 || UnitySingleton<PopupMan>.Instance.resultCount % 3 == 2)
        {
            // Range(0, 100) yields 0 to 99, and values 41 to 99 pick an egg skin, so about 59 in
            // 100 results offer an egg skin and the rest a wall skin.
            ItemType itemType = Random.Range(0, 100) > 40 ? ItemType.EGG_SKIN : ItemType.WALL_SKIN;
            SkinConfig config = UnitySingleton<PopupMan>.Instance.GetRandomSkinConfig(itemType);
            if(config != null)
            {
                ItemConfig item = new ItemConfig();
                item.count = 1;
                item.type = itemType;
                item.skinConfig = config;
                item.image = config.image;

                randomItemType = itemType;
                randomSkinConfig = config;
                
                ndSkin.SetActive(true);
                spSkin.GetComponent<Image>().sprite = item.GetSprite();
                spSkin.GetComponent<Image>().SetNativeSize();
                
                // Wall skins are drawn at 0.8 of their native size; egg skins keep their native
                // size.
                if (itemType == ItemType.SKIN || itemType == ItemType.WALL_SKIN)
                {
                    spSkin.transform.localScale = Vector3.one * 0.8f;
                }
            }
            else
            {
                ndCard.SetActive(true);
            }
            
        }
        else if (UnitySingleton<PopupMan>.Instance.resultCount % 3 == 1)
        {
            ndCard.SetActive(true);
        }

        isClaiming = true;
        // After 0.3 s the base reward is paid on success and claims unlock. The pass popup is
        // tried first, an interstitial only if it returns false, and the notification and rate
        // prompts only if both return false and the level was passed.
        DOTween.Sequence().AppendInterval(0.3f).AppendCallback(() =>
        {
            if (success)
            {
                UnitySingleton<PlayerMan>.Instance.AddDiamonds(Constant.LevelFinishReward, "pass");
            }
            isClaiming = false;
            
            //首刷最后一个界面显示礼包
            if (!UnitySingleton<PopupMan>.Instance.TryShowPassPopup())
            {
                if (!UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Pass))
                {
                    if (success)
                    {
                        UnitySingleton<GameMan>.Instance.ShowNotification();
                        UnitySingleton<GameMan>.Instance.ShowRate();
                    }
                }
            }
        }).Play();
    }

    /// <summary>
    /// Shared exit for claims and Next: closes the dialog, loads MergeScene, then requests a Pass
    /// interstitial.
    /// </summary>
    public void CloseAndEnterNext()
    {
        Close();
        SceneManager.LoadScene("MergeScene");
        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Pass);
    }

    public void ClaimClicked()
    {
        if (isClaiming) return;
        isClaiming = true;
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        // Passing the base amount makes ShowClaimAnim add nothing more, since InitWith already
        // paid it.
        ShowClaimAnim(Constant.LevelFinishReward, CloseAndEnterNext);
    }


    public void WatchAdsClaimClicked()
    {
        if (isClaiming) return;
        isClaiming = true;
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // A multiplier above 0 plays a count-up from the base to base times multi and then claims
        // that total; 0 or less unlocks the buttons so the player can tap again.
        UnitySingleton<StoreMan>.Instance.CheckAndGetRandomMulti("multi_claim", (multi) =>
        {
            if (multi > 0)
            {
                UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("scroll");
                UnitySingleton<AudioPlayer>.Instance.VibrateLong();
                rewardText.GetComponent<NumberAnimation>().PlayNumAnim(Constant.LevelFinishReward, Constant.LevelFinishReward * multi, () =>
                {
                    ShowClaimAnim(Constant.LevelFinishReward * multi, CloseAndEnterNext);
                });
            }
            else
            {
                isClaiming = false;
            }
        });
    }
    
    public void WatchAdsDiamondClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // Has no isClaiming guard, and the completion callback does nothing in this view.
        UnitySingleton<StoreMan>.Instance.CheckAndGetRandomDiamonds("random_diamonds", () =>
        {
            
        });
    }

    public void ContinueClicked()
    {
        if (isClaiming) return;
        isClaiming = true;
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // After a watched revive video, continueAction runs before the dialog closes; a declined
        // video unlocks the buttons.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("revive", (watched) =>
        {
            if (watched)
            {
                if (continueAction != null) continueAction();
                Close();
            }
            else
            {
                isClaiming = false;
            }
        });
    }
    
    /// <summary>
    /// Reloads GameScene directly, with no ad request.
    /// </summary>
    public void RestartClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        SceneManager.LoadScene("GameScene");
    }
    
    public void SkipClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // The dialog is not closed here; a rewarded video hands over to GameMan.SkipLevel.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("skip", rewarded =>
        {
            if (rewarded)
            {
                UnitySingleton<GameMan>.Instance.SkipLevel();
            }
        });
    }
    
    public void NextClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<AudioPlayer>.Instance.Vibrate("Light");
        CloseAndEnterNext();
    }

    /// <summary>
    /// Flies 10 DiamondView items from startEffect to endEffect. Callback value 0 pays
    /// rewardDiamonds minus LevelFinishReward, and value 1 runs endAction after another second. For
    /// a multiplier of 3, this pays 2 times LevelFinishReward here, making 3 in total with the
    /// base.
    /// </summary>
    public void ShowClaimAnim(int rewardDiamonds, System.Action endAction)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/DiamondView");
        UnitySingleton<EffectMan>.Instance.Play(EffectType.DAILY_COINS, prefab,
            startEffect.transform.position, endEffect.transform.position, 10, (num) =>
            {
                if (num == 0)
                {
                    //通关奖励在结算时已经发放，这里只补上倍数的部分
                    UnitySingleton<PlayerMan>.Instance.AddDiamonds(rewardDiamonds - Constant.LevelFinishReward, "pass");
                }
                else if (num == 1)
                {
                    DOTween.Sequence().AppendInterval(1f).AppendCallback(() =>
                    {
                        if (endAction != null) endAction();
                    });
                }
            });
    }

    public void CardClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("result_card", (rewarded) =>
        {
            if (rewarded)
            {
                CardComponent.CreateAndPop(() =>
                {
                    
                });
            }
        });
    }
    
    public void WheelClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("result_wheel", rewarded =>
        {
            if (rewarded)
            {
                WheelComponent.CreateAndPop(WheelType.BOX, null, wheeled =>
                {
                    
                });
            }
        });
    }
    
    public void SkinClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        // No skin was offered for this result, so there is nothing to grant.
        if (randomSkinConfig == null) return;
        
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("result_skin", rewarded =>
        {
            if (rewarded)
            {
                // Grants the skin, marks it claimed and equips it, then shows it with the
                // get_limit_skin text.
                UnitySingleton<PlayerMan>.Instance.SetSkinTime(randomItemType, randomSkinConfig.id);
                UnitySingleton<PlayerMan>.Instance.SetClaimedSkin(randomSkinConfig.id, randomItemType);
                UnitySingleton<PlayerMan>.Instance.SetCurrentSkinId(randomSkinConfig.id, randomItemType);

                GetItemComponent.CreateAndPop(
                    Resources.Load<SpriteAtlas>(UnitySingleton<GameMan>.Instance.GetItemAtlasName(randomItemType)).GetSprite(randomSkinConfig.image), 
                    LocalizationManager.GetTranslation("get_limit_skin"),
                    w => {}    
                );

                // Hiding the gift root stops the same skin from being claimed twice.
                ndGiftRoot.SetActive(false);
            }
        });
    }
    
    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }
    
    /// <summary>
    /// Home and Close skip the interstitial that CloseAndEnterNext requests.
    /// </summary>
    public void HomeClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        SceneManager.LoadScene("MergeScene");
    }
    
    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject);
    }
    
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
    }
    
    /// <summary>
    /// Instantiates Prefabs/ResultView and runs InitWith before Popup, so the views, the gift and
    /// the delayed reward are set up as the dialog appears.
    /// </summary>
    public static void CreateAndPop(bool success, System.Action continueAction)
    {
        var go = Instantiate(Resources.Load<GameObject>("Prefabs/ResultView"));
        var comp = go.GetComponent<ResultComponent>();
        comp.InitWith(success, continueAction);
        comp.Popup();
    }
}
