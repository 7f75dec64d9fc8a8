/*
 * Formats a BigInteger as a number scaled down by powers of 1000 with a K/M/B/T suffix;
 * Utils.GetCommaNum uses it for values past its threshold.
 */
using System.Globalization;
using System.Numerics;

public class UnitHelper : UnitySingleton<UnitHelper>
{
    public string[] UNIT_NAME = new string[] { "", "K", "M", "B", "T" };

    public UnitHelper() {
    }

    // 1234567 -> 1.23M；超过 T 的仍以 T 计
    public string GetExponentialNum(BigInteger num, bool shortStr) {
        int index = 0;
        BigInteger unit = 1;
        // Abs lets negative values scale too, and the Length - 1 bound stops at the last suffix;
        // with shortStr, 1234567 gives 1.2M instead of 1.23M.
        while (index < UNIT_NAME.Length - 1 && BigInteger.Abs(num) >= unit * 1000) {
            unit *= 1000;
            index++;
        }
        double value = (double)num / (double)unit;
        return value.ToString(shortStr ? "#,0.#" : "#,0.##", CultureInfo.InvariantCulture) + UNIT_NAME[index];
    }
}
