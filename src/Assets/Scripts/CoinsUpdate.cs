// 金币更新传递

using System.Numerics;
public class CoinsUpdate : ITTEventData
{
    /// <summary>
    /// Change just applied; coins already includes it, so the previous total is coins minus delta.
    /// </summary>
    public BigInteger coins;

    public BigInteger delta;

    public CoinsUpdate(BigInteger coins, BigInteger delta)
    {
        this.coins = coins;
        this.delta = delta;
    }
}
