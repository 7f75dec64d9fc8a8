/// <summary>
/// Keeps a skin's price as decimal text, converted to and from BigInteger; GetPrice throws if the
/// text isn't numeric.
/// </summary>
public class SkinData
{
	public string priceStr = "0";
	public int purchaseCount;
	public int diamondPurchaseCount;

	public System.Numerics.BigInteger GetPrice()
	{
		return System.Numerics.BigInteger.Parse(this.priceStr);
	}

	public void SetPrice(System.Numerics.BigInteger price)
	{
		this.priceStr = price.ToString();
	}
}
