/*
 * Settings dialog with on/off icons for sound effects and vibration, whose state is read from and
 * written to AudioPlayer. Each toggle flips the current AudioPlayer value and then re-reads it to
 * update the icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingComponent : MonoBehaviour
{
    public GameObject ndAudioOn;
    public GameObject ndAudioOff;
    public GameObject ndVibrateOn;
    public GameObject ndVibrateOff;
    public Text  lblVersion;
    
    public void InitWith()
    {
        UpdateAudio();
        UpdateVibrate();

        lblVersion.text = "v" + "1.0.0";

    }
    
    public void AudioClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<AudioPlayer>.Instance.SetEffectOn(!UnitySingleton<AudioPlayer>.Instance.IsEffectOn());
        UpdateAudio();
    }

    public void VibrateClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<AudioPlayer>.Instance.SetVibrateOn(!UnitySingleton<AudioPlayer>.Instance.IsVibrateOn());
        UpdateVibrate();
    }
    
    /// <summary>
    /// Exactly one of the on and off nodes is active, matching AudioPlayer's state.
    /// </summary>
    private void UpdateAudio()
    {
        var isOn = UnitySingleton<AudioPlayer>.Instance.IsEffectOn();
        ndAudioOn.SetActive(isOn);
        ndAudioOff.SetActive(!isOn);
    }

    private void UpdateVibrate()
    {
        var isOn = UnitySingleton<AudioPlayer>.Instance.IsVibrateOn();
        ndVibrateOn.SetActive(isOn);
        ndVibrateOff.SetActive(!isOn);
    }
    
    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }
    
    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject);
    }
    
    /// <summary>
    /// Every close, including CloseClicked, also requests an interstitial at the Merge place after
    /// the dialog is removed.
    /// </summary>
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
    }
    
    /// <summary>
    /// InitWith runs before Popup, so the icons show the current state from the first frame.
    /// </summary>
    public static void CreateAndPop()
    {
        var go = Instantiate(Resources.Load<GameObject>("Prefabs/SettingView"));
        var comp = go.GetComponent<SettingComponent>();
        comp.InitWith();
        comp.Popup();
    }
}
