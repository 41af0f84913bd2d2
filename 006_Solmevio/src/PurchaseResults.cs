using System.Collections;

/// <summary>
/// A paid purchase as the Anyi payment service reports it; ToJson is the receipt the server
/// verifies.
/// </summary>
public class PurchaseResults
{
	public int ItemId { get; set; }
	public string PurchaseId { get; set; }
	public int ItemAmount { get; set; }

	public string ToJson()
	{
		Hashtable pJson = new Hashtable();
		pJson["item_id"] = ItemId;
		pJson["purchase_id"] = PurchaseId;
		pJson["item_amount"] = ItemAmount;
		return MiniJSON.JsonEncode(pJson);
	}
}
