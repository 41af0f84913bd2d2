using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public interface ITriggerEventReceiver
{
	void OnEnter( BaseEnemy pUnity );
	void OnExit( BaseEnemy pUnity );
}

public interface IChatEventReceiver
{
    void OnChatItemAdded(ChatController.ChatItem pChatItem);
}


public interface IControllerInputReceiver
{
	void OnInputStart();
	void OnInputContinue();
	void OnQuickTap();
	void OnDoubleTap();
	void OnInputEnd();
	void OnStartZoom();
	void OnZoom( float fDist );
	void OnCancelZoom();
	void OnDrag();

	void SetCurrentController( BaseController pController );
}


public interface IPausable
{
    void InitializePausable();
    bool IsExecuting();
}

public interface IPausableManager
{
    void AddPausable(IPausable pObj);
    void RemovePausable(IPausable pObj);
    bool IsExecuting();
}



public interface IDonationCamp
{
	int GetCapacityDonation();
}

public interface IWebService
{
    void AddCachedActionNotAllowed(string action);
    void AddClearCachedTrigger(string sAction, string sToClearAction);
    void AddServer(string url, bool resetList = false);
    string AppKey
    {
        get;
        set;
    }
    int BundleId
    {
        get;
        set;
    }
    bool CacheEnabled
    {
        get;
        set;
    }
    /// <summary>
    /// The overloads without a route or with a dictionary send form parameters, and the jsonparam
    /// overload sends a raw JSON body. Each returns the WWW request it started.
    /// </summary>
    WWW CallAction(Dictionary<string, string> param, WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null);
    WWW CallAction(string route, Dictionary<string, string> param, WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null);
    WWW CallAction(string route, string jsonparam, WebServiceScript.ResultHandler handler, WebServiceScript.ResultHandler callback = null);
    /// <summary>
    /// The default "all" clears every cached action, not just one.
    /// </summary>
    void ClearCache(string act = "all");
    bool ForceRestart
    {
        get;
        set;
    }
    bool ForceUncompressionMode
    {
        get;
        set;
    }
    bool IsProcessingAnyRequest();
    bool IsRestartLocked();
    void LockRestart();
    Defs.Publisher_e Publisher
    {
        get;
        set;
    }
    bool RefreshControllerUrl();
    void Reset();
    void RestartApplication();
    string Secret
    {
        get;
        set;
    }
    void SetTimeScale(float fTimeScale);
    void ShowConnectionError(CommonDefs.SimpleCommand callback);
    void StopRequests();
    void TestConnection();
    /// <summary>
    /// The overload without an argument behaves like the paused variant with its own default.
    /// </summary>
    void TestConnection(bool paused);
    void UnlockRestart();

    string GetServerUrl();
    void ResetServerList();
    void LoadClearCachedTriggersFromJson(String json);
    void InitMonitoredActionsFromJson(String json_actions);

    /// <summary>
    /// Método auxiliar para gerar assinatura para validação que os requests são nossos
    /// </summary>
    /// <param name="input"></param>
    /// <returns>Assinatura do input, com a secret key</returns>
    string GenerateSignature(string input);

    string VersionInfo
    {
        get;
        set;
    }
    string CTag
    {
        get;
        set;
    }
    float LagTolerance
    {
        get;
        set;
    }
    WebServiceEngine WSEngine
    {
        get;
        set;
    }
    int MaxRetryCount
    {
        get;
        set;
    }
    int ErrorCount
    {
        get;
    }
    int RequestCount
    {
        get;
    }
    float AvarageRequestTime
    {
        get;
    }

    void SetDelegates(Action<object> ShowLoadingDel, Action<object> CloseLoadingDel, Action<object> ShowRetryDel, Action<object> ShowReloadDel);
    void SetConnectionErrorSetting(Dictionary<string, ConectionErrorSetting> lConectionErrorSettings);
    void InitInvisibleActionsFromJson(string json_actions);
    bool IsActionInvisible(string act);
}


public interface IRenrenorSDK
{
    AvailableSDKs GetSdkType();

