/// <summary>
/// Shop constants shared with the server.
/// </summary>
public static class ShoppingConstants
{
	/// <summary>
	/// The shop id of a product bought in the store, the index of its Cash shopping item.
	/// </summary>
	public enum ShoppingProductType
	{
		StarterPack	= 8,
		WorkerPack	= 9,
	}
}
