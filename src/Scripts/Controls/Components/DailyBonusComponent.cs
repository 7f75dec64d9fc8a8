/*
 * Builds and runs the daily login reward dialog. CreateAndPop instantiates the prefab, calls
 * InitWith to fill seven day slots from the config list and the player's login streak, then shows
 * the dialog. ClaimClicked shows the current day's reward and records the claim from that dialog's
 * callback. DoubleClicked plays a rewarded video for a fixed 50-diamond reward. Both buttons rely
 * on the claimed flag and curConfig that InitWith sets, so InitWith must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

public class DailyBonusComponent : MonoBehaviour
{
    public Button btnDouble;
    public Button btnClaim;
    public List<GameObject> dailyBonusNodes;

    private List<DailyBonusConfig> configs;
    private bool claimed;
    private DailyBonusConfig curConfig;

    /// <summary>
    /// Reloads configs, then works out where today falls in the seven-day cycle and sets up each
    /// slot. configs and dailyBonusNodes must each hold at least seven entries, because days 1 to 7
    /// index them directly.
    /// </summary>
    private void InitWith()
    {
        UnitySingleton<ConfigMan>.Instance.ReplaceConfig();
        configs = UnitySingleton<ConfigMan>.Instance.dailyBonusList;

        for (int i = 0; i < configs.Count; ++i)
        {
            var config = configs[i];
            if (config.type == ItemType.EGG_SKIN || config.type == ItemType.SKIN || config.type == ItemType.WALL_SKIN)
            {
                config.skinConfig = UnitySingleton<ConfigMan>.Instance.GetSkinConfig(config.extra, config.type);
            }
        }

        int lastDay = UnitySingleton<PlayerMan>.Instance.player.lastClaimDailyBonusDay;
        int consecutiveDay = UnitySingleton<PlayerMan>.Instance.CheckConsecutiveLoginDay();
        // Today counts as claimed when the stored last-claim day is today's day number or later.
        bool currentDayClaimed = lastDay >= UnitySingleton<Utils>.Instance.GetDayByTs(UnitySingleton<Utils>.Instance.GetTotalMilliseconds(System.DateTime.Now));
        // Maps the streak onto slots 1 to 7. For example, 9 gives 2, and 7 gives 0, which becomes
        // 7; zero or negative results also become 7.
        consecutiveDay %= 7;
        if (consecutiveDay <= 0)
        {
            consecutiveDay = 7;
        }

        claimed = currentDayClaimed;

        btnClaim.interactable = !currentDayClaimed;
        btnDouble.interactable = !currentDayClaimed;

        Debug.Log("consecutiveDay:" + consecutiveDay + ",dailyBonusNodes length:" + dailyBonusNodes.Count + ",currentDayClaimed:" + currentDayClaimed);
        for (int day = 1; day <= 7; ++day)
        {
            Debug.Log("initUI:" + day);
            var config = configs[day - 1];
            var node = dailyBonusNodes[day - 1];
            if (!node)
            {
                Debug.Log("daily bonus node is null:" + day);
                continue;
            }
                
            var controller = node.GetComponent<DailyBonusItemComponent>();
            if (controller == null)
            {
                Debug.Log("daily bonus controller is null:" + day);
                continue;
            }

            // Earlier days are drawn as claimed, today's slot shows today's real state, and later
            // days are unclaimed. curConfig is set only when today's node and its controller both
            // exist.
            if (day < consecutiveDay)
            {
                controller.InitWith(config, day, false, true);
            } else if (day == consecutiveDay)
            {
                controller.InitWith(config, day, true, currentDayClaimed);
                curConfig = config;
            } else
            {
                controller.InitWith(config, day, false, false);
            }
        }
    }

    /// <summary>
    /// Changes the image on the passed config itself before handing it to the store's reward
    /// dialog.
    /// </summary>
    private void PopupClaimReward(ItemConfig config, System.Action callback)
    {
        string desc = "daily_bonus_tips";
        if (config.image == "icon_coin")
        {
            config.image = "icon_coin_2";
        }
        UnitySingleton<StoreMan>.Instance.PopupRewardItemDlg(config, desc, callback);
    }


    public void ClaimClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        if (claimed)
        {
            return;
        }

        // Today is recorded only inside the callback, after the reward dialog finishes.
        PopupClaimReward(curConfig.CreateItemCfg(), () => {
            SetClaimed();
            Close();
        });
    }

    public void DoubleClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // The reward popup's callback is empty, so unlike Claim this path leaves the dialog open.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("daily_50_diamonds", (rewarded) =>
        {
            if (rewarded)
            {
                ItemConfig itemConfig = new ItemConfig();
                itemConfig.type = ItemType.DIAMOND;
                itemConfig.count = 50;
                itemConfig.image = "diamond";
                PopupClaimReward(itemConfig, () => { });
                btnDouble.interactable = false;
                // 看过广告后今天不能再领双倍，当前界面仍可领取今天的奖励
                UnitySingleton<PlayerMan>.Instance.SetLastClaimDailyBonusDay(UnitySingleton<Utils>.Instance.GetDayByTs(UnitySingleton<Utils>.Instance.GetTotalMilliseconds(System.DateTime.Now)));
            }
        });
    }

    /// <summary>
    /// Setting claimed makes any later Claim click return early.
    /// </summary>
    private void SetClaimed()
    {
        UnitySingleton<PlayerMan>.Instance.SetLastClaimDailyBonusDay(UnitySingleton<Utils>.Instance.GetDayByTs(UnitySingleton<Utils>.Instance.GetTotalMilliseconds(System.DateTime.Now)));
        claimed = true;
    }

	public void CloseClicked()
	{
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    // basic stuff
    public void Popup()
    {
        var dict = new Dictionary<string, string>{};
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, dict);
    }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
    }

    public static void CreateAndPop()
    {
        var prefab = Resources.Load<GameObject>("Prefabs/DailyReward");
        var go = Instantiate(prefab);
        var component = go.GetComponent<DailyBonusComponent>();
        component.InitWith();
        component.Popup();
    }
}
