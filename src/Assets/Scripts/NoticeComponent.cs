/*
 * Shows a modal notice built from the Prefabs/NoticeView prefab, in either a one-button layout
 * (InitWithYes) or a two-button layout (InitWithYesNo). The Init methods fill the labels and store
 * okCallback and noCallback. Each click handler plays the button sound, closes the view through
 * DialogManager, and only then runs the stored callback. The static CreateAndPop helpers
 * instantiate, Init and Popup in that order, so the labels are set before the dialog is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticeComponent : MonoBehaviour
{
    public GameObject          ndYesNoParent;
    public GameObject          ndYesParent;
    public Text                lbYes;
    public Text                lbNo;
    public Text                lbOk;
    public Text                lbTitle;
    public Text                lbInfo;
    public GameObject          ndClose;
    public System.Action       okCallback;
    public System.Action       noCallback;
    
    /// <summary>
    /// Shows only the single-button group; ndClose keeps the prefab's state and noCallback is not
    /// touched.
    /// </summary>
    public void InitWithYes(
        string info, System.Action okAction, string button
    )
    {
        ndYesNoParent.SetActive(false);
        ndYesParent.SetActive(true);
        lbInfo.text = info;
        okCallback = okAction;

        lbOk.text = button;
    }

    public void InitWithYesNo(string info, string yesInfo, string cancelInfo, System.Action okAction, System.Action noAction)
    {
        ndYesNoParent.SetActive(true);
        ndYesParent.SetActive(false);
        lbYes.text = yesInfo;
        lbNo.text  = cancelInfo;
        okCallback = okAction;
        noCallback = noAction;
        lbInfo.text = info;
        // The two-button layout hides the close button, so the only ways out are the yes and no
        // buttons.
        ndClose.SetActive(false);
    }

    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (okCallback != null) okCallback();
    }

    /// <summary>
    /// Closing runs okCallback, the same as OK or confirm, so dismissing a one-button notice counts
    /// as accepting it.
    /// </summary>
    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (okCallback != null) okCallback();
    }

    public void CancelClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (noCallback != null) noCallback();
    }
    
    public void ConfirmClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
        if (okCallback != null) okCallback();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject);
    }
    
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
    }

    public static void CreateAndPopYes(string info, System.Action okAction = null)
    {
        var go = Instantiate(Resources.Load<GameObject>("Prefabs/NoticeView"));
        var comp = go.GetComponent<NoticeComponent>();
        // Without a button label, the OK text comes from the ok_title localization key.
        comp.InitWithYes(info, okAction, I2.Loc.LocalizationManager.GetTranslation("ok_title"));
        comp.Popup();
    }
    
    public static void CreateAndPopYes(string info, System.Action okAction, string button)
    {
        var go = Instantiate(Resources.Load<GameObject>("Prefabs/NoticeView"));
        var comp = go.GetComponent<NoticeComponent>();
        comp.InitWithYes(info, okAction, button);
        comp.Popup();
    }
    
    public static void CreateAndPopYesNo(string info, string yesInfo, string cancelInfo, System.Action okAction, System.Action noAction)
    {
        var go = Instantiate(Resources.Load<GameObject>("Prefabs/NoticeView"));
        var comp = go.GetComponent<NoticeComponent>();
        comp.InitWithYesNo(info, yesInfo, cancelInfo, okAction, noAction);
        comp.Popup();
    }
}