    void Initialize();
    bool IsAvailable();
    void Disable();
    bool Validate();
    string DumpKeys();
    void RemoveFromProject(bool bReverse = false);
}

public interface IRenrenorOfferWall
{
    void SetupOfferWall(RenrenorSDKHelper.OnComplete pOnAdOpen, RenrenorSDKHelper.OnComplete pOnClose, RenrenorSDKHelper.OnCompleteIntParam pOnWonPoints, RenrenorSDKHelper.OnCompleteIntParam pOnResumePoints);
    void ShowOfferWall(string sTag);
}

public interface IRenrenorAd
{
    AdAvailabilityConfig GetAdType();
    bool IsAvailable();
    void SetupAd(RenrenorSDKHelper.OnComplete pOnAdOpen, RenrenorSDKHelper.OnComplete pOnAdClose, RenrenorSDKHelper.OnComplete pOnAdClick, RenrenorSDKHelper.OnComplete pOnAdFail);
    bool IsRewardAdAvailable();
    bool ShowIntertitial();
    bool ShowRewardIntertitial();
    bool ShowBanner();
    bool CloseBanner();
}

public interface IRenrenorAnalytics
{
    void InitializeAnalytics();
    AvailableAnalytics GetAnalyticType();
    void LogEvent(string sEventId);
    void LogEventWithParam(string sEventId, string sKey, string sValue);
    void LogEventWithParams(string sEventId, bool bTimed, params string[] sParams);
    void EndTimedEvent(string sEventId, params string[] sParams);
    void LogError(string sErrorId, string sMessage);
    void LogPurchase(QuabeBex.StoreProduct pStoreProduct, string sPrice);
    void SetUserProps(string sUserId, int iUserAge, string sUserGender);
}

public interface IRenrenorBoaCompraConfig
{
    bool Enabled { get; }
    string BoaCompraCheckoutURL { get; }
    RenrenorBoaCompraCurrency AcceptedCurrencies { get; }
    int GameID { get; }
    string[] PlayerTags { get; }
}

public interface IRenrenorUpdater
{
    /// <summary>
    /// Managers call these instead of Unity's own callbacks, and only while IsActive returns true.
    /// </summary>
    void RenrenorUpdate();        //analogo ao Update do MonoBehaviour
    void RenrenorLateUpdate();    //analogo ao LateUpdate do MonoBehaviour
    void RenrenorFixedUpdate();   //analogo ao FixedUpdate do MonoBehaviour
    /// <summary>
    /// IsActive reports whether the updater is active in the manager, not whether its GameObject is
    /// active.
    /// </summary>
    bool IsActive();         //Indica se o updater este ativo (diretamente no manager!)
}

public interface IHealthBarInfo
{
    float GetHealthBarMaximum();
    float GetHealthBarValue();
    bool  MayShowHealthBar();
    Transform GetTransform();
    Vector2 GetHealthBarScale();
    

    void SetHealthBarView(HealthBarView pView);
    HealthBarView GetHealthBarView();
}


public interface ICollectableObject //ICollectable ja eh uma classe!
{
    RESOURCE_TYPE GetResourceType();

    bool MayCollect();
    /// <summary>
    /// This returns the amount available to collect, while CollectResource performs the collection
    /// and returns what was taken.
    /// </summary>
    int GetResourceCount();   //Retorna o recurso coletavel em quantias

    int CollectResource();    //Coleta do jeito que a classe faz seu gerenciamento interno

    int GetResourceCapacity();

	/// <summary>
	/// The lowercase name lets a MonoBehaviour's inherited transform property satisfy this member
	/// without any extra code.
	/// </summary>
	Transform transform { get; }
}

public interface IUpgradable
{
    int Level
    {
        get;
        set;
    }
}


public interface IProfileGUI
{
	void OnChangeThorium( int iOldValue, int iNewValue );
	void OnChangeNano( int iOldValue, int iNewValue );
	void OnChangeCash( int iOldValue, int iNewValue );
	void OnChangeMaxThorium( int iOldValue, int iNewValue );
	void OnChangeMaxNano( int iOldValue, int iNewValue );
    void OnChangeMaxWorkerAmount(int iOldValue, int iNewValue);   
}

