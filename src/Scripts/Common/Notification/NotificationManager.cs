/*
 * Wraps local notifications as a singleton: registering, scheduling and cancelling each forward to
 * the same-named static method on the Java bridge through AndroidUtils.
 */
using System.Runtime.InteropServices;

public class NotificationManager : UnitySingleton<NotificationManager> {
    #region DLLImports
    [DllImport("__Internal")]
    private static extern void registerNotification();

    [DllImport("__Internal")]
    private static extern void scheduleNotification(int timeFromNow, string alertText, string alertAction, int badgeNumber);

    [DllImport("__Internal")]
    private static extern void unscheduleNotification();

    #endregion

    public void RegisterNotification() {
        AndroidUtils.Instance.CallStatic("registerNotification");
    }

    /// <summary>
    /// The four values are boxed into the params array in this order, so the Java method's
    /// parameter order must match it.
    /// </summary>
    public void ScheduleNotification(int timeFromNow, string alertText, string alertAction, int badgeNumber) {
        AndroidUtils.Instance.CallStatic("scheduleNotification", timeFromNow, alertText, alertAction, badgeNumber);
    }

    public void UnscheduleNotification() {
        AndroidUtils.Instance.CallStatic("unscheduleNotification");
    }
}
