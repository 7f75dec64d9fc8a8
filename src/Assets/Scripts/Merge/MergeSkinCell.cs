/*
 * Fills one row of the skin shop and handles its buy buttons. Refresh hides every button, then
 * shows exactly one chosen from the skin id relative to the highest unlocked skin id, sets the
 * name, income per second and price labels, and picks the outline or normal material. Each
 * purchase handler asks MergeMan to buy, dispatches a slot refresh for the returned slot and
 * redraws the row. Rows also redraw on the UpdateSkin event, registered in Start and removed in
 * OnDestroy.
 */
using I2.Loc;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

public class MergeSkinCell : MonoBehaviour
{
    public Image spSkin;
    public Text lbIncomeSpeed;
    public Text lbSkinName;
    public Text lbCostCoins;
    public Text lbCostDiamonds;

    public GameObject ndCoinsButton;
    public GameObject ndDiamondsButton;
    public GameObject ndLockButton;
    public GameObject ndFreeButton;

    public Material outlineMaterial;
    public Material normalMaterial;

    MergeSkinConfig skinCfg;

    void Start()
    {
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateSkin", OnUpdateSkin);
    }

    void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateSkin", OnUpdateSkin);
    }

    public void SetMergeSkinConfig(MergeSkinConfig mergeSkinConfig)
    {
        skinCfg = mergeSkinConfig;
        Refresh();
    }

    public void Refresh()
    {
        ndCoinsButton.SetActive(false);
        ndDiamondsButton.SetActive(false);
        ndLockButton.SetActive(false);
        ndFreeButton.SetActive(false);
        spSkin.gameObject.SetActive(true);

        // True only for skins above the unlocked maximum, which are shown as unknown with the
        // outline material.
        var outline = false;

        lbSkinName.text = "LV." + skinCfg.id + " " + skinCfg.GetName();

        var unlockedMaxSkinId = UnitySingleton<MergeMan>.Instance.GetMergeStorageData().unlockedMaxSkinId;
        var skinId = skinCfg.id;

        lbIncomeSpeed.text = UnitySingleton<Utils>.Instance.GetCommaNum(UnitySingleton<MergeMan>.Instance.GetIncomeCoinsWithSkinCfg(skinCfg), false) + "/" + LocalizationManager.GetTranslation("second_title");

        // Skin 1 is always sold for coins, whatever the unlock state.
        if (skinId == 1)
        {
            ndCoinsButton.SetActive(true);
            lbCostCoins.text = UnitySingleton<Utils>.Instance.GetCommaNum(UnitySingleton<MergeMan>.Instance.GetSkinPrice(skinCfg.id), false);
        }
        else
        {
            // With unlockedMaxSkinId 10: ids 11 and up are locked and shown as "???", 9 and 10 are
            // locked but named, 7 and 8 are sold for diamonds, and lower ids are sold for coins
            // unless one equals currentFreeSkinId, which gets the free button.
            if (skinId > unlockedMaxSkinId)
            {
                ndLockButton.SetActive(true);
                lbIncomeSpeed.text = "???/" + LocalizationManager.GetTranslation("second_title");
                lbSkinName.text = "???";
                outline = true;
            }
            else if (skinId > unlockedMaxSkinId - 2)
            {
                ndLockButton.SetActive(true);
            }
            else if (skinId > unlockedMaxSkinId - 4)
            {
                ndDiamondsButton.SetActive(true);
                lbCostDiamonds.text = UnitySingleton<Utils>.Instance.GetCommaNum(UnitySingleton<MergeMan>.Instance.GetSkinDiamondPrice(skinCfg.id), false);
            }
            else if (skinCfg.id == UnitySingleton<MergeMan>.Instance.currentFreeSkinId)
            {
                ndFreeButton.SetActive(true);
            }
            else
            {
                ndCoinsButton.SetActive(true);
                lbCostCoins.text = UnitySingleton<Utils>.Instance.GetCommaNum(UnitySingleton<MergeMan>.Instance.GetSkinPrice(skinCfg.id), false);
            }


        }

        UnitySingleton<Utils>.Instance.UpdateSkin(spSkin, skinCfg.id);

        if (outline)
        {
            spSkin.material = outlineMaterial;
        } else
        {
            spSkin.material = normalMaterial;
        }

    }

    public void DiamondClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        if (UnitySingleton<MergeMan>.Instance.IsDiamondEnough(skinCfg.id))
        {
            var slotId = UnitySingleton<MergeMan>.Instance.PurchaseSkinWithDiamonds(skinCfg.id);
           
            // A slot id above zero means the skin was placed; any other value is treated as a full
            // slot area, with the lack sound and a tip.
            if (slotId > 0)
            {
                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, UnitySingleton<MergeMan>.Instance.GetSlotIdEvent(slotId));
                Refresh();
            }
            else
            {
                UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("lack_coins");
                TipsComponent.CreateAndPop(LocalizationManager.GetTranslation("slot_region_is_full"));
            }
        }
        else
        {
            // Too few diamonds opens the diamond shortage popup instead of buying.
            LackDiamondsComponent.CreateAndPop();
        }
    }

    public void CoinsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        if (UnitySingleton<MergeMan>.Instance.IsCoinsEnough(skinCfg.id))
        {
            var slotId = UnitySingleton<MergeMan>.Instance.PurchaseSkin(skinCfg.id);
            
            if (slotId > 0)
            {
                UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.REFRESH_SLOT, UnitySingleton<MergeMan>.Instance.GetSlotIdEvent(slotId));
                Refresh();
            } else
            {
                UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("lack_coins");
                TipsComponent.CreateAndPop(LocalizationManager.GetTranslation("slot_region_is_full"));
            }
        }
        else
        {
            // A coin shortage is handed to MergeMan with an empty callback, so the row is not
            // redrawn here.
            UnitySingleton<MergeMan>.Instance.PopupLackCoins(skinCfg.id, () => { });
        }
    }

    public void WatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // After the ad purchase calls back, the free skin id is reset and the row redrawn to
        // match.
        UnitySingleton<MergeMan>.Instance.PurchaseSkinWatchAds(skinCfg.id, () =>
        {
            UnitySingleton<MergeMan>.Instance.ResetCurrentFreeSkinId();
            Refresh();
        });
    }

    void OnUpdateSkin(TTEvent e)
    {
        Refresh();
    }
}