public enum SkillPropertyType
{
    NONE             = 0, 
    /// <summary>
    /// The values look like bit flags, but the enum has no [Flags] attribute, so ToString and
    /// parsing treat combined values as plain numbers.
    /// </summary>
    COOLDOWN         = 0x01,          
    DAMAGE           = 0x02,          
    DURATION         = 0x04,          
    RADIUS           = 0x08,          
    /// <summary>
    /// EFFECT is hex 0x16, which is 22 in decimal and sets the DURATION bit (0x04) together with
    /// two other bits, so it is not a single flag; testing (value &amp; EFFECT) != 0 is also true
    /// for a plain DURATION value.
    /// </summary>
    EFFECT           = 0x16          
}

public interface ITutorialStep
{
	void StartStep(TutorialSettings pSetting);

	void SetManager(MonoBehaviour pManager);
}

public enum TroopDonationType
{
    NONE,
    DEFENDER,
    UNIT
}

public interface IProgressObject
{
    /// <summary>
    /// This returns the remaining time in ticks, while GetProgressTotalTime returns the full
    /// duration. A progress fraction is 1 - remaining/total.
    /// </summary>
    long GetProgressRemainingTick();       //pega o tempo que falta para completar o progresso!
    long GetProgressTotalTime();
    string GetStateText();
    bool ShowProgress();

    //Usado no Tutorial pra executar algo quando clicar no edificio de cima
    Transform transform { get; }
}

public interface IPillarModel
{
    bool HasPillar();
    Transform[] GetPillars();
}

public interface IStateBuildingModel
{
    int GetMaxState();
    void SetState(int iState);
}

//Interface criada pra poder classificar quais itens podem ser coletados (ou roubados, ou tacados pro alto) por inimigos FLYING, assim vai fazendo seu mestrado aos poucos :D
public interface IStealableBuilding
{
    bool HasThorium();
    bool HasNano();

    /// <summary>
    /// When bApply is false the call only computes the amount that would be stolen and does not
    /// change any stored resource.
    /// </summary>
    int StealThorium(bool bApply);
    int StealNano(bool bApply);

    int CalcMaxStealThorium();
    int CalcMaxStealNano();

    /// <summary>
    /// The default of Undefined leaves the resource type to the implementation.
    /// </summary>
    void SetResourceCount(int iAmount, RESOURCE_TYPE pType = RESOURCE_TYPE.Undefined);
}


public interface IRestarter
{
    void OnGameRestar();
}


public interface IShaderBuilding
{
    void SetShaderKeyWord(string sKey, bool bEnable);
}


public interface IMultiColored
{
	void SwitchColor( int index );
	Color CurrentColor { get; set; }
	int AddColor( Color color );
	void ChangeColor( Color color, int index );
	int Size { get; }
	IEnumerable<Color> Colors { get; }
}

namespace Dorvenex
{

public interface IBomb
{
	void Arm( float countDown );
	void SolveCollision( Collision collider );
	void Explode();
	void Disarm();
}

/// <summary>
/// Abstract Factory pattern
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IFactory<T>
{
    T MakeInstance();
}

/// <summary>
/// Abstract pool pattern
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IPool<T>
{
	void Initialize( int size );
	T GetAnInstance();
	void ReturnInstance( T instance );
	void Clear();
}

/// <summary>
/// Abstract package pattern
/// </summary>
public interface IPackage<T>
{
    T Content { get; set; }
}//interface IPackage<T>

}//namespace Dorvenex

namespace DropSystem
{

	using Dorvenex;

	public delegate void OnExpirationEvent<T>( IDrop<T> drop );
	public delegate void OnCollectionEvent<T>( Collider collider, IDrop<T> drop );


	/// <summary>
	/// IDrop Interface is abstraction of a basic Drop feature pattern.
	/// 
	/// In this interface, 
	/// Drop is a wrapper's call back mechanism which is enable user event-based programming.
	/// DropIt serve method for initiate the drop factory with visible existence element.
	/// IDrop inheritance from IPackage provide generic polymorphism pattern with same interface set.
	/// </summary>
	/// <typeparam name="T">IDrop implementation class</typeparam>
	public interface IDrop<T> : IPackage<T>
	{

