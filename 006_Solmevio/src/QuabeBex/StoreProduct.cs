/*
 * Holds one sellable product in two parts. The header holds the name, store type and identifier,
 * which is enough to look the product up. The body holds title, description and price text filled
 * from store data. Only SetProductBody, called directly or through SetProduct, turns the enabled
 * flag on. A product with just a header or a header extension therefore stays disabled, and name
 * lookups skip it.
 */
using System;
using System.Diagnostics;

namespace QuabeBex {
	[Serializable]
	[DebuggerDisplay( "Title = \"{Title}\", Price = {FormattedPrice}" )]
	public class StoreProduct : IBoaCompraProduct {


    private string m_sName;
    private AvailableStore m_eStoreType;
    private string m_sProductIdentifier;
    private string m_sTitle;
    private string m_sDescription;
    private string m_sPrice;
    private string m_sCurrencySymbol;
    private string m_sCurrencyCode;
    private string m_sFormattedPrice;
    /// <summary>
    /// False until SetProductBody runs; nothing here sets it back to false.
    /// </summary>
    private bool m_bEnabledIAP;
    private string m_data1;
    private string m_data2;
    private string m_data3;

    public string Name { get { return m_sName; } }
    public AvailableStore StoreType { get { return m_eStoreType; } }
    public string ProductIdentifier { get { return m_sProductIdentifier; } }
    public string Title { get { return m_sTitle; } }
    public string Description { get { return m_sDescription; } }
    public string Price { get { return m_sPrice; } }
    public string CurrencySymbol { get { return m_sCurrencySymbol; } }
    public string CurrencyCode { get { return m_sCurrencyCode; } }
    public string FormattedPrice { get { return m_sFormattedPrice; } }

    public bool IsEnabled() { return m_bEnabledIAP; }

    public string Data1 { get { return m_data1; } }
    public string Data2 { get { return m_data2; } }
    public string Data3 { get { return m_data3; } }

    public string Dump() {
      return ">> ProductIdentifier[" + ProductIdentifier + "] Price[" + Price + "] " +
        "FormattedPrice[" + FormattedPrice + "] CurrencyCode[" + CurrencyCode + "] " +
        "Title[" + Title + "] CurrencyCode[" + CurrencyCode + "] CurrencySymbol[" + CurrencySymbol + "]";
    }

    public void SetProduct( string sName , AvailableStore eStore , string sProductIdentifier , string sTitle , string sDescription ,
      string sPrice , string sCurrencySymbol , string sCurrencyCode , string sFormattedPrice ) {
      // Sets the header and then the body, so a product built this way is enabled.
      SetProductHeader( sName , eStore , sProductIdentifier );
      SetProductBody( sTitle , sDescription , sPrice , sCurrencySymbol , sCurrencyCode , sFormattedPrice );
    }

    public void SetProductHeader( string sName , AvailableStore eStore , string sProductIdentifier ) {
      m_sName = sName;
      m_eStoreType = eStore;
      m_sProductIdentifier = sProductIdentifier;
    }

    /// <summary>
    /// Works like the three-argument form but also stores the three extra data strings.
    /// </summary>
    public void SetProductHeader( string sName , AvailableStore eStore , string sProductIdentifier , string data1 , string data2 , string data3 ) {
      SetProductHeader( sName , eStore , sProductIdentifier );
      m_data1 = data1;
      m_data2 = data2;
      m_data3 = data3;
    }

    /// <summary>
    /// Fills the title, description, price and extra data without touching the currency fields or
    /// the enabled flag.
    /// </summary>
    public void SetProductHeaderExtension( string sTitle , string sDescription , string sPrice , string data1 , string data2 , string data3 ) {
      m_sTitle = sTitle;
      m_sDescription = sDescription;
      m_sPrice = sPrice;
      m_data1 = data1;
      m_data2 = data2;
      m_data3 = data3;
    }

    public void SetProductBody( string sTitle , string sDescription ,
      string sPrice , string sCurrencySymbol , string sCurrencyCode , string sFormattedPrice ) {
      m_sTitle = sTitle;
      m_sDescription = sDescription;
      m_sPrice = sPrice;
      m_sCurrencySymbol = sCurrencySymbol;
      m_sCurrencyCode = sCurrencyCode;
      m_sFormattedPrice = sFormattedPrice;
      m_bEnabledIAP = true;
    }

    public bool IsSameStore( AvailableStore eStore ) {
      return m_eStoreType == eStore;
    }

    public bool IsSame( StoreProduct pProd ) {
      // Identity is the name, identifier and store type. Price and text are ignored, and Anyi and
      // Anyi360 count as different here.
      return pProd.Name == Name &&
        pProd.ProductIdentifier == ProductIdentifier &&
        pProd.StoreType == StoreType;
    }

    public string GetFormattedPrice() {
      // A null or empty price comes back unchanged.
      if( string.IsNullOrEmpty( FormattedPrice ) ) {
        return FormattedPrice;
      }
      // US$ is shortened to $, and a space is added after R$. For example, "US$4.99" becomes
      // "$4.99" and "R$4,99" becomes "R$ 4,99".
      string fp = FormattedPrice.Replace( "US$" , "$" );
      if( fp.StartsWith( "R$" ) ) {
        fp = fp.Replace( "R$" , "R$ " );
      }
      return fp;
    }

  }
}
