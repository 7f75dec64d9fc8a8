/*
 * Item reward dialog with three setups, each using its own prefab: a plain sprite with text, an
 * unlocked merge skin, and a box offer with a watch-ad button. Every exit goes through Close,
 * which closes the dialog, passes watched to endAction and then requests a merge interstitial.
 * watched becomes true only after a rewarded video reports success, so endAction can tell a plain
 * close from an ad-backed one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GetItemComponent : MonoBehaviour
{
    public Text itemCount;
    public Image itemImage;
    public Text buttonText;

    private System.Action<bool> endAction;
    private bool watched;

    public void InitWith(Sprite sprite, string desc, System.Action<bool> action) {
        endAction = action;
        itemCount.text = desc;
        itemImage.sprite = sprite;
        itemImage.SetNativeSize();
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("get_items");
    }

    public void InitWith(MergeSkinConfig mergeSkinConfig, System.Action<bool> action)
    {
        endAction = action;
        // The image comes from the skin id, and the text reads LV.4 followed by the skin name for
        // id 4.
        UnitySingleton<Utils>.Instance.UpdateSkin(itemImage, mergeSkinConfig.id);
        itemImage.SetNativeSize();
        itemCount.text = "LV." + mergeSkinConfig.id + " " + mergeSkinConfig.GetName();
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("get_items");
    }

    /// <summary>
    /// Reward key sent with the rewarded video; it stays empty unless the watch-ads setup is used.
    /// </summary>
    private string rewardName = "";
    public void InitWith(Sprite sprite, string desc, string buttonDesc, float spriteScale, string name, System.Action<bool> action)
    {
        rewardName = name;
        endAction = action;
        itemCount.text = desc;
        itemImage.sprite = sprite;
        itemImage.SetNativeSize();
        // Scale is applied after SetNativeSize, so spriteScale multiplies the native size; 0.5
        // halves it.
        itemImage.transform.localScale = Vector3.one * spriteScale;
        buttonText.text = buttonDesc;
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("open_box");
    }

    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void OnWatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // The first click plays the video and closes only when it reports a reward. watched is set
        // before Close so that endAction receives true. A failed video leaves the dialog open.
        // Once watched is true, a click just closes.
        if (!watched)
            UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo(rewardName, (w) =>
            {
                if (w)
                {
                    watched = true;
                    Close();
                }
            });
        else
            Close();
    }

    // basic stuff
    public void Popup()
    {
        var dict = new Dictionary<string, string> { };
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, dict);
    }

    /// <summary>
    /// endAction runs after the close request and before the interstitial.
    /// </summary>
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
        if (endAction != null)
        {
            endAction(watched);
        }

        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
    }

    public static void CreateAndPop(Sprite sprite, string desc, System.Action<bool> endAction)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/GetItemView");
        var go = Object.Instantiate(prefab);
        var component = go.GetComponent<GetItemComponent>();
        component.InitWith(sprite, desc, endAction);
        component.Popup();
    }

    public static void CreateAndPopUnlockSkin(MergeSkinConfig mergeSkinConfig, System.Action<bool> endAction)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/Merge/NewSkin");
        var go = Object.Instantiate(prefab);
        var component = go.GetComponent<GetItemComponent>();
        component.InitWith(mergeSkinConfig, endAction);
        component.Popup();
    }

    public static void CreateAndPopWatchAds(Sprite sprite, string desc, string buttonDesc, float spriteScale, string rewardName, System.Action<bool> endAction)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/BoxView");
        var go = Object.Instantiate(prefab);
        var component = go.GetComponent<GetItemComponent>();
        component.InitWith(sprite, desc, buttonDesc, spriteScale, rewardName, endAction);
        component.Popup();
    }
}
