/*
 * Opens the skin shop as a recycling list with one MergeSkinCell row per entry in the config's
 * merge skin list. InitWith has MergeMan select the current free skin before the rows are built,
 * then scrolls toward the highest unlocked skin. Close runs the dialog close, an interstitial and
 * then the caller's action.
 */
using I2.Loc;
using SuperScrollView;
using System;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

public class MergeStoreComponent : MonoBehaviour
{
    public LoopListView2 mLoopListView;

    Action closeAction;

    List<MergeSkinConfig> mergeSkinConfigs;

    public void InitWith(Action action)
    {
        UnitySingleton<MergeMan>.Instance.SelectFreeSkinId();
        closeAction = action;
        mergeSkinConfigs = UnitySingleton<ConfigMan>.Instance.mergeSkinList;
        mLoopListView.InitListView(mergeSkinConfigs.Count, OnGetItemByIndex);
        // Scrolls to eight rows before the highest unlocked id, clamped at 0; max id 12 moves the
        // panel to index 4, max id 5 to index 0.
        int index = UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() - 8;
        if (index < 0)
        {
            index = 0;
        }
        mLoopListView.MovePanelToItemIndex(index, 0);
    }

    LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
    {
        // Out-of-range indexes and null configs produce no row.
        if (index < 0 || index >= mergeSkinConfigs.Count)
        {
            return null;
        }
        var skinCfg = mergeSkinConfigs[index];
        if (skinCfg == null)
        {
            return null;
        }
        // Rows come from the "ShopItem" prefab and may be reused, so SetMergeSkinConfig redraws
        // every field and resets every button each time.
        LoopListViewItem2 item = listView.NewListViewItem("ShopItem");
        MergeSkinCell itemScript = item.GetComponent<MergeSkinCell>();
        if (item.IsInitHandlerCalled == false)
        {
            item.IsInitHandlerCalled = true;
        }
        itemScript.SetMergeSkinConfig(skinCfg);
        return item;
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
        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
        closeAction?.Invoke();
    }


    public static void CreateAndPop(Action action)
    {
        var obj = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/ShopView"));
        MergeStoreComponent comp = obj.GetComponent<MergeStoreComponent>();
        comp.InitWith(action);
        comp.Popup();
    }
}
