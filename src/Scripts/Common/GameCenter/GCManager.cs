/*
 * Provides leaderboard access as a singleton, forwarding score reports and leaderboard display by
 * key to same-named static methods on the Java bridge held by AndroidUtils.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class GCManager : UnitySingleton<GCManager> {
    #region DLLImports
    [DllImport("__Internal")]
    private static extern bool isGameCenterAvailable();

    [DllImport("__Internal")]
    private static extern void reportScore(int score, string leaderBoardKey);

    [DllImport("__Internal")]
    private static extern void showLeaderboard(string leaderBoardKey);

    #endregion

    /// <summary>
    /// Returns false unconditionally; no native availability check is made.
    /// </summary>
    public bool IsGameCenterAvailable() {
        return false;
    }

    /// <summary>
    /// Score and key pass through unchanged as the Java method's two arguments.
    /// </summary>
    public void ReportScore(int score, string leaderBoardKey) {
        AndroidUtils.Instance.CallStatic("reportScore", score, leaderBoardKey);
    }

    public void ShowLeaderboard(string leaderBoardKey) {
        AndroidUtils.Instance.CallStatic("showLeaderboard", leaderBoardKey);
    }
}
