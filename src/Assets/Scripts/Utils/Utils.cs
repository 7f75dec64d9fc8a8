/*
 * Shared game helpers: millisecond timestamps counted from 1970, number text that switches to
 * UnitHelper's suffixed form for large values, sprite lookup from atlases loaded through
 * Resources, clock-style duration text and an in-place list shuffle. Wall and road lookups fall
 * back to the _1 sprite when there is no player or no sprite for the current skin. Device checks
 * read an int from AndroidUtils static calls.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class Utils : UnitySingleton<Utils> {
    /// <summary>
    /// The subtraction ignores DateTimeKind, so the result counts from 1970 in whatever clock the
    /// argument uses; DateTime.Now gives local wall-clock time.
    /// </summary>
    private static DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0);

    #region DLLImports
    [DllImport("__Internal")]
    private static extern bool isPad();

    [DllImport("__Internal")]
    private static extern bool isNotchScreen();
    #endregion

    public long GetTotalMilliseconds(DateTime time) {
        return Convert.ToInt64((time - startTime).TotalMilliseconds);
    }

    public long GetCurrentTime() {
        return GetTotalMilliseconds(DateTime.Now);
    }

    public string GetCommaNum(BigInteger num, bool shortStr = false) {
        string str = "";
        var numLength = 1000000;
        if (shortStr) {
            numLength = 10000;
        }
        // The threshold is 1,000,000, or 10,000 with shortStr; 9876 gives "9,876", while 12345
        // with shortStr goes to UnitHelper and gives "12.3K".
        if (num < numLength) {
            // Matches only non-boundary positions followed by whole groups of three digits up to
            // the end, so 1234567 becomes 1,234,567.
            str = Regex.Replace(num.ToString(), @"\B(?=(\d{3})+(?!\d))", ",");
        } else {
            str = UnitHelper.Instance.GetExponentialNum(num, shortStr);
        }

        return str;
    }

    public Sprite GetCurrentWallSprite() {
        var wallAtlas = Resources.Load<UnityEngine.U2D.SpriteAtlas>("WallsUI");
        if (PlayerMan.Instance.player == null) {
            return wallAtlas.GetSprite("wall_1");
        }
        var s = wallAtlas.GetSprite("wall_" + PlayerMan.Instance.GetCurrentSkinId(ItemType.WALL_SKIN));
        if (s == null) {
            s = wallAtlas.GetSprite("wall_1");
        }
        return s;
    }

    public Sprite GetCurrentRoadSprite() {
        var wallAtlas = Resources.Load<UnityEngine.U2D.SpriteAtlas>("WallsUI");
        if (PlayerMan.Instance.player == null) {
            return wallAtlas.GetSprite("road_1");
        }
        // Road sprites use the wall skin id and the same WallsUI atlas.
        var s = wallAtlas.GetSprite("road_" + PlayerMan.Instance.GetCurrentSkinId(ItemType.WALL_SKIN));
        if (s == null) {
            s = wallAtlas.GetSprite("road_1");
        }
        return s;
    }
    public Sprite GetSpriteFrame(string atlasName, string spriteFrameName) {
        var atlas = Resources.Load<UnityEngine.U2D.SpriteAtlas>(atlasName);
        return atlas.GetSprite(spriteFrameName);
    }

    /**
	* 相对于 1970 年一月一日所过了几天
	* */
    public int GetDayByTs(long ts) {
        // Floor rather than truncation maps a negative ts such as -1 to day -1, not 0.
        return (int)Math.Floor(ts / 86400000.0);
    }

    public string GetFormatTime(long timeSec) {
        // Negative input clamps to 0. When the hour constant exceeds the value, h is 0: 65 gives
        // m=1, s=5 and "01:05", and 5 gives "00:05".
        if (timeSec < 0) {
            timeSec = 0;
        }
        long h = timeSec / Constant.OneHourSeconds;
        long m = (timeSec - h * Constant.OneHourSeconds) / 60;
        long s = timeSec - h * Constant.OneHourSeconds - m * 60;

        if (h <= 0 && m <= 0) {
            return "00:" + GetTwoDigit(s);
        }

        if (h <= 0) {
            return GetTwoDigit(m) + ":" + GetTwoDigit(s);
        }

        return GetTwoDigit(h) + ":" + GetTwoDigit(m) + ":" + GetTwoDigit(s);
    }

    /// <summary>
    /// Values of 10 or more print in full, so hours above 99 take more than two digits.
    /// </summary>
    private string GetTwoDigit(long num) {
        if (num >= 0 && num <= 9) {
            return "0" + num;
        }
        return "" + num;
    }

    public void Shuffle<T>(List<T> list) {
        if (list == null || list.Count == 0) {
            return;
        }
        // Fisher–Yates shuffle: each index from the end swaps with a random index in [0, i]. The
        // int Random.Range excludes its upper bound, hence i + 1.
        for (int i = list.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    public void SetSpriteFrame(Image image, string atlasName, string imageName) {
        var atlas = Resources.Load<UnityEngine.U2D.SpriteAtlas>(atlasName);
        image.sprite = atlas.GetSprite(imageName);
    }

    public void UpdateSkin(Image image, int skinId) {
        image.sprite = GetSpriteFrame("SkinsUI", "skin_" + skinId);
    }

    public bool IsNotchScreen() {
        return AndroidUtils.Instance.CallStaticReturnInt("isNotchScreen") > 0;
    }

    public bool IsPad() {
        return AndroidUtils.Instance.CallStaticReturnInt("isPad") > 0;
    }
}