		event OnCollectionEvent<T> OnCollectionEvent;
		event OnExpirationEvent<T> OnExpirationEvent;

		void DropIt( float expirationTime, Vector3 position );
		void SetVisible( bool bVisible );
		void SetPosition( Vector3 position );
		void DropIt( float expirationTime );
	} //interface IDrop<T>

	/// <summary>
	/// Content Provider abstraction interface for further customization purpose.
	/// The content provider should have a method that capable to return an instance 
	/// of its own content.
	/// </summary>
	/// <typeparam name="T">IDrop implementation class</typeparam>
	public interface IDropper<T>
	{
		/// <summary>
		/// This is a coroutine that spawns numDrops drops, and it must be run with StartCoroutine.
		/// </summary>
		IEnumerator Start( int numDrops );

		IAssembler<T> Assembler { get; set; }
	}

	/// <summary>
	/// Assembler provider abstraction.
	/// </summary>
	/// <typeparam name="S">Content Provider's type</typeparam>
	/// <typeparam name="T">Assembler's type</typeparam>
	public interface IAssembler<S, T> where S : IDrop<T>
	{
		IDropProvider<T> PackageProvider { get; set; }
		IContentProvider<T> ContentProvider { get; set; }
		IDrop<T> MakeInstance();
	}

	public interface IEngine
	{
		void Initialize();
		void Prepare();
		void StartToDrop();
	}

	public interface IAssembler<T>
	{
		IDropProvider<T> PackageProvider { get; set; }
		IContentProvider<T> ContentProvider { get; set; }

		IDrop<T> MakeInstance();
	}
}//namespace DropSystem

// Define os adtipos que uma propaganda pode ter
[Flags]
public enum RenrenorAdType
{
    None                    = 0,
    /// <summary>
    /// Shifts start at 1, so bit 0 (value 1) is never used. The same holds for OfferTriggerDefs and
    /// OffersTypeDef, whose first member is also 1 &lt;&lt; 1.
    /// </summary>
    AdStartup               = (1 << 1),
    AdInstantFinish         = (1 << 2),
    AdSceneTransition       = (1 << 3),
    AdReward                = (1 << 4),
    All                     = (AdStartup | AdInstantFinish | AdSceneTransition | AdReward),
    /// <summary>
    /// Interstitial is a union of AdStartup, AdInstantFinish and AdReward and leaves out
    /// AdSceneTransition. All ORs in all four bits, so All is binary 11110 (30).
    /// </summary>
    Interstitial            = (AdStartup | AdInstantFinish | AdReward)
}

namespace Solmevio.AdSystem
{
    // Interface que funciona como o helper do sistema de banner
    public interface IRenrenorBanner
    {
        void InitializeBanner(Config.AdSystemConfig pConfiguration);            // Inicializa o helper de banner e o conjunto de adNetwords utilizados pelo helper
        bool IsBannerInitialized();                                             // Define se o helper de banner foi iniciata]
        
        bool IsPlayingBanner();                                                 // Define se o helper esta utilizando algum banner
        bool IsPreloadingBanner();                                              // Define se o helper esta tentando armazenar uma propaganda
        
        bool AreBannersAvailable(Config.AdEvent pAdEvent);                      // Pergunta ao helper se tem alguma propaganda disponivel pra esse momento no jogo
        void PreloadBanner(Config.AdEvent pAdEvent, Action<bool, string> dOnAvailabilityResponse);  // Armazena propaganda

        void ShowBanner(Config.AdEvent pAdEvent, Action<bool> OnAdFinished);    // Mostra Banner e recebe qual método vai ser chamado ao finalizar a propaganda 

        void HideBanner();      // Esconde o banner.
        

