/*
 * Not-enough-diamonds dialog offering a rewarded video worth Constant.WatchAdsDiamonds. OK only
 * starts the video and leaves the dialog open. Closing runs the optional action first, then closes
 * the dialog and requests a merge interstitial.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class LackDiamondsComponent : MonoBehaviour
{
    public Text diamondText;

    private System.Action endAction;

    public void InitWith(System.Action action)
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("warning");
        diamondText.text = "+" + Constant.WatchAdsDiamonds;
        endAction = action;
    }

    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        // With a null callback, this dialog does nothing with the video result.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("lack_diamonds", null);
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    // basic stuff
    public void Popup()
    {
        var dict = new Dictionary<string, string> { };
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, dict);
    }

    public void Close()
    {
        // Unlike GetItemComponent, the end action runs before the close request.
        if (endAction != null)
        {
            endAction();
        }
        UnitySingleton<DialogManager>.Instance.Close(gameObject);

        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
    }

    /// <summary>
    /// action defaults to null, in which case Close skips it.
    /// </summary>
    public static void CreateAndPop(System.Action action = null)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/LackDiamondsView");
        var go = Object.Instantiate(prefab);
        var component = go.GetComponent<LackDiamondsComponent>();
        component.InitWith(action);
        component.Popup();
    }
}
