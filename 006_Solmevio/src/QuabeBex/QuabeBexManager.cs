/*
 * Keeps the scene's store components and a product catalogue, and routes lookups, product data
 * requests and purchases to the store that sells each product. Products are found by name or
 * identifier, and a product's store type picks the store, with Anyi and Anyi360 treated as one.
 * RequestProductData sends one request per store and reports back once replies from all of them
 * are counted. PurchaseProductByProductName sends a purchase to the matching store and remembers
 * it as the last store, which SynchronizePurchase and ClearTransactionInfo then act on. The other
 * queries ask every store and combine the answers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuabeBex {
	public class QuabeBexManager : SingletonComponent<QuabeBexManager>, IPausable {
    /// <summary>
    /// Serialized list of stores. Reset refills it with every QuabeBex found in the scene, and
    /// ValidateStores reports an error when it is empty.
    /// </summary>
    [SerializeField]
    protected QuabeBex[] m_pStores;
    [SerializeField]
    protected List<StoreProduct> m_pStoreProducts;
    protected bool m_bPurchasingProduct;
    /// <summary>
    /// Counts replies received since the latest RequestProductData call, which resets it to zero.
    /// </summary>
    private int m_iReceivedProductDataCounter;

    private QuabeBex.OnRequestProductCallback m_pOnRequestProduct;
    private QuabeBex m_pLastStore;

    public void Reset() {
      // Unity calls this when the component is reset in the editor, and it can also be called by
      // hand, as the error in ValidateStores suggests.
      m_pStores = FindObjectsOfType<QuabeBex>();
    }

    public bool ContainsStore( AvailableStore eStore ) {
      ValidateStores();
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          if( MatchesStore( pStore.GetStoreType() , eStore ) ) {
            return true;
          }
        }
      }
      return false;
    }

    public QuabeBex[] GetStores() { return m_pStores; }
    public QuabeBex GetLastStore() { return m_pLastStore; }

    public string GetDebugStores() {
      string record = string.Empty;
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          record += pStore.GetStoreName() + "   ";
        }
      }
      return record;
    }

    public bool MatchesStore( AvailableStore eStore1 , AvailableStore eStore2 ) {

      // The pair is symmetric: Anyi matches Anyi360 and the reverse. Every other type matches only
      // itself.
      if( eStore1 == AvailableStore.Anyi && eStore2 == AvailableStore.Anyi360 ||
          eStore1 == AvailableStore.Anyi360 && eStore2 == AvailableStore.Anyi ) {
        return true;
      }

      return eStore2 == eStore1;
    }

    public QuabeBex GetStoreByType( AvailableStore eStore ) {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          if( MatchesStore( pStore.GetStoreType() , eStore ) ) {
            return pStore;
          }
        }
      }
      return null;
    }

    public QuabeBex GetStoreByProductName( string sName ) {
      if( m_pStoreProducts == null ) {
        return null;
      }
      foreach( StoreProduct p in m_pStoreProducts ) {
        if( p == null )
          continue;
        if( p.Name == sName ) {
          // The first entry with this name decides, even if it is disabled.
          return GetStoreByType( p.StoreType );
        }
      }
      return null;
    }

    public List<StoreProduct> GetProducts() { return m_pStoreProducts; }

    public void SetProducts( List<StoreProduct> pProducts ) { m_pStoreProducts = pProducts; }

    public StoreProduct AddProductHeader( string sName , AvailableStore eStore , string sIdentifier ) {

      // Products are added only for a store type present among the stores. Otherwise null is
      // returned and the list is untouched.
      if( !ContainsStore( eStore ) ) {
        return null;
      }

      if( m_pStoreProducts == null ) {
        m_pStoreProducts = new List<StoreProduct>();
      }
      StoreProduct prod = new StoreProduct();
      prod.SetProductHeader( sName , eStore , sIdentifier );
      m_pStoreProducts.Add( prod );
      Log( "AddProductHeader n[" + sName + "] st[" + eStore + "] id[" + sIdentifier + "]" );
      return prod;
    }

    public StoreProduct GetProductByName( string sName ) {
      StoreProduct target = null;
      if( m_pStoreProducts != null ) {
        foreach( StoreProduct prod in m_pStoreProducts ) {
          if( prod == null )
            continue;

          // Only enabled entries, those that received a body, are matched; GetProductByIdentifier
          // below has no such filter.
          if( prod.IsEnabled() && prod.Name == sName ) {
            target = prod;
            break;
          }
        }
      }
      if( target == null ) {
        Log( "didnt' find product by name[" + sName + "] prods: " + GetResume() );
      }
      return target;
    }

    private string GetResume() {
      if( m_pStoreProducts == null )
        return "null";

      string sResume = string.Empty;
      foreach( StoreProduct p in m_pStoreProducts ) {
        if( p == null )
          continue;

        sResume += "[" + p.Name + "/" + ( p.IsEnabled() ? "1" : "0" ) + "] ";
      }
      return sResume;
    }

    public StoreProduct GetProductByIdentifier( string sIdentifier ) {

      if( m_pStoreProducts == null ) {
        return null;
      }
      foreach( StoreProduct prod in m_pStoreProducts ) {
        if( prod == null )
          continue;

        if( prod.ProductIdentifier == sIdentifier ) {
          return prod;
        }
      }
      Log( "didnt' find product by identifier[" + sIdentifier + "]" );
      return null;
    }

    public string[] GetIdentifiersByType( AvailableStore eStore ) {
      if( m_pStoreProducts == null ) {
        // Returns null rather than an empty array when there is no catalogue at all.
        return null;
      }
      List<string> pList = new List<string>();
      foreach( StoreProduct prod in m_pStoreProducts ) {
        if( prod == null )
          continue;

        if( MatchesStore( prod.StoreType , eStore ) ) {
          pList.Add( prod.ProductIdentifier );
        }
      }
      return pList.ToArray();
    }

    public bool IsProductAvailable( string sName ) {
      StoreProduct prod = GetProductByName( sName );
      if( prod != null ) {
        return prod.IsEnabled();
      }
      return false;
    }

    public string DumpProducts( string sSpace ) {
      string sDump = string.Empty;
      int i = 0;
      // Expects a catalogue with no null entries. The numbering counts enabled products only,
      // starting from 0.
      foreach( StoreProduct prod in m_pStoreProducts ) {
        if( prod.IsEnabled() ) {
          sDump += i++ + ". name[" + prod.Name + "] id[" + prod.ProductIdentifier + "]" + sSpace;
        }
      }
      return sDump;
    }

    private void Start() {
      InitializePausable();
    }

    public void RequestProductData( QuabeBex.OnRequestProductCallback pOnRequestProductCallback , bool bShouldChange ) {
      // Only one callback is kept, so a second call before the first finishes replaces it and
      // restarts the count.
      m_pOnRequestProduct = pOnRequestProductCallback;
      m_iReceivedProductDataCounter = 0;

      ValidateStores();

      bool bHasStore = false;
      foreach( QuabeBex pStore in GetStores() ) {

        if( pStore == null ) {
          Log( "eSt == null!!" );
          continue;
        }
        bHasStore = true;

        AvailableStore eType = pStore.GetStoreType();
        // Each store is asked only for the identifiers of products of its own type or its Anyi
        // counterpart.
        pStore.RequestProductData( GetIdentifiersByType( eType ) , OnFinishRequestProductData , bShouldChange );

      }
      if( !bHasStore ) {
        OnFinishRequestProductData( true , "Has no appropriate store" , null );
      }
    }

    private void OnFinishRequestProductData( bool bError , string sMessage , QuabeBex pStore ) {
      m_iReceivedProductDataCounter++;
      Log( "OnFinishRequestProductData bError[" + bError + "] sMessage[" + sMessage + "] count[" + m_iReceivedProductDataCounter + "/" + ( GetStores().Length ) + "] pStore[" + ( pStore != null ? pStore.GetStoreType().ToString() : "null" ) + "]" );
      // The caller is notified once, when the count equals the length of the store array. Only the
      // error, message and store of that last reply are passed on.
      if( m_iReceivedProductDataCounter == GetStores().Length ) {
        if( m_pOnRequestProduct != null ) {
          m_pOnRequestProduct( bError , sMessage , pStore );
        }
      }
    }

    public void PurchaseProductByProductName( string sName , CommonDefs.SimpleCommand pPurchaseSuccess , CommonDefs.StringParameterCommand pPurchaseCancelled , CommonDefs.StringParameterCommand pPurchaseFailed ) {
      Log( "PurchaseProductByProductName sName[" + sName + "]" );
      // Only one purchase runs at a time across all stores. A call made while any store is buying
      // is dropped without calling back.
      if( IsPurchasingProduct() ) {
        Log( "still purchasing any product" );
        return;
      }
      StoreProduct prod = GetProductByName( sName );

      if( prod != null ) { Log( "prod != null [" + prod.Name + "]" ); }

      // A product that exists but is disabled (the store gave no details of it) still resolves a
      // store here, while prod stays null: it is not bought, and fails as a product with no store.
      QuabeBex pStore = GetStoreByProductName( sName );
      if( pStore && prod != null ) {
        pStore.SetCallbacks( pPurchaseSuccess , pPurchaseCancelled , pPurchaseFailed );
        // The store gets the callbacks first so they are in place before the purchase starts.
        pStore.PurchaiseProduct( prod , 1 );
        m_pLastStore = pStore;
        Log( "purchasing... " + pStore.GetStoreType() );
      } else if( pPurchaseFailed != null ) {
        Log( "pPurchaseFailed != null" );
        // The failure is delivered later through Scheduler.Execute with a 0.5 delay, not within
        // this call.
        Scheduler.Execute( () => {
          pPurchaseFailed( "didn't find Store with name[" + sName + "]" );
        } , 0.5f );
      } else {
        Log( "store == null" );
      }
    }

    public bool IsPurchasingProduct() {

      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          if( pStore.IsPurchasingProduct() ) {
            return true;
          }
        }
      }
      return false;
    }

    public bool HasPendentPurchase() {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          if( pStore.HasPendentPurchase() ) {
            return true;
          }
        }
      }
      return false;
    }

    public StoreProduct GetPendentProductPurchase() {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          if( pStore.HasPendentPurchase() ) {
            return pStore.GetSavedProduct();
          }
        }
      }
      return null;
    }

    public void SynchronizePurchase( WebServiceScript.ResultHandler res ) {
      if( GetLastStore() != null ) {
        GetLastStore().SynchronizePurchase( res );
      }
    }

    public void ClearTransactionInfo() {
      // Needs an earlier purchase to have set the last store; before that, GetLastStore returns
      // null.
      GetLastStore().ClearTransactionInfo();
    }

    public void ClearCallbacks() {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          pStore.ClearLocalSave();
        }
      }
    }

    public bool CanMakePayments() {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          // Every store must be able to pay: one refusal gives false, and with no stores the
          // answer is true.
          if( !pStore.CanMakePayments() ) {
            return false;
          }
        }
      }
      return true;
    }

    public bool IsStoreAvailable() {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          // Unlike CanMakePayments, one available store is enough.
          if( pStore.IsStoreAvailable() ) {
            return true;
          }
        }
      }
      return false;
    }

    public void Clear() {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          pStore.ClearCache();
        }
      }
    }

    public string GetStoreCurrencySymbol() {
      string sCode = string.Empty;
      if( m_pStoreProducts != null ) {
        if( m_pStoreProducts.Count > 0 ) {
          if( m_pStoreProducts[0] != null ) {
            // The symbol of the first product stands for all. The result is empty when the list is
            // missing, is empty, or starts with null.
            sCode = m_pStoreProducts[0].CurrencySymbol;
          }
        }
      }
      return sCode;
    }

    public static void Log( string sLog ) {
    }

    #region IPausable implementation

    public void InitializePausable() {
      // Registers this manager with the RenrenorPausable singleton; Start calls it.
      SingletonClass<RenrenorPausable>.GetInstance().AddPausable( this );
    }

    #endregion

    public bool IsExecuting() {
      foreach( QuabeBex pStore in GetStores() ) {
        if( pStore != null ) {
          // The manager counts as busy when some store is either fetching its item list or in a
          // purchase.
          if( pStore.IsRequestingItemList() || pStore.IsPurchasingProduct() ) {
            return true;
          }
        }
      }
      return false;
    }

    public void ValidateStores() {
      int vCount = GetStores().Length;
      // Only logs an error, so callers go on iterating the empty array.
      if( vCount <= 0 ) {
        Debug.LogError( "QuabeBexManager has no stores in instance. Just call Reset to fix" );
      }
    }
  }
}
