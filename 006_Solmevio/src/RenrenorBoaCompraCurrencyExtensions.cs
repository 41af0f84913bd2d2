/// <summary>
/// Maps each RenrenorBoaCompraCurrency value to the three-letter ISO 4217 code used by the payment
/// API; for example, REAL gives "BRL" and PESO_MEXICANO gives "MXN". A value with no case, such as
/// a combination of several flags, yields an empty string. The store's TryGetCurrency never matches
/// an empty string, because it rejects an empty input code before comparing.
/// </summary>
public static class RenrenorBoaCompraCurrencyExtensions
{
    /// <summary>
    /// Gets the API code for the currency.
    /// </summary>
    public static string GetCode(this RenrenorBoaCompraCurrency pCurrency)
    {
        switch (pCurrency)
        {
            case RenrenorBoaCompraCurrency.AMERICAN_DOLLAR:
                return "USD";
            case RenrenorBoaCompraCurrency.BOLIVIANOS:
                return "BOB";
            case RenrenorBoaCompraCurrency.COLÓN:
                return "CRC";
            case RenrenorBoaCompraCurrency.CORDOBA:
                return "NIO";
            case RenrenorBoaCompraCurrency.EURO:
                return "EUR";
            case RenrenorBoaCompraCurrency.LIRAS:
                return "TRY";
            case RenrenorBoaCompraCurrency.NUEVOS_SOLES:
                return "PEN";
            case RenrenorBoaCompraCurrency.PESO_ARGENTINO:
                return "ARS";
            case RenrenorBoaCompraCurrency.PESO_CHILENO:
                return "CLP";
            case RenrenorBoaCompraCurrency.PESO_COLOMBIANO:
                return "COP";
            case RenrenorBoaCompraCurrency.PESO_MEXICANO:
                return "MXN";
            case RenrenorBoaCompraCurrency.REAL:
                return "BRL";
            default:
                return string.Empty;
        }
    }
}
