/*
 * Reads a store configuration from an XML string whose root element is BoaCompraConfig and exposes
 * the parsed values through read-only properties. All parsing happens once, in the constructor.
 * BoaCompraEnabled, BoaCompraCheckoutURL, AcceptedCurrencies and GameID must be present and well
 * formed, or construction stops with an exception. PlayerTags is optional and falls back to an
 * empty array. Nothing changes after construction, so the instance can be handed to the store's
 * Initialize and read there without further checks.
 */
using System;
using System.Xml.Linq;

/// <summary>
/// Parses the <see cref="RenrenorBoaCompra"/>'s config from file.
/// </summary>
public class RenrenorBoaCompraConfig : IRenrenorBoaCompraConfig
{
    private bool m_bEnabled;
    private string m_sPackageName;
    private RenrenorBoaCompraCurrency m_eAcceptedCurrencies;
    private string m_sBoaCompraCheckoutURL;
    private string m_sBoaCompraOrderURL;
    private string m_sBoaCompraSecret;
    private int m_iGameId;

    /// <summary>
    /// Parses the xml containing <see cref="RenrenorBoaCompra"/>'s config.
    /// </summary>
    public RenrenorBoaCompraConfig(string sXml)
    {
        // Variables for holding data
        XElement pTemp;		

        // Parse the root element holding the store configuration.
        XElement pRoot = XDocument.Parse(sXml)
                                  .Element("BoaCompraConfig");

		// Get whether BoaCompra is enabled.
		pTemp = pRoot.Element("BoaCompraEnabled");
		// If the document has no BoaCompraConfig root, pRoot is null and the Element call above
		// throws NullReferenceException before this check is reached.
		if (pTemp != null)
		{
			// bool.TryParse accepts "true" or "false" in any letter case with surrounding
			// whitespace. Values such as "1" or "yes" fail and throw.
			if(!bool.TryParse(pTemp.Value, out m_bEnabled))
			{
				throw new ArgumentException("[RenrenorBoaCompraConfig] Failed to read the BoaCompraEnabled property.");
			}
		}
		else
		{			
			throw new ArgumentException("[RenrenorBoaCompraConfig] BoaCompraEnabled property not defined in RenrenorBoaCompraConfig.xml.");
		}

		#region URLs
		// Get BoaCompra CheckoutUrl .
		pTemp = pRoot.Element("BoaCompraCheckoutURL");
		if (pTemp != null)
		{
			// The text is taken verbatim. An empty element yields an empty string, and the URL
			// format is not checked here.
			m_sBoaCompraCheckoutURL = pTemp.Value;
		}
		else
		{
			throw new ArgumentException("[RenrenorBoaCompraConfig] BoaCompraCheckoutURL property not defined in RenrenorBoaCompraConfig.xml.");
		}


        // Get the bitfield of AcceptedCurrencies.
        pTemp = pRoot.Element("AcceptedCurrencies");
        if (pTemp != null)
        {
            // Enum.Parse accepts a single name, comma-separated names combined into one flag
            // value, or a number. For example, "EURO, REAL" sets both bits. Names are
            // case-sensitive, and an unknown name makes Enum.Parse throw.
            m_eAcceptedCurrencies = (RenrenorBoaCompraCurrency) Enum.Parse(typeof (RenrenorBoaCompraCurrency), pTemp.Value);
        }
        else
        {
            throw new ArgumentException("[RenrenorBoaCompraConfig] AcceptedCurrencies not defined in RenrenorBoaCompraConfig.xml.");
        }

        #endregion

        #region Game Info


        // Get the BoaCompra game id.
        pTemp = pRoot.Element("GameID");
        if (pTemp != null)
        {
            m_iGameId = 0;
            // int.TryParse rejects decimals such as "4.2" and values outside the int range, and
            // either case throws below.
            if (!int.TryParse(pTemp.Value.ToString(), out m_iGameId))
            {
                throw new ArgumentException("[RenrenorBoaCompraConfig] Game ID format is no valid in RenrenorBoaCompraConfig.xml.");
            }
        }
        else
        {
            throw new ArgumentException("[RenrenorBoaCompraConfig] Game ID is not defined in RenrenorBoaCompraConfig.xml.");
        }

		#endregion

        // Get the player tags
        pTemp = pRoot.Element("PlayerTags");
        // Tags may be separated by spaces or commas, and RemoveEmptyEntries drops the blanks that
        // repeated separators create, so "vip, beta" gives ["vip", "beta"]. A missing element
        // gives an empty array, which the store's CanShowStore treats as no tag restriction.
        PlayerTags = pTemp != null ? pTemp.Value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
    }

    public bool Enabled
    {
        get { return m_bEnabled; }
    }

    public RenrenorBoaCompraCurrency AcceptedCurrencies
    {
        get { return m_eAcceptedCurrencies; }
    }

    public string BoaCompraCheckoutURL
    {
        get { return m_sBoaCompraCheckoutURL; }
    }

    public int GameID
    {
        get { return m_iGameId; }
    }

    /// <summary>
    /// Set only in the constructor through the private setter.
    /// </summary>
    public string[] PlayerTags
    {
        get;
        private set;
    }
}