        /// <summary>
        /// When several banner helpers are available, the one with the higher priority runs first.
        /// </summary>
        int Priority { get; }                   // A prioridade de execução de um helper de banner.
    }
}
namespace Solmevio.AdSystem
{
    // Interface que compoe os comportamentos dos Helpers de anuncios do Sistema de anuncios
    public interface IRenrenorAdvertisement
    {
        void InitializeAd(Config.AdSystemConfig pConfiguration);          // Inicializa o helper de ad e o conjunto de adNetwords utilizados pelo helper
        bool IsAdInitialized();                                         // Define se o helper foi iniciata]

        bool IsPlayingAd();                                             // Define se o helper esta utilizando algum ad
        bool IsPreloadingAd();                                          // Define se o helper esta tentando armazenar uma propaganda

        bool AreAdsAvailable(Config.AdEvent pAdEvent);                  // Pergunta ao helper se tem alguma propaganda disponivel pra esse momento no jogo.

        void ShowAd(Config.AdEvent pAdEvent, Action<RenrenorAdSystem.AdResult> OnAdFinished);                                         // Tenta rodar algum anuncio

        void PreloadAd(Config.AdEvent pAdEvent, Action<bool, string> dOnAvailabilityResponse);         // Armazena propaganda

        /// <summary>
        /// When several advertisement helpers are available, the one with the higher priority runs
        /// first.
        /// </summary>
        int Priority { get; }                                          // A prioridade de execução de um helper.
    }
}
namespace Solmevio.DataCollection {
    public enum RenrenorDataCollectType
    {
        FPS = 0,
        LOADING = 1,
        ERROR_CONNECTION = 2,
        EXCEPTIONS = 3,
        LATENCY = 4
    }
}

namespace Solmevio.DataCollection {
    public interface IDataCollector
    {
        void Init();
        System.Collections.Hashtable SerializeData();
        int GetDataCollectorType();
        bool IsEnabled();
        void SetEnabled(bool bEnabled);
        void Save(bool bMerge);
        string GetSave();
        void ClearSave();
    }
}
namespace Solmevio.Math.Interpolation
{
    /// <summary>
    /// The input x is in the range 0 to 1. A control point maps to itself, and between two points
    /// the value is interpolated linearly, so x = 0.6 between points 0.5 and 0.7 is 0.5 of the way
    /// along that span.
    /// </summary>
    internal interface IRenrenorInterpolation
    {
        /// <summary>
        /// Por enquanto, a interpolação sempre será feita entre 0 e 1
        /// 
        /// Exemplo:
        /// Curva com control points 0, 0.5, 0.7 e 1 e:
        ///		
        ///		curve.Interpolate(0) = retorna 0
        ///		
        ///		curve.Interpolate(0.25) = esta 1/4 do caminho entre os stops 0 e 0.5 e postanto, seu valor Y será automaticamente interpolado.
        ///		
        ///		curve.Interpolate(0.5) = retorna 0.5
        ///		
        ///		curve.Interpolate(0.6) = esta 2/5 do caminho entre os stops 0.5 e 0.7 e postanto, seu valor Y será automaticamente interpolado.
        /// 
        ///		curve.Interpolate(0.7) = retorna 0.7
        ///		
        ///		curve.Interpolate(0.8) = esta 1/3 do caminho entre os stops 0.7 e 1 e postanto, seu valor Y será automaticamente interpolado.
        ///		
        ///		curve.Interpolate(1) = retorna 1
        ///		
        /// 
        /// </summary>
        /// <param name="x">valor de entrada</param>
        /// <returns>valor interpolado</returns>
        float Interpolate(float x);
    }
}
namespace Optimization {
    /// <summary>
    /// The count fields give how many entries of each array are in use, so the arrays may be larger
    /// than these counts.
    /// </summary>
    public struct SubMesh {
        public Material material;
        public Mesh mesh;
        public int numVertices;
        public int numTriangles;
        public int numNormals;
        public int numUVs;
        public Vector3[] vertices;
        public int[] triangles;
        public Vector3[] normals;
        public Vector2[] uvs;
    }
}
namespace Optimization {
    public struct SubMeshData {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector3[] normals;
        public Vector2[] uvs;
    }
}
namespace Optimization {
    /// <summary>
    /// The key is paired with the world matrix used to bake its mesh into the merged result.
    /// </summary>
    public struct SubMeshPair<T> {
        public T key;
        public Matrix4x4 transform;
    }
}
namespace GoogleMobileAds.Common
{
    internal interface IAdListener
    {
        void FireAdLoaded();
        void FireAdFailedToLoad(string message);
        void FireAdOpened();
        void FireAdClosing();
        void FireAdClosed();
        void FireAdLeftApplication();
    }

