/// <summary>
/// A product that the local payments store (RenrenorBoaCompraStore) can sell.
/// </summary>
public interface IBoaCompraProduct
{
	string ProductIdentifier { get; }
	string Title { get; }
	string Description { get; }
	/// <summary>
	/// The price as a number text, without currency symbol.
	/// </summary>
	string Price { get; }
	string CurrencyCode { get; }
}
