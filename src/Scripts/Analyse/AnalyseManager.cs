/*
 * Forwards analytics to native static methods through AndroidUtils: login, named events with
 * string parameters, virtual currency gains and spends, the player's level and achieved levels.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using UnityEngine;

public class AnalyseManager : UnitySingleton<AnalyseManager> {
    #region DLLImports
    [DllImport("__Internal")]
    private static extern void addVirtualCurrency(string reason, int value);

    [DllImport("__Internal")]
    private static extern void consumeVirtualCurrency(string itemName, int itemCount, int virtualCurrency);

    [DllImport("__Internal")]
    private static extern void trackLogin();

    [DllImport("__Internal")]
    private static extern void trackEvent(string name, string info);

    [DllImport("__Internal")]
    private static extern void setPlayerLevel(int level);

    [DllImport("__Internal")]
    private static extern void trackLevelAchieved(string level);

    #endregion

    public void TrackLoginEvent() {
        AndroidUtils.Instance.CallStatic("trackLogin");
    }

    public void TrackEvent(string name) {
        // Sends an empty parameter object.
        TrackEvent(name, new Dictionary<string, string>());
    }

    public void TrackEvent(string name, Dictionary<string, string> param) {
        // Json.NET turns the parameters into one JSON object string, e.g. {"name":"pass"}; an
        // empty dictionary sends {}.
        var info = JsonConvert.SerializeObject(param);
        Debug.Log("trackEvent:" + name + ",param:" + info);
        AndroidUtils.Instance.CallStatic("trackEvent", name, info);
    }

    public void AddVirtualCurrency(string reason, int value) {
        // Currency amounts are widened to double for the native call.
        AndroidUtils.Instance.CallStatic("addVirtualCurrency", reason, (double)value);
    }

    public void ConsumeVirtualCurrency(string itemName, int itemCount, int virtualCurrency) {
        AndroidUtils.Instance.CallStatic("consumeVirtualCurrency", itemName, itemCount, (double)virtualCurrency);
    }

    public void TrackPlayerLevel(int level) {
        AndroidUtils.Instance.CallStatic("setPlayerLevel", level);
    }

    public void TrackLevelAchieved(int level) {
        // Sends the level as its decimal string, e.g. 12 becomes "12".
        AndroidUtils.Instance.CallStatic("trackLevelAchieved", "" + level);
    }
}
