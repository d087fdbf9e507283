/// <summary>
/// One product of a pay channel as the recharge screen lists it (from the SDK's
/// PayChannelProductInfo); index is the tile's number in the goods grid.
/// </summary>
public class GoodsData
{
	public string payID;

	public string productDefaultPrice;

	public string productPoint;

	public string productId;

	public string productDefaultCurrency;

	public string productName;

	public int index;
}
