/// <summary>
/// Drives the app lifecycle. StartGame runs its setup chain once: config reload, player data,
/// analytics login, server config and the pad speed change. It then clears pending notifications.
/// OnGameHide schedules local notifications, broadcasts GameHide and records the leave time, and
/// OnGameShow cancels those notifications and refreshes MergeMan's 2X buff and offline display.
/// </summary>
public class LogicMan : UnitySingleton<LogicMan>
{
    private bool started;

	public void StartGame()
	{
        // started turns repeated calls into no-ops, so the setup chain runs once per instance.
        if (started)
            return;
        started = true;
        UnitySingleton<ConfigMan>.Instance.Reload();
        UnitySingleton<PlayerMan>.Instance.InitData();
        UnitySingleton<GCManager>.Instance.IsGameCenterAvailable();
        UnitySingleton<AnalyseManager>.Instance.TrackLoginEvent();
        UnitySingleton<ConfigMan>.Instance.RequestServerCfg();
        if (UnitySingleton<Utils>.Instance.IsPad())
        {
            //实际像素 1334
            //逻辑宽度 750  Pad:1536   速度要加快 2倍 多一点
            UnitySingleton<EffectMan>.Instance.moveSpeed = 3000;
        }
        UnitySingleton<NotificationManager>.Instance.UnscheduleNotification();
        UnitySingleton<MergeMan>.Instance.Update2XBufTime();
    }

	public void OnGameHide()
	{
        // state change to background
        ScheduleNotifications();
		UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.GameHide, null);
        UnitySingleton<PlayerMan>.Instance.UpdateLastLeaveTime();        
    }

	public void OnGameShow()
	{
        // Cancels the notifications OnGameHide queued when the app returns to the foreground.
        UnitySingleton<NotificationManager>.Instance.UnscheduleNotification();
        UnitySingleton<MergeMan>.Instance.Update2XBufTime();
        UnitySingleton<MergeMan>.Instance.ShowOffline();
    }

	private void ScheduleNotifications()
	{
        // random notification
        int randomTime = UnityEngine.Random.Range(30, 120) * 60;

        int index = 1;

        UnitySingleton<NotificationManager>.Instance.ScheduleNotification(randomTime, I2.Loc.LocalizationManager.GetTranslation("offline_is_ready"), I2.Loc.LocalizationManager.GetTranslation("app_name"), index++);

        int enoughTime = 6 * Constant.OneHourSeconds;
        UnitySingleton<NotificationManager>.Instance.ScheduleNotification(enoughTime, I2.Loc.LocalizationManager.GetTranslation("offline_is_enough"), I2.Loc.LocalizationManager.GetTranslation("app_name"), index++);

        long nowTime = UnitySingleton<Utils>.Instance.GetTotalMilliseconds(System.DateTime.Now);
        long day = UnitySingleton<Utils>.Instance.GetDayByTs(nowTime);
        bool todayClaimed = UnitySingleton<PlayerMan>.Instance.player.lastClaimDailyBonusDay >= day;
        long noticeSeconds = 0;
        if (todayClaimed == true)
		{
            // Only when today's bonus is already claimed: the time to the next day boundary ((day
            // + 1) × DayInSeconds × 1000 − nowTime, divided back by 1000) plus 13 hours; otherwise
            // noticeSeconds stays 0.
            noticeSeconds = ((day + 1) * Constant.DayInSeconds * 1000 - nowTime) / 1000 + 13 * Constant.OneHourSeconds;
        }
        {
            // Runs whether or not the bonus was claimed; the 2-hour floor turns the unclaimed case
            // (0) into a reminder at 2 hours.
            if (noticeSeconds <= 2 * Constant.OneHourSeconds)
            {
                noticeSeconds = 2 * Constant.OneHourSeconds;
            }
            UnitySingleton<NotificationManager>.Instance.ScheduleNotification((int)noticeSeconds, I2.Loc.LocalizationManager.GetTranslation("noti_daily_bonus"), I2.Loc.LocalizationManager.GetTranslation("app_name"), index++);
        }
        {
            // Follow-ups start after the latest of the three earlier delays, at +1, 3, 7, 15 and
            // 30 days, with texts noti_tips1..noti_tips5; index keeps the ids 1..8 distinct.
            int maxNotification = (int)System.Math.Max(System.Math.Max(randomTime, noticeSeconds), enoughTime);
            int[] days = new int[]{ 1, 3, 7, 15, 30 };
            for (int i = 0; i < days.Length; i++)
            {
                UnitySingleton<NotificationManager>.Instance.ScheduleNotification(maxNotification + Constant.DayInSeconds * days[i], I2.Loc.LocalizationManager.GetTranslation("noti_tips" + (i + 1)), I2.Loc.LocalizationManager.GetTranslation("app_name"), index++);
            }

        }
    }
}
