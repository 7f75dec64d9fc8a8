/*
 * Pause dialog loaded from Prefabs/PauseView. CreateAndPop stores the resume and restart actions,
 * then shows the dialog through DialogManager; each button plays a sound, runs its action if set
 * and then closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseComponent : MonoBehaviour
{
    public Button btnResume;
    public Button btnRestart;

    /// <summary>
    /// Either action may be null; the click handlers skip a null action but still close.
    /// </summary>
    private System.Action resumeAction;
    private System.Action restartAction;
    
    public void InitWith(System.Action resume, System.Action restart)
    {
        resumeAction = resume;
        restartAction = restart;
    }

    public void ResumeClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        if (resumeAction != null) resumeAction();
        Close();
    }

    /// <summary>
    /// Restart runs the caller's action first, then requests an interstitial at the Refresh place,
    /// and closes the dialog last.
    /// </summary>
    public void RestartClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        if (restartAction != null) restartAction();
        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Refresh);
        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject);
    }
    
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
    }
    
    public static void CreateAndPop(System.Action resume, System.Action restart)
    {
        var go = Instantiate(Resources.Load<GameObject>("Prefabs/PauseView"));
        var comp = go.GetComponent<PauseComponent>();
        comp.InitWith(resume, restart);
        comp.Popup();
    }
}
