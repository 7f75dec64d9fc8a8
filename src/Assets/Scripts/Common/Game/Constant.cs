/// <summary>
/// Shared constants: string keys for game and merge events, plus economy and timing numbers. The
/// const members are fixed at compile time, while the static ones are plain fields that code can
/// change at run time. LevelFinishReward is the same value as PassRewardDiamonds, 3. AdInterval
/// works out to 120,000 and DayInSeconds to 86,400. Each row of the two Possibility tables holds
/// three values. The first two values of the rows span the matching Range arrays, from 20 to 50 for
/// diamonds and from 5 to 20 for claims.
/// </summary>
public class Constant
{
    public const string GameHide = "GameHide";
    public const string LevelUpdate = "LevelUpdate";
    public const string PlayerTriggerBox = "PlayerTriggerBox";
    public const string PlayerTriggerItem = "PlayerTriggerItem";
    public const string UpdateSkin = "UpdateSkin";
    public const string UpdateDiamonds = "UpdateDiamonds";
    public const string UpdateItem = "UpdateItem";
    public const string UpdateEggSkin = "UpdateEggSkin";
    public const string UpdateWallSkin = "UpdateWallSkin";
    public const string OpenKeyBox = "OpenKeyBox";
    public const string ShowDangerWarn = "ShowDangerWarn";
    public const string UpdateCoins = "UpdateCoins";

    public static int[] RandomUnlockDiamonds = { 100, 150 };
    public static UnityEngine.Vector3 BallRotateSpeed = new UnityEngine.Vector3(45, 45, 45);
    public static int MaxLevel = 100;
    public static string ConfigUrl = "https://studio.example/squarebird/game_cn.html";

    public const int SectionScore1 = 10;
    public const int SectionScore2 = 10;
    public const int SectionScore3 = 10;

    public const int Item2X = 1;
    public const int ItemY = 3;
    public const int ItemMagnet = 2;

    public const int Stage1Count = 20;
    public const int Stage2Count = 20;
    public const int Stage3Count = 20;

    public const int AdInterval = 2 * 60 * 1000;
    public const int WatchAdsDiamonds = 30;
    public const int WatchAdsCoinsMulti = 300;
    public const int WatchAdsClaimMulti = 10;
    public const int PassRewardDiamonds = 3;
    public const int LevelFinishReward = PassRewardDiamonds;

    public const int DefaultUserDiamonds = 50;
    public const int ItemCostDiamonds = 20; //各种道具的使用费用

    public static int[,] MultiDiamondsPossibility = { { 20, 25, 5 }, { 26, 30, 20 }, { 31, 35, 35 }, { 36, 40, 20 }, { 41, 45, 10 }, { 46, 50, 10 } };
    public static int[,] MultiClaimPossibility = { { 5, 7, 5 }, { 8, 10, 20 }, { 11, 13, 35 }, { 14, 16, 25 }, { 17, 19, 10 }, { 20, 20, 3 } };

    public static int[] MultiClaimRange = { 5, 20 };
    public static int[] MultiDiamondsRange = { 20, 50 };

    public static int PopupLevelLimit = 2;
    public static int PopupResetLimit = 10;
    public static int MaxPopCount = 6;

    public static int upgradeSkinDiamonds = 20;
    public static int offlineCostDiamonds = 20;
    public const int DayInSeconds = 24 * 60 * 60;
    public const int OneHourSeconds = 60 *60;
    public const int FreeWheelHours = 12;

    //MergeEvent
    public static string UPDATE_SLOT_VIEW = "update_slot_view";
    public static string DROP_SKIN_GENERATED = "drop_skin_generated";
    public static string REFRESH_SLOT = "refresh_slot";
    public static string REFRESH_SLOTS = "refresh_slots";
    public static string REFRESH_BUF = "refresh_buf"; //某个道具过期了 刷新下
    public static string MAX_SKIN_UPDATED = "max_skin_updated";
    public static string PLAY_MERGE_ANIM = "play_merge_anim";
    public static string PLAY_DROP_BOX_ANIM = "play_drop_box_anim";
    public static string PLAY_OPEN_BOX_ANIM = "play_open_box_anim";
    public static string SKIN_GENERATED = "skin_generated";
    public static string PLAY_MERGE_PARTICLE = "play_merge_particle";
    public static string REFRESH_PURCHASE_BUTTON = "refresh_purchase_button";
}
