// 玩家存档，PlayerMan 以 JSON 存入 PlayerPrefs

using System;
using System.Collections.Generic;
using System.Numerics;

namespace Entity
{
    [Serializable]
    public class PlayerInfo
    {
        /// <summary>
        /// These are the three skin types that FixPlayer makes sure each have an owned skin and a
        /// selected skin.
        /// </summary>
        private static ItemType[] SkinTypes = { ItemType.SKIN, ItemType.EGG_SKIN, ItemType.WALL_SKIN };

        /// <summary>
        /// Coins are kept as a decimal string so that amounts past the range of long survive
        /// saving. GetCoins parses it with BigInteger.Parse, which throws if the string is empty or
        /// not an integer, and SetCoins writes it back.
        /// </summary>
        public string coins = "0";
        public int diamonds;
        public int level = 1;
        public bool removeAds;
        public bool rated;
        public int interstitialAdCount;
        public int rewardedAdCount;
        public bool guided;
        /// <summary>
        /// For each skin type, maps a skin id to its owned flag. currentSkinMap holds the selected
        /// id for each type.
        /// </summary>
        public Dictionary<ItemType, Dictionary<int, bool>> allSkinMap = new Dictionary<ItemType, Dictionary<int, bool>>();
        public Dictionary<ItemType, int> currentSkinMap = new Dictionary<ItemType, int>();
        public int lastWheelTime;
        public long createDt;
        public int lastLoginDay;
        public int consecutiveLoginDays;
        public int lastClaimDailyBonusDay;
        public Dictionary<ItemType, Dictionary<int, long>> skinTimeMap = new Dictionary<ItemType, Dictionary<int, long>>();
        public int currentKeyCount;
        public List<UnityEngine.Vector3> dieList = new List<UnityEngine.Vector3>();
        public Dictionary<int, bool> keyCollectedMap = new Dictionary<int, bool>();
        public long lastLeaveTime;
        public List<GuideStep> guideCourseArray = new List<GuideStep>();
        public int totalMergeCount;
        public int totalUpgradeCount;
        public MergeData mergeData;

        public BigInteger GetCoins()
        {
            return BigInteger.Parse(coins);
        }

        public void SetCoins(BigInteger value)
        {
            coins = value.ToString();
        }

        public static PlayerInfo CreateDefault()
        {
            PlayerInfo player = new PlayerInfo();
            player.diamonds = Constant.DefaultUserDiamonds;
            player.level = 1;
            player.mergeData = MergeData.CreateDefault();
            player.createDt = Utils.Instance.GetTotalMilliseconds(DateTime.Now);
            // Runs FixPlayer so the new save also gets its skin entries. createDt is already set,
            // so FixPlayer leaves it alone.
            FixPlayer(player);
            return player;
        }

        // 旧存档缺的补上：每种皮肤默认拥有并使用 1 号
        public static void FixPlayer(PlayerInfo player)
        {
            // Only missing types are filled in. A save with allSkinMap[SKIN] = {3: true} keeps it
            // unchanged, without skin 1, while a missing WALL_SKIN gets {1: true} and
            // currentSkinMap[WALL_SKIN] = 1.
            foreach (ItemType type in SkinTypes)
            {
                if (!player.allSkinMap.ContainsKey(type))
                {
                    player.allSkinMap[type] = new Dictionary<int, bool> { { 1, true } };
                }
                if (!player.currentSkinMap.ContainsKey(type))
                {
                    player.currentSkinMap[type] = 1;
                }
            }
            if (player.mergeData == null)
            {
                player.mergeData = MergeData.CreateDefault();
            }
            // A createDt of zero counts as unset, so it is stamped with the current time.
            if (player.createDt == 0)
            {
                player.createDt = Utils.Instance.GetTotalMilliseconds(DateTime.Now);
            }
        }
    }
}
