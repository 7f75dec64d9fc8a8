/*
 * Receives ad lifecycle messages sent from native code by method name and passes them to
 * AdsManager, keeping the receiving object alive across scene loads.
 */
using Newtonsoft.Json;
using UnityEngine;

public class NativeCallBack : MonoBehaviour {
    private static bool _inited;
    /// <summary>
    /// The static flag lets only the first instance persist; later instances get no
    /// DontDestroyOnLoad and stay bound to their scene.
    /// </summary>
    void Awake() {
        if (!_inited) {
            _inited = true;
            DontDestroyOnLoad(gameObject);
        }
    }

	public void onInterstitialAdFinished (string info){
        AdsManager.Instance.OnAdFinished(info);
    }

    public void onVideoAdFinished(string info)
    {
        Debug.Log("NativeCallBack onVideoAdFinished");
        AdsManager.Instance.OnVideoAdFinished(info);
    }

    public void onShowVideoAdBegin(string info)
    {
        Debug.Log("NativeCallBack onShowVideoAdBegin");
        // The info string is ignored here.
        AdsManager.Instance.OnShowVideoAdBegin();
    }

    public void onShowVideoAdEnd(string info)
    {
        AdsManager.Instance.OnShowVideoAdEnd();
    }
}