    internal interface IGoogleMobileAdsBannerClient
    {
        void CreateBannerView(string adUnitId, GoogleMobileAds.Api.AdSize adSize, GoogleMobileAds.Api.AdPosition position);
        void LoadAd(GoogleMobileAds.Api.AdRequest request);
        void ShowBannerView();
        void HideBannerView();
        void DestroyBannerView();
    }

    internal interface IGoogleMobileAdsInterstitialClient
    {
        void CreateInterstitialAd(string adUnitId);
        void LoadAd(GoogleMobileAds.Api.AdRequest request);
        bool IsLoaded();
        void ShowInterstitial();
        void DestroyInterstitial();
        void SetInAppPurchaseParams(IInAppPurchaseListener listener, string androidPublicKey);
    }

    internal interface IInAppPurchaseListener
    {
        void FireOnInAppPurchaseFinished(GoogleMobileAds.Api.IInAppPurchaseResult result);
        bool FireIsValidPurchase(string sku);
    }
}
namespace Pathfinding {
    /// <summary>
    /// Delegate type for callbacks for nodes.
    /// See: RecursiveStep
    /// </summary>
    public delegate void GraphNodeDelegate(GraphNode node);
}
namespace Pathfinding {
    /// <summary>
    /// Delegate type for callbacks for nodes with the option to cancel the search.
    /// See: RecursiveCancelableStep
    /// </summary>
    public delegate bool GraphNodeDelegateCancelable(GraphNode node);
}
namespace Pathfinding {
    public enum ColliderType
    {
        Sphere,
        Capsule,
        Ray
    }
}
namespace Pathfinding {
    /// <summary>
    /// Specializes graph nodes for funnel algorithms.
    /// Some graph types which support funnel algorithms will implement this interface.
    /// This interface will most often be used when trying to get a funnel (corridor) from a graph.
    /// </summary>
    public interface IFunnelGraph
    {
        /// <summary>
        /// Builds a funnel corridor for a node list.
        /// The nodes needs to be continous and all part of the searched mesh.
        /// </summary>
        void BuildFunnelCorridor(List<GraphNode> path, int sIndex, int eIndex, List<Vector3> left, List<Vector3> right);
        /// <summary>Adds the portal between n1 and n2 to the funnel corridor</summary>
        void AddPortal(GraphNode n1, GraphNode n2, List<Vector3> left, List<Vector3> right);
    }
}
namespace Pathfinding {
    /// <summary>
    /// Declares graph nodes that have a position and are comparable to other nodes.
    /// Nodes of this type and graphs that produce those nodes are compatible with a large number of modifiers (see modifiers page).\n
    /// These include smoothing modifiers, the funnel modifier and the line of sight modifier.
    /// </summary>
    public interface INavmesh
    {
        /// <summary>
        /// Returning false from the delegate stops the enumeration early.
        /// </summary>
        void GetNodes(GraphNodeDelegateCancelable del);
    }
}
namespace Pathfinding {
    /// <summary>
    /// Classes which store nodes in an array and assign each node an index.
    /// Classes which implement this interface will sometimes be able to use the internal variable nodeArrayIndex to speed up the implementation.
    /// This is not crucial however, it can always fall back to another method.
    /// </summary>
    public interface INavmeshHolder
    {
        Int3 GetVertex(int i);

        /// <summary>
        /// Get node index from vertex index.
        /// The vertex index is an integer specifying the node and vertex: (nodeIndex<<VertexIndexBits) | vertexIndex.
        /// </summary>
        int GetVertexArrayIndex(int index);

        void GetTileCoordinates(int tileIndex, out int x, out int z);
    }
}
