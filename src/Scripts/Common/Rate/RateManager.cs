/*
 * Forwards app rating and in-app review requests to static methods on the Java bridge via
 * AndroidUtils.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class RateManager : UnitySingleton<RateManager> {
    #region DLLImports
    [DllImport("__Internal")]
    private static extern void initRateParams(int usesUntilPrompt, int eventsUntilPrompt, float daysUntilPrompt, float remindPeriod, bool promptAtLaunch);

    [DllImport("__Internal")]
    private static extern void launchAppReview();

    [DllImport("__Internal")]
    private static extern void launchRate();

    #endregion

    /// <summary>
    /// Has no body, so calling it sets up nothing.
    /// </summary>
    public void Init() {
    }

    public void Rate() {
        AndroidUtils.Instance.CallStatic("launchRate");
    }

    public void LaunchAppReview() {
        AndroidUtils.Instance.CallStatic("launchAppReview");
    }
}
