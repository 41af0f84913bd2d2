/*
 * Holds one player's profile and economy state: identity, the cash, thorium and nano balances with
 * their capacity caps, VIP rank, shield timing, clan, tutorial and bonus strings. It converts that
 * state to and from JSON through a Hashtable and JsonObjectHelper. The balance setters are the
 * main path: each calls ClearSave for the Player save type, clamps the value, and notifies
 * delegates, the profile GUI and OfferTriggerEvents. Thorium and nano are also pushed to buildings
 * when this player owns the scene. UpdateMaxCapacity sets the caps, which re-clamp current
 * amounts; VIP data and build reduction are cached until SetVipRank clears them.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The debugger shows the DebuggerDisplay property (name, level and clan id) instead of the bare
/// type name.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
public class PlayerInfo : IJsonObject {
   /// <summary>
   /// EncodedInt and EncodedFloat fields convert implicitly to and from int and float, which the
   /// plain assignments and int returns throughout rely on.
   /// </summary>
   private EncodedInt m_iId = 0;
    protected string m_sName = "Guest";
    protected string m_sImageURL;
    /// <summary>
    /// Both login fields hold DateTime ticks, converted in FromJsonObject from the unix-seconds
    /// values the JSON carries.
    /// </summary>
    protected long m_iFirstLogin;
    protected long m_iEventLogin;
    public bool m_bLogged;
    protected string m_sTutoData;
    protected string m_sTrashdata;

    protected int m_iLevel;
    protected int m_iExperience;
    protected int m_iGamePoints;
    protected EncodedInt m_iTrophies = 0;
    protected EncodedInt m_iVipRank = 0;
    protected EncodedFloat m_fSpendings = 0;

    protected string m_sFacebook;
    protected string m_sTwitter;

    /// <summary>
    /// The shield start and duration share one tick unit, so GetShieldRemainingTime can subtract
    /// them directly from the server time.
    /// </summary>
    protected bool m_bShieldEnabled;
    protected long m_iShieldSince;
    protected long m_iShieldDuration;

    /// <summary>
    /// HasClan requires an id above zero, so both this -1 default and 0 mean "no clan".
    /// </summary>
    protected int m_iClanId = -1;
    protected string m_sClanLogoPath = string.Empty;
    protected string m_sClanName = string.Empty;
    protected int m_iDharmaPoints;

    protected EncodedInt m_iCash = 0;
    protected EncodedInt m_iThorium = 0;
    protected EncodedInt m_iNano = 0;
    /// <summary>
    /// The caps start at 0, so any SetThorium or SetNano call made before SetMaximumThorium or
    /// SetMaximumNano stores at most 0.
    /// </summary>
    protected EncodedInt m_iMaxThorium = 0;
    protected EncodedInt m_iMaxNano = 0;
    /// <summary>
    /// Both bonus strings are small JSON objects read by GetLoginRewardData through the keys id, co
    /// and gr.
    /// </summary>
    protected string m_sDailyBonusData;
    protected string m_sTimeBonusData;
    protected EncodedInt m_iWorkerAmount = 0;
    protected EncodedInt m_iBullets = 0;

    protected EncodedInt m_iBattleAmount = 0;
    protected bool m_bConverted;

    private string m_sFacebookId = string.Empty;
    private string m_sFacebookAvatarUrl = string.Empty;
    private string m_sFacebookData = string.Empty;

    protected ShopVisitData m_pShopVisitData;
    /// <summary>
    /// Three item slots; in this class only SetFake fills them.
    /// </summary>
    protected ItemType[] m_pItemType = new ItemType[3];

    protected HeroType m_pCurrentHero;
    protected HeroType m_pHeroDefender;

    private string m_sEventJson = string.Empty;

    private string m_sCountry = string.Empty;

    protected IProfileGUI m_pProfileGUI;

    /// <summary>
    /// Multicast delegates built up with the Add*ChangeDel and Remove*ChangeDel methods; ClearData
    /// sets all three to null.
    /// </summary>
    protected CommonDefs.IntParameterCommand m_delOnChangeThorium;
    protected CommonDefs.IntParameterCommand m_delOnChangeNano;
    protected CommonDefs.IntParameterCommand m_delOnChangeCash;
    private ChatRoleInfo m_pChatRole;

    private string[] m_sTags;
    private float m_fAvgSession;
    /// <summary>
    /// Lazy caches for the VIP lookup and its build-time reduction; null means "not computed yet",
    /// and SetVipRank clears both.
    /// </summary>
    protected VipData m_pVipData;
    protected float? m_fVipBuildReduction;

    private int m_iElvotorPoints;
    private int m_iElvotorUser;


    /// <summary>
    /// ClearData runs here, so every field it lists starts from its empty value rather than the
    /// field initializer.
    /// </summary>
    public PlayerInfo() {
        ClearData();
    }

    public PlayerInfo(JsonObjectHelper json)
        : this() {
        // this() has already run ClearData, so any field that FromJsonObject does not assign keeps
        // its cleared value.
        FromJsonObject(json);
    }

    /// <summary>
    /// ClearData is not called on this path, so the other fields keep their declaration
    /// initializers.
    /// </summary>
    public PlayerInfo(int iId, string sName, int iClanID) {
        m_iId = iId;
        m_sName = sName;
        m_iClanId = iClanID;
        
    }
    public void SetFacebookId(string iId) {
        m_sFacebookId = iId;
        // m_sFacebook is also set, so GetFacebook, IsLoggedToFacebook and the fb_account JSON key
        // all reflect the new id.
        m_sFacebook = iId;
    }

    public string GetFacebookId() {
        return m_sFacebookId;
    }

    public void SetFacebookData(string sData) {
        m_sFacebookData = sData;
    }

    public string GetFacebookData() {
        return m_sFacebookData;
    }

    public string TutoData {
        get { return m_sTutoData; }
        set {
            m_sTutoData = value;
        }
    }
    public void SetTutorialData(TUTORIAL_TYPE eType,bool bAutoSerialize=false) {
        // Stores the enum member's name, which is the exact text that IsTutorialData compares
        // against later.
        SetTutorialData(eType.ToString(),bAutoSerialize);
    }

    public void SetTutorialData(string sNewData, bool bAutoSerialize=false) {
        // The server is touched only when auto-serialize is requested and the value actually
        // changes; the field is assigned first so the serialized player already contains the new
        // data.
        if (bAutoSerialize && TutoData != sNewData) {
            TutoData = sNewData;
            //Update server
            Player.SerializePlayer();
            WebServiceHandler.GetInstance().SyncServer();
        } else {
            TutoData = sNewData;
        }        
    }
    public bool IsTutorialData(TUTORIAL_TYPE eType) {
        // string.Compare returns 0 only for equal text, so a null TutoData never matches an enum
        // name.
        return string.Compare(TutoData, eType.ToString()) == 0;
    }

    public ShopVisitData GetShopVisitData() {
        return m_pShopVisitData;
    }

    public string TrashData {
        get { return m_sTrashdata; }
        set {
            m_sTrashdata = value;
        }
    }
    public void SetElvotorUser(bool bIsElvotorUser)
    {
        // Stored as 1 or 0 because the flag is written to JSON as the integer elvotor_user.
        if (bIsElvotorUser)
        {
            m_iElvotorUser = 1;
        }
        else
        {
            m_iElvotorUser = 0;
        }
    }
    public int ElvotorPoints {
        get { return m_iElvotorPoints; }
        set {
            m_iElvotorPoints = value;
        }
    }

    public int GetId() {
        return m_iId;        
    }

    public long GetFirstLogin() {
        return m_iFirstLogin;
    }

    public long GetEventLogin() {
        return m_iEventLogin;
    }

    public HeroType GetCurrentHeroType() {
        return m_pCurrentHero;
    }

    public HeroType GetHeroDefenderType() {
        return m_pHeroDefender;
    }

    public ItemType[] GetItemTypes() {
        return m_pItemType;
    }

    public int GetGamePoints() {
        return m_iGamePoints;
    }

    public void SetCurrentHeroType(HeroType eHeroType) {
        m_pCurrentHero = eHeroType;
    }

    public void SetHeroDefenderType(HeroType eHeroType) {
        m_pHeroDefender = eHeroType;
    }

    public void AddResource(RESOURCE_TYPE eResource, int iAmount) {
        // Only thorium, nano and cash are handled; any other type is ignored, and the stored
        // amounts returned by AddThorium and AddNano are discarded.
        switch (eResource) {
            case RESOURCE_TYPE.Thorium:
                AddThorium(iAmount);
                break;
            case RESOURCE_TYPE.Nano:
                AddNano(iAmount);
                break;
            case RESOURCE_TYPE.Cash:
                AddCash(iAmount);
                break;
            default:
                break;
        }
    }

    public bool HasResource(RESOURCE_TYPE eResource, int iAmount) {
        // For the three handled types, the check passes when the current balance is at least the
        // amount; any other type always reports false.
        switch (eResource) {
            case RESOURCE_TYPE.Thorium:
                return GetThorium() >= iAmount;
            case RESOURCE_TYPE.Nano:
                return GetNano() >= iAmount;
            case RESOURCE_TYPE.Cash:
                return GetCash() >= iAmount;
            default:
                return false;
        }
    }

    public int GetCash() {
        return m_iCash;
    }

    /// <summary>
    /// This function is used to set all the player's resources, so it's
    /// ok to set the cash to 0
    /// </summary>
    /// <param name="iCash"></param>
    public void SetCash(int iCash) {
        // ClearSave for the Player save type runs before the balance changes, as it does in the
        // thorium and nano setters.
        WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Player);

        int iOldCash = GetCash();
        // Cash is floored at zero and has no upper cap: with 30 cash, RemoveCash(50) calls
        // SetCash(-20), which stores 0.
        m_iCash = Mathf.Max(0, iCash);
        // The delegates fire on every call, even when the clamped value is unchanged.
        if (m_delOnChangeCash != null) {
            m_delOnChangeCash(GetCash());
        }

        // The profile GUI is told only about an actual change, with the old and new amounts.
        if (m_pProfileGUI != null && iOldCash != (int)m_iCash) {
            m_pProfileGUI.OnChangeCash(iOldCash, (int)m_iCash);
        }

        // The offer trigger receives the old and new balances on every call, including calls that
        // leave the balance unchanged.
        OfferTriggerEvents.OnBalanceChanged(RESOURCE_TYPE.Cash, iOldCash, (int)m_iCash);
    }


    public void AddCash(int iCash) {
        // A negative argument is passed straight through, so AddCash(-10) behaves like
        // RemoveCash(10).
        SetCash(GetCash() + iCash);
    }

    public void RemoveCash(int iCash) {
        SetCash(GetCash() - iCash);
    }

    public int GetThorium() {
        return m_iThorium;
    }

    public void SetThorium(int iAmount) {
        WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Player);
        int iOldThorium = GetThorium();
        // Only the upper bound is applied here; unlike SetCash there is no floor at zero.
        m_iThorium = Mathf.Min(iAmount, GetMaximumThorium());
        // Only the PlayerInfo whose id matches the scene owner pushes the new total to
        // BuildingsInfoManager.
        if (HasSameId(SceneBuildingInfo.GetOwnerPlayer())) {
            BuildingsInfoManager.GetInstance().DistributeThorium(GetThorium());
        }
        if (m_delOnChangeThorium != null) {
            m_delOnChangeThorium(GetThorium());
        }

        // Unlike cash, the GUI is notified even when the amount did not change.
        if (m_pProfileGUI != null) {
            m_pProfileGUI.OnChangeThorium(iOldThorium, m_iThorium);
        }

        OfferTriggerEvents.OnBalanceChanged(RESOURCE_TYPE.Thorium, iOldThorium, m_iThorium);
    }

    /// <summary>
    /// Returns the amount that actually fits. With a cap of 1000 and 900 stored, AddThorium(300)
    /// returns min(100, 300) = 100, and SetThorium(1200) then stores 1000. The free space is read
    /// before SetThorium changes the balance.
    /// </summary>
    public int AddThorium(int iAmount) {
        int iRemove = 0;
        // Zero or negative amounts change nothing and return 0.
        if (iAmount > 0) {
            int iNewThorium = GetThorium() + iAmount;
            iRemove = Mathf.Min(GetMaximumThorium() - GetThorium(), iAmount);
            SetThorium(iNewThorium);
        }
        return iRemove;
    }

    public void RemoveThorium(int iAmount) {
        // Non-positive amounts are ignored, so this call can never raise the balance.
        if (iAmount > 0) {
            int iNewThorium = GetThorium() - iAmount;
            SetThorium(iNewThorium);
        }
    }

    public int GetThoriumFreeSpace() {
        // Usually zero or more, because SetMaximumThorium lowers the balance whenever the cap
        // drops below it.
        return GetMaximumThorium() - GetThorium();
    }

    public int GetNano() {
        return m_iNano;
    }

    /// <summary>
    /// Follows the same sequence as SetThorium: save clear, cap clamp, owner distribution,
    /// delegates, GUI, offer trigger.
    /// </summary>
    public void SetNano(int iAmount) {
        WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Player);
        int iOldNano = GetNano();
        m_iNano = Mathf.Min(iAmount, GetMaximumNano());
        if (HasSameId(SceneBuildingInfo.GetOwnerPlayer())) {
            BuildingsInfoManager.GetInstance().DistributeNano(GetNano());
        }
        if (m_delOnChangeNano != null) {
            m_delOnChangeNano(GetNano());
        }
        if (m_pProfileGUI != null) {
            m_pProfileGUI.OnChangeNano(iOldNano, m_iNano);
        }

        OfferTriggerEvents.OnBalanceChanged(RESOURCE_TYPE.Nano, iOldNano, m_iNano);
    }

    /// <summary>
    /// With a nano cap of 500 and 450 stored, AddNano(80) returns min(50, 80) = 50, and
    /// SetNano(530) then stores 500.
    /// </summary>
    public int AddNano(int iAmount) {
        int iRemove = 0;
        if (iAmount > 0) {
            int iNewNano = GetNano() + iAmount;
            iRemove = Mathf.Min(GetMaximumNano() - GetNano(), iAmount);
            SetNano(iNewNano);
        }
        return iRemove;
    }

    public void RemoveNano(int iAmount) {
        if (iAmount > 0) {
            int iNewNano = GetNano() - iAmount;
            SetNano(iNewNano);
        }
    }

    /// <summary>
    /// How much more nano fits under the cap; HasEnoughSpace uses it.
    /// </summary>
    public int GetNanoFreeSpace() {
        return GetMaximumNano() - GetNano();
    }

	public int GetLevel() {
		return m_iLevel;
	}
	
	public void SetLevel( int iLevel ) {
		m_iLevel = iLevel;
	}

    public int GetVipRank() {
        return m_iVipRank;
    }

    public bool IsVip() {
        // Any rank above zero counts as VIP.
        return m_iVipRank > 0;
    }


    public void SetVipRank(int iVipRank) {
        m_iVipRank = iVipRank;
        // Both caches are cleared so the next GetVipData or GetBuildReduction call recomputes them
        // for the new rank.
        m_fVipBuildReduction = null;
        m_pVipData = null;
    }

    public float GetBuildReduction() {
        // Computed once per rank. A non-VIP player has no VipData, so 0 is cached and returned
        // until SetVipRank clears the cache.
        if(!m_fVipBuildReduction.HasValue)
        {
            float fReduction = 0.0f;
            VipData vipData = GetVipData();
            if (vipData != null)
            {
                if (vipData != null)
                {
                    fReduction = vipData.GetBuildTimeReduction();
                }
            }
            m_fVipBuildReduction = fReduction;
        }

        return m_fVipBuildReduction.Value;
    }

    public VipData GetVipData() {
        // Looked up from GameDataReader with 1 and the current rank only when the player is VIP
        // and nothing is cached; otherwise the cached value, possibly null, is returned.
        if (IsVip() && m_pVipData == null) {
            m_pVipData = GameDataReader.GetVipDataSum(1, GetVipRank());
        }

        return m_pVipData;
    }

    public float GetSpendings() {
        return m_fSpendings;
    }


    public int GetExperience() {
        return m_iExperience;
    }

    public int GetClanId() {
        return m_iClanId;
    }

    public void SetClanId(int iValue) {
        m_iClanId = iValue;
    }

    public int GetDharmaPoints() {
        return m_iDharmaPoints;
    }

    public string GetClanName() {
        return m_sClanName;
    }

    public string GetClanLogoPath() {
        return m_sClanLogoPath;
    }

    public bool HasClan() {
        // Ids of 0 or below, including the -1 default, mean no clan.
        return m_iClanId > 0;
    }

    /// <summary>
    /// Does not call ClearSave itself; that happens only through SetThorium when the balance is
    /// clipped.
    /// </summary>
    public void SetMaximumThorium(int iMaxThorium) {

        int iOldMax = GetMaximumThorium();
        m_iMaxThorium = iMaxThorium;
        // Lowering the cap clips the balance. For example, 1800 thorium with a new cap of 1500
        // calls SetThorium(1500).
        if (GetThorium() > m_iMaxThorium) {
            SetThorium(m_iMaxThorium);
        }
        // The owner's buildings receive the total again even when SetThorium has already sent it,
        // so a raised cap also redistributes.
        if (HasSameId(SceneBuildingInfo.GetOwnerPlayer())) {
            BuildingsInfoManager.GetInstance().DistributeThorium(GetThorium());
        }

        // The GUI is told only when the cap value really changed.
        if (m_pProfileGUI != null && iOldMax != m_iMaxThorium) {
            m_pProfileGUI.OnChangeMaxThorium(iOldMax, m_iMaxThorium);
        }
        
    }

    public int GetMaximumThorium() {
        return m_iMaxThorium;
    }

    public void SetMaximumNano(int iMaxNano) {
        int iOldMax = GetMaximumNano();
        m_iMaxNano = iMaxNano;
        // When the cap drops below the current nano, the balance is cut to the cap through
        // SetNano, so the usual notifications fire.
        if (GetNano() > m_iMaxNano) {
            SetNano(m_iMaxNano);
        }
        if (HasSameId(SceneBuildingInfo.GetOwnerPlayer())) {
            BuildingsInfoManager.GetInstance().DistributeNano(GetNano());
        }

        if (m_pProfileGUI != null && iOldMax != m_iMaxNano) {
            m_pProfileGUI.OnChangeMaxNano(iOldMax, m_iMaxNano);
        }
    }

    public int GetMaximumNano() {
        return m_iMaxNano;
    }

    public bool HasSameId(PlayerInfo anotherPlayer) {
        // A null player never matches; otherwise the two decoded ids are compared as ints.
        if (anotherPlayer != null) {            
            return (int)anotherPlayer.m_iId == (int)m_iId;
        }
        return false;
    }

    public string GetName() {
        // A null name is returned as an empty string so callers and the JSON output never receive
        // null.
        if (m_sName != null) {
            return m_sName;
        }
        return string.Empty;
    }

    public void SetName(string sName) {
        this.m_sName = sName;
    }

	public string GetImageURL()
	{
		if(m_sImageURL != null)
		{
            return m_sImageURL;
		}
		return string.Empty;
	}

    public string GetFacebook() {
        if (m_sFacebook != null) {
            return m_sFacebook;
        }
        return string.Empty;
    }

    public bool IsLoggedToFacebook() {
        // Only the literal "none" counts as not logged in, so an empty or null account string
        // reports true.
        return m_sFacebook != "none";
    }

    public string GetTwitter() {
        if (m_sTwitter != null) {
            return m_sTwitter;
        }
        return string.Empty;
    }

    public int GetWorkerAmount() {
        return m_iWorkerAmount;
    }

    public void SetWorkerAmount(int iAmount) {
        int iOldWorkerAmount = m_iWorkerAmount;
        m_iWorkerAmount = iAmount;

        // The GUI hears only real changes in the worker count.
        if (m_pProfileGUI != null && iOldWorkerAmount != (int)m_iWorkerAmount) {
            m_pProfileGUI.OnChangeMaxWorkerAmount(iOldWorkerAmount, (int)m_iWorkerAmount);
        }
    }

    public void AddWorker() {
        // Adds exactly one worker through SetWorkerAmount, so the GUI is notified.
        SetWorkerAmount(GetWorkerAmount() + 1);
    }

    public int GetTrophies() {
        return m_iTrophies;
    }

    public void SetTrophies(EncodedInt iVal) {
        m_iTrophies = iVal;
    }

    public int GetBattleAmount() {
        return m_iBattleAmount;
    }

    public void SetBattleAmount(int iAmount) {
        m_iBattleAmount = iAmount;
    }

    public void AddBattleAmount(int iAmount) {
        SetBattleAmount(GetBattleAmount() + iAmount);
    }

    public void SetShieldStatus(bool enable, int duration) {
        // Enabling an active shield extends it without moving its start: with 1 hour already set,
        // enabling for 2 more hours gives a 3-hour duration from the same start. Enabling an
        // inactive shield starts it at the current server time.
        if (enable) {
            if (m_bShieldEnabled) {
                m_iShieldDuration = m_iShieldDuration + DorvenexUtility.SecondsToTick(duration);                
            } else {
                m_bShieldEnabled = true;
                m_iShieldDuration = DorvenexUtility.SecondsToTick(duration);
                m_iShieldSince = DorvenexUtility.GetServerTime();                
            }
        } else {
            // Disabling only clears the flag; the start and duration stay as they were.
            m_bShieldEnabled = false;
        }
    }

    public bool IsShieldEnabled() {
        
        // Decided by the remaining time, so an enabled shield whose time has run out reports
        // false.
        if (GetShieldRemainingTime() > 0) {
            return true;
        }
        return false;
    }

    public long GetShieldDuration() {
        return m_iShieldDuration;
    }

    public long GetShieldRemainingTime() {
        if (m_bShieldEnabled) {
            // Remaining = duration minus the time elapsed since the start. A 3600-second shield
            // started 1000 seconds ago leaves the tick value of 2600 seconds. A disabled shield
            // returns -1.
            return GetShieldDuration() - (DorvenexUtility.GetServerTime() - m_iShieldSince);
        }
        return -1;
    }

    public void SetShieldDuration(long iShieldDuration) {
        m_iShieldDuration = iShieldDuration;
    }

    public void SetBullet(int iBullets) {
        m_iBullets = iBullets;
    }

    public int GetBullet() {
        return m_iBullets;
    }

    public bool IsConverted() {
        return m_bConverted;
    }

    /// <summary>
    /// Throws if the array is null; an empty array sets both caps to 0, which clips both balances
    /// to 0.
    /// </summary>
    public void UpdateMaxCapacity(BaseBuilding[] vBuilding) {
        int iMaxThorium = 0;
        int iMaxNano = 0;

        // Only StoreBuilding instances count, and each one adds only the resources it reports
        // holding.
        foreach (BaseBuilding building in vBuilding) {
            if (building is StoreBuilding) {
                StoreBuilding storeBuilding = (StoreBuilding)building;
                if (storeBuilding != null) {
                    if (storeBuilding.HasThorium()) {
                        iMaxThorium = iMaxThorium + storeBuilding.GetCapacityThorium();
                    }
                    if (storeBuilding.HasNano()) {
                        iMaxNano = iMaxNano + storeBuilding.GetCapacityNano();
                    }
                }
            }
        }

        // Applying the caps can clip the current balances through the max setters.
        SetMaximumThorium(iMaxThorium);
        SetMaximumNano(iMaxNano);
    }

    /// <summary>
    /// Each local balance must lie within the server's tolerance of the given value. The checks run
    /// thorium, then nano, then cash, and the first one outside the tolerance returns false. With a
    /// tolerance of 10, local thorium 500 against 515 fails.
    /// </summary>
    public bool IsResourcesSynced(int iCash, int iThorium, int iNano) {
        Debug.Log("t: " + GetThorium() + " t2:" + iThorium);
        int iTolerance = WebServiceHandler.GetInstance().m_ServerDefs.GetCheatTolerance();
        if (Mathf.Abs(GetThorium() - iThorium) > iTolerance) {
            return false;
        }
        
        Debug.Log("n: " + GetNano() + " n2:" + iNano);        
        if (Mathf.Abs(GetNano() - iNano) > iTolerance) {
            return false;
        }
        
        Debug.Log("c: " + GetCash() + " c2:" + iCash);        
        if (Mathf.Abs(GetCash() - iCash) > iTolerance) {
            return false;
        }
        return true;
    }

    public void UpdateResources() { 
    }



    /// <summary>
    /// Clan, VIP, caps, worker amount, tags and the GUI link are left alone. The change delegates
    /// are dropped, so subscribers have to register again afterwards.
    /// </summary>
    public void ClearData() {
        m_sName = string.Empty;
        m_sImageURL = string.Empty;
        m_iThorium = 0;
        m_iNano = 0;
        m_iCash = 0;
        m_iExperience = 0;
        m_iLevel = 0;
        m_iTrophies = 0;
        m_iBattleAmount = 0;
        m_iGamePoints = 0;
        m_iBullets = 0;
        m_sFacebook = string.Empty;
        m_sTwitter = string.Empty;
        m_bShieldEnabled = false;
        m_iShieldSince = 0;
        m_iShieldDuration = 0;
        m_delOnChangeThorium = null;
        m_delOnChangeNano = null;
        m_delOnChangeCash = null;
    }

    public void SetProfileGUI(IProfileGUI pProfileGUI) {
        m_pProfileGUI = pProfileGUI;
    }

    /// <summary>
    /// Check if a certain amount of resource can be added 
    /// </summary>
    /// <param name="eResourceType">Only thorium or nano</param>
    /// <param name="iAmount">AMount needed, if value is negative it will return true</param>
    /// <returns></returns>
    public bool HasEnoughSpace(RESOURCE_TYPE eResourceType, int iAmount) {
        // Compares against the free space, so with a cap of 1000 and 800 stored, 200 passes and
        // 201 fails. Any type other than thorium or nano returns false.
        if (eResourceType == RESOURCE_TYPE.Thorium) {
            return iAmount <= GetThoriumFreeSpace();
        } else if (eResourceType == RESOURCE_TYPE.Nano) {
            return iAmount <= GetNanoFreeSpace();
        }
        return false;
    }

    /// <summary>
    /// Check if the extra resource can be stored, ussually use if the player add another 
    /// building that can store thorium/nano
    /// </summary>
    /// <param name="eResourceType"></param>
    /// <param name="iAmount"></param>
    /// <returns></returns>
    public bool HasMaximumSpace(RESOURCE_TYPE eResourceType, int iAmount) {
        // Compares against the whole cap and ignores the current balance.
        if (eResourceType == RESOURCE_TYPE.Thorium) {
            return iAmount <= GetMaximumThorium();
        } else if (eResourceType == RESOURCE_TYPE.Nano) {
            return iAmount <= GetMaximumNano();
        }
        return false;
    }

    public void AddThoriumChangeDel(CommonDefs.IntParameterCommand del) {
        // Delegates combine by +=, so the same handler added twice is also invoked twice.
        m_delOnChangeThorium += del;
    }

    public void RemoveThoriumChangeDel(CommonDefs.IntParameterCommand del) {
        // Removing a handler that was never added leaves the delegate unchanged.
        m_delOnChangeThorium -= del;
    }

    public void AddNanoChangeDel(CommonDefs.IntParameterCommand del) {
        m_delOnChangeNano += del;
    }

    public void RemoveNanoChangeDel(CommonDefs.IntParameterCommand del) {
        m_delOnChangeNano -= del;
    }

    public void AddCashChangeDel(CommonDefs.IntParameterCommand del) {
        m_delOnChangeCash += del;
    }

    public void RemoveCashChangeDel(CommonDefs.IntParameterCommand del) {
        m_delOnChangeCash -= del;
    }

    public void Serialize() {
        string sJsonData = ToJson();
        // The whole player is stored as JSON under one PlayerPrefs key, which Load reads back.
        PlayerPrefs.SetString("test.playerInfo", sJsonData);        
    }

    public void Load() {
        // With nothing saved, fixed starting values are written straight into the fields,
        // bypassing the caps and every notification.
        string sJsonData = PlayerPrefs.GetString("test.playerInfo", null);
        if (string.IsNullOrEmpty(sJsonData)) {
            m_iThorium = 200;
            m_iNano = 200;
            m_iWorkerAmount = 2;
        } else {
            FromJson(sJsonData);            
        }
    }

    public string ToJson() {
        Hashtable iJsonParams = ToJsonHashtable();

        // MiniJSON encodes the Hashtable produced by ToJsonHashtable, including any subclass
        // override.
        string json = MiniJSON.JsonEncode(iJsonParams);
        return json;
    }

    public void FromJson(string sJson) {
        JsonObjectHelper jsonPlayer = new JsonObjectHelper(sJson);
        FromJsonObject(jsonPlayer);
    }

    public void FromOfferJson(string sJson) {
        JsonObjectHelper jsonPlayer = new JsonObjectHelper(sJson);
        FromOfferJsonObject(jsonPlayer);
    }    

    /// <summary>
    /// The key names match the ones FromJsonObject reads: gold holds thorium, elixir holds nano and
    /// preemium_coins holds cash. Several numbers are written as strings.
    /// </summary>
    public virtual Hashtable ToJsonHashtable() {
        Hashtable iJsonParam = new Hashtable();
        iJsonParam["id"] = m_iId;
        iJsonParam["name"] = GetName();
        iJsonParam["image"] = GetImageURL();
        iJsonParam["tutodata"] = TutoData;
        // The shopdata key is written only when shop visit data exists.
        if (m_pShopVisitData != null) {
            string data = m_pShopVisitData.ToJson();
            iJsonParam["shopdata"] = m_pShopVisitData.ToJson();
        }
        iJsonParam["level"] = m_iLevel.ToString();
        iJsonParam["fb_account"] = GetFacebook();
        iJsonParam["tw_account"] = GetTwitter();
        iJsonParam["shield_enabled"] = m_bShieldEnabled.ToString();
        iJsonParam["shield_since"] = m_iShieldSince.ToString();
        iJsonParam["shield_duration"] = m_iShieldDuration.ToString();
        iJsonParam["selected_hero"] = m_pCurrentHero;
        iJsonParam["hero_defender"] = m_pHeroDefender;

        // The resource, worker, trophy and battle keys are written only when the server
        // definitions report SSO as 0.
        if (WebServiceHandler.GetInstance().m_ServerDefs.GetSSO() == 0) {
            iJsonParam["gold"] = GetThorium().ToString();
            iJsonParam["elixir"] = GetNano().ToString();
            iJsonParam["preemium_coins"] = GetCash().ToString();
            iJsonParam["worker_amount"] = GetWorkerAmount();
            iJsonParam["throphies"] = m_iTrophies.ToString();
            iJsonParam["m_iBattleAmount"] = m_iBattleAmount.ToString();
        }
        iJsonParam["m_iBullets"] = m_iBullets.ToString();
        iJsonParam["daily_bonus"] = m_sDailyBonusData;
        iJsonParam["time_bonus"] = m_sTimeBonusData;
        iJsonParam["trashdata"] = m_sTrashdata;
        iJsonParam["elvotor_user"] = m_iElvotorUser;
        iJsonParam["elvotor_points"] = m_iElvotorPoints;
        iJsonParam["clan_id"] = m_iClanId;
        iJsonParam["clan_logo_path"] = m_sClanLogoPath;
        iJsonParam["clan_name"] = m_sClanName;

        return iJsonParam;
    }

    /// <summary>
    /// An uninitialized helper leaves the player unchanged. Unconditional reads fall back to -1 or
    /// null when a key is missing, while the ContainsKey-guarded reads keep the current values. The
    /// attack-log flag skips the VIP rank, the worker amount and the selected hero.
    /// </summary>
    public virtual void FromJsonObject(JsonObjectHelper data,bool bIsUpdateAttackLog=false) {
        if (data.IsInitialized()) {
            m_iId = data.GetInt("id", -1);
            m_sName = data.GetString("name", null);
            m_sImageURL = data.GetString("image", null);
            try {
                // first_login is taken as unix seconds and stored as ticks; if the conversion
                // throws, the current server time is used and the raw value is logged.
                DateTime dtDateTime = UtilityScript.GetUnixDate(data.GetInt("first_login", -1));
                m_iFirstLogin = dtDateTime.Ticks;
            } catch {
                m_iFirstLogin = DorvenexUtility.GetServerTime();
                Debug.LogError("Error converting first login:" + data.GetString("first_login", null));
            }

            try {
                DateTime dtDateTime = UtilityScript.GetUnixDate(data.GetInt("event_login", -1));
                m_iEventLogin = dtDateTime.Ticks;
            } catch {
                m_iEventLogin = DorvenexUtility.GetServerTime();
                Debug.LogError("Error converting event login:" + data.GetString("event_login", null));
            }

            // Balances are assigned directly, bypassing the caps, ClearSave and the change
            // notifications; the GUI is updated explicitly further down.
            m_iThorium = data.GetInt("gold", -1);
            m_iNano = data.GetInt("elixir", -1);
            m_iCash = data.GetInt("preemium_coins", -1);
            m_sTutoData = data.GetString("tutodata", null);
            // An empty tutorial string is replaced with Login when the local saver records that
            // tutorial as completed; no server sync is triggered.
            if (m_sTutoData == string.Empty) {
                if (DorvenexGameSaver.IsTutorialCompleted(TUTORIAL_TYPE.Login)) {
                    SetTutorialData(TUTORIAL_TYPE.Login);
                }
            }
            string shopData = null;            
            if (data.ContainsKey("shopdata")) {
                shopData = data.GetString("shopdata", null);
            }
            // Shop visit data is replaced only by a non-empty string; otherwise the previous
            // object is kept.
            if (!string.IsNullOrEmpty(shopData)) {
                m_pShopVisitData = new ShopVisitData();
                m_pShopVisitData.FromJson(shopData);
            }
            m_iExperience = data.GetInt("xp", -1);
            m_iLevel = data.GetInt("level", -1);

            if (!bIsUpdateAttackLog) {
                // With VIP enabled, the rank changes only when vip_level is present; with VIP
                // disabled it is forced to 0. Both paths clear the VIP caches through SetVipRank.
                if (WebServiceHandler.GetInstance().m_ServerDefs.IsVipPlayerEnabled()) {
                    if (data.ContainsKey("vip_level")) {
                        SetVipRank(data.GetInt("vip_level", 0));
                    }
                } else {
                    SetVipRank(0);
                }
            }

            m_iTrophies = data.GetInt("throphies", -1);
            if (data.ContainsKey("bullets")) {
                m_iBullets = data.GetInt("bullets", -1);
            }
            if (data.ContainsKey("m_iBattleAmount")) {
                m_iBattleAmount = data.GetInt("m_iBattleAmount", -1);
            }
            m_sFacebook = data.GetString("fb_account", null);
            m_sTwitter = data.GetString("tw_account", null);

            // A missing clan_id yields -1, so HasClan reports false.
            m_iClanId = data.GetInt("clan_id", -1);
            m_iDharmaPoints = data.GetInt("dharma_points", -1);
            
            if (!bIsUpdateAttackLog) {
                m_iWorkerAmount = data.GetInt("worker_amount", -1);
            }
            // The shield is read only when its key exists. For an active shield, the start comes
            // from unix seconds and the duration from seconds; a disabled shield keeps the old
            // start and duration.
            if (data.ContainsKey("shield_enabled")) {
                m_bShieldEnabled = data.GetBool("shield_enabled", false);
                if (m_bShieldEnabled) {
                    DateTime dtDateTime = UtilityScript.GetUnixDate(data.GetInt("shield_since", -1));
                    m_iShieldSince = dtDateTime.Ticks;                    
                    m_iShieldDuration = DorvenexUtility.SecondsToTick(data.GetInt("shield_duration", -1));
                }
            }
            if (!bIsUpdateAttackLog) {                
                m_pCurrentHero = data.GetEnum<HeroType>("selected_hero");
                // NOT_DEFINED, the value returned for a missing or unparsed hero, falls back to
                // HERO_MAXIMUS; the defender below follows the same rule.
                if (m_pCurrentHero == HeroType.NOT_DEFINED) {
                    m_pCurrentHero = HeroType.HERO_MAXIMUS;
                }
            }            
            m_pHeroDefender = data.GetEnum<HeroType>("hero_defender");
            if (m_pHeroDefender == HeroType.NOT_DEFINED) {
                m_pHeroDefender = HeroType.HERO_MAXIMUS;
            }

            m_sDailyBonusData = data.GetString("daily_bonus", null);
            m_sTimeBonusData = data.GetString("time_bonus", null);

            if (data.ContainsKey("converted")) {
                m_bConverted = data.GetBool("converted", false);
            }

            if (data.ContainsKey("spendings")) {
                m_fSpendings = data.GetFloat("spendings", -1);
            }
            if (data.ContainsKey("trashdata")) {
                m_sTrashdata = data.GetString("trashdata", null);
            }
            if (data.ContainsKey("elvotor_user"))
            {
                m_iElvotorUser = data.GetInt("elvotor_user", -1);
            }
            if (data.ContainsKey("elvotor_points"))
            {
                m_iElvotorPoints = data.GetInt("elvotor_points", -1);
            }

            if (!bIsUpdateAttackLog) {
                SetCurrentHeroType(m_pCurrentHero);
            }
            // Clan name and logo are read only for a real clan; otherwise the previous values
            // remain.
            if (m_iClanId > 0) {
                m_sClanLogoPath = data.GetString("clan_logo_path", null);
                m_sClanName = data.GetString("clan_name", null);
            }

            // The GUI sees each loaded balance as a change from 0, because the direct assignments
            // above sent no notifications.
            if (m_pProfileGUI != null) {
                m_pProfileGUI.OnChangeThorium(0, m_iThorium);
                m_pProfileGUI.OnChangeNano(0, m_iNano);
                m_pProfileGUI.OnChangeCash(0, m_iCash);
            }

            m_sEventJson = data.GetString("event_json_data", null);

            if (data.ContainsKey("chat_role")) {
                string sRole = data.GetString("chat_role", null);
                m_pChatRole = GameDataReader.GetChatRoleInfo(sRole);
            }

            // The clan cooldown is set on every load, including attack-log updates, and becomes -1
            // when the key is missing.
            ClanInfoController.Instance.ClanCooldown = data.GetLong("clan_cooldown", -1);
            // Listeners of OnPlayerInfoChanged receive this PlayerInfo once loading is complete.
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPlayerInfoChanged, new object[] { this });
        }
    }

    /// <summary>
    /// Applies only the keys that are present, and goes through the setters, so caps, ClearSave and
    /// notifications all apply. Workers come first, then thorium, nano and cash.
    /// </summary>
    public void FromOfferJsonObject(JsonObjectHelper data) {
        if (data.IsInitialized()) {
            if (data.ContainsKey("worker_amount")) {
                SetWorkerAmount(data.GetInt("worker_amount", -1));
            }
            if (data.ContainsKey("gold")) {
                SetThorium(data.GetInt("gold", -1));
            }
            if (data.ContainsKey("elixir")) {
                SetNano(data.GetInt("elixir", -1));
            }
            if (data.ContainsKey("preemium_coins")) {
                SetCash(data.GetInt("preemium_coins", -1));
            }
            // A missing shield_duration reads as -1, so the shield is skipped. SetShieldStatus
            // turns the flag on; the next two lines then replace its duration and start with
            // shield_duration in seconds and shield_since.
            if (data.GetInt("shield_duration", -1) > 0) {
                SetShieldStatus(true, (int)DorvenexUtility.SecondsToTick(data.GetLong("shield_duration", -1)));
                SetShieldDuration(DorvenexUtility.SecondsToTick(data.GetInt("shield_duration", -1)));
                m_iShieldSince = UtilityScript.GetUnixDate(data.GetInt("shield_since", -1)).Ticks;
            }

            if (data.ContainsKey("bullets")) {
                m_iBullets = data.GetInt("bullets", -1);
            }
            if (data.ContainsKey("spendings")) {
                m_fSpendings = data.GetFloat("spendings", -1);
            }

            if (data.ContainsKey("chat_role")) {
                ChatRoleInfo pRole = GameDataReader.GetChatRoleInfo(data.GetString("chat_role", null));
                SetChatRoleInfo(pRole);
            }
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPlayerInfoChanged, new object[] { this });
        }
    }

    /// <summary>
    /// Null or empty data yields id -1, collected true and group -1. Otherwise the keys are read
    /// directly, so {"id":3,"co":false,"gr":2} gives 3, false and 2.
    /// </summary>
    public static void GetLoginRewardData(string sData, out int iId, out bool bCollected, out int iGroup) {
        if (string.IsNullOrEmpty(sData)) {
            iId = -1;
            bCollected = true;
            iGroup = -1;
        } else {            
            JsonObjectHelper jsonDailyReward = new JsonObjectHelper(sData);
            iId = jsonDailyReward.GetInt("id", -1);
            bCollected = jsonDailyReward.GetBool("co", false);
            iGroup = jsonDailyReward.GetInt("gr", -1);
        }
    }

    /// <summary>
    /// Parses the daily bonus string; the returned id is the reward day, or -1 when no data is
    /// stored.
    /// </summary>
    public int GetDailyRewardDay(out bool bCollected, out int iGroup) {
        int iReward;
        GetLoginRewardData(m_sDailyBonusData, out iReward, out bCollected, out iGroup);
        return iReward;
    }

    public int GetDailyRewardDay() {
        bool bCollected;
        int iGroup;
        return GetDailyRewardDay(out bCollected, out iGroup);
    }

    /// <summary>
    /// Parses the time bonus string in the same way, exposing only the collected flag.
    /// </summary>
    public int GetTimeRewardDay(out bool bCollect) {
        int iGroup;
        int iReward;
        GetLoginRewardData(m_sTimeBonusData, out iReward, out bCollect, out iGroup);
        return iReward;
    }

    /// <summary>
    /// Returns only the time reward id, discarding the collected flag and the group.
    /// </summary>
    public int GetTimeRewardDay() {
        int iReward = 0;
        bool bCollect;
        int iGroup;
        GetLoginRewardData(m_sTimeBonusData, out iReward, out bCollect, out iGroup);
        return iReward;
    }

    public string GetDailyBonusData() {
        return m_sDailyBonusData;
    }

    public void SetDailyBonusData(string sData) {
        m_sDailyBonusData = sData;
    }

    public void SetTimeBonusData(string sData) {
        m_sTimeBonusData = sData;
    }

    public void UpdateHeroSkills() {
        Debug.Log("UpdateHeroSkills().. vc tá fazendo isso ERRADO");
    }

    /// <summary>
    /// Builds a sample profile from three parallel 18-entry arrays indexed by iRandom. -1 picks a
    /// random entry, -2 picks the last entry with zero thorium, nano and experience, and any other
    /// value is used as the index directly, so it must be between 0 and 17.
    /// </summary>
    public void SetFake(int iRandom = -1) {
        // The first two item slots receive fixed items and the third stays empty.
        m_pItemType[0] = ItemType.TRAP;
        m_pItemType[1] = ItemType.GLUE;
        m_pItemType[2] = ItemType.NOT_DEFINED;

        string[] listName = {"Sample Player 01", "Sample Player 02", "Sample Player 03", "Sample Player 04", "Sample Player 05", "Sample Player 06", 
                                "Sample Player 07", "Sample Player 08", "Sample Player 09", "Sample Player 10", "Sample Player 11", "Sample Player 12",
                                "Sample Player 13", "Sample Player 14", "Sample Player 15", "Sample Player 16", "Sample Player 17", "Player"};
        string[] listImage ={ "http://avatars.example/sample_player_01.jpg",
                               "http://avatars.example/sample_player_02.jpg",
		                         "http://avatars.example/sample_player_03.jpg",
                                 "http://avatars.example/sample_player_04.jpg",
		                         "http://avatars.example/sample_player_05.jpg",
                                 "http://avatars.example/sample_player_06.jpg",
		                         "http://avatars.example/sample_player_07.jpg",
                                 "http://avatars.example/sample_player_08.jpg",
		                         "http://avatars.example/sample_player_09.jpg",
                                 "http://avatars.example/sample_player_10.jpg",
		                         "http://avatars.example/sample_player_11.jpg",
                                 "http://avatars.example/sample_player_12.jpg",
                                "http://webui.social.playphone.com/images/user_undef.png", 
                                "http://webui.social.playphone.com/images/user_undef.png", 
                                "http://webui.social.playphone.com/images/user_undef.png", 
                                "http://webui.social.playphone.com/images/user_undef.png", 
                                "http://webui.social.playphone.com/images/user_undef.png", 
                                "http://webui.social.playphone.com/images/user_undef.png"
                            };

        int[] listkongid = {  254454,
                              127399,
                              238184,
                              242556,
                              274820,  
                               71302,
		                      110538,
                              233946,
		                       94166,
                              172881,
		                      151058,
                              127140,
                              194228,
                              241056,
                              204219,
                              182094,
                              182099,
                              162679
                            };

        // Random.Range with int bounds excludes the maximum, so thorium and nano fall between
        // 10000 and 99999.
        int iThorium = UnityEngine.Random.Range(10000, 100000);
        int iNano = UnityEngine.Random.Range(10000, 100000);
        int iExp = UnityEngine.Random.Range(500, 646464);

        if (iRandom == -1) {
            iRandom = UnityEngine.Random.Range(0, listName.Length);
        } else if (iRandom == -2) {
            iRandom = listName.Length - 1;
            iThorium = 0;
            iNano = 0;
            iExp = 1000000;
            iExp = 0;
        }

        m_sName = listName[iRandom];
        m_sImageURL = listImage[iRandom];
        m_iId = listkongid[iRandom];
        this.m_iThorium = iThorium;
        this.m_iNano = iNano;
        this.m_iExperience = iExp;
        m_iGamePoints = UnityEngine.Random.Range(0, 2000);
        m_iTrophies = UnityEngine.Random.Range(0, 500);
        // Each test in the chain passes with probability 0.75. That gives the first name 75%, the
        // second 18.75%, the third about 4.7%, and an empty clan name about 1.6%.
        m_sClanName = (UnityEngine.Random.value > 0.25f) ?
            "HoN Player" : (UnityEngine.Random.value > 0.25f) ? "LoLers" : (UnityEngine.Random.value > 0.25f) ? "Game Developers" : string.Empty;
    }

    public string GetEventData() {
        // Holds the raw event_json_data string from the last full load or from SetEventData.
        return m_sEventJson;
    }

    public void SetEventData(string sData) {
        m_sEventJson = sData;
    }

    public ChatRoleInfo GetChatRole() {
        // A VIP rank whose data has a chat icon overrides the stored role with the "VIP" role;
        // GetChatRoleInfo always returns the stored role.
        VipData vData = GetVipData();
        if (vData != null && vData.HasChatIcon()) {
            return GameDataReader.GetChatRoleInfo("VIP");
        }
        return m_pChatRole;
    }

    public ChatRoleInfo GetChatRoleInfo() {
        return m_pChatRole;
    }

    public void SetChatRoleInfo(ChatRoleInfo pRole) {
        m_pChatRole = pRole;
    }

    public void SetChatRoleInfo(string sRole) {
        // The role name is resolved through GameDataReader before being stored.
        ChatRoleInfo role = GameDataReader.GetChatRoleInfo(sRole);
        SetChatRoleInfo(role);
    }

    public void SetTags(string sTags) {
        // Null or empty input keeps the previous tags. The split does not trim, so "a, b" yields
        // "a" and " b".
        if (!string.IsNullOrEmpty(sTags)) {
            m_sTags = sTags.Split(new char[] { ',' });
        }
    }

    public string[] GetTags() {
        return m_sTags;
    }

    public bool ContainsTag(string sTag) {
        // A null or empty tag list never matches.
        if (m_sTags == null || m_sTags.Length <= 0) {
            return false;
        }
        foreach (string sInternalTag in m_sTags) {
            // The match is an exact, case-sensitive string equality.
            if (sInternalTag == sTag) {
                return true;
            }
        }        
        return false;
    }

    public void SetAvarageSession(float fAvg) {
        m_fAvgSession = fAvg;
    }

    public float GetAvarageSession() {
        return m_fAvgSession;
    }

    public void SetCountry(string sCountry) {
        // Null or empty input keeps the previous country.
        if (sCountry != null && sCountry != string.Empty) {
            m_sCountry = sCountry;
        }
    }

    public string GetCountry() {
        return m_sCountry;
    }

    public string DebuggerDisplay {
        get {
            // Feeds the DebuggerDisplay attribute on the class.
            return string.Format("Name = \"{0}\", Level = {1}, ClanID = {2}",GetName(),GetLevel(),GetClanId());
        }
    }

    /// <summary>
    /// Personalized function to fast check the content of the player
    /// </summary>
    /// <param name="sSpace"> new line or space character to break the tags</param>
    /// <returns></returns>
    public string Dump(string sSpace) {
        // Each tag is wrapped in brackets and followed by a space, so tags a and b become "[a] [b]
        // ".
        string strTags = string.Empty;
        if (m_sTags != null) {
            foreach(string tag in m_sTags) {
                strTags = strTags + "[" + tag + "] ";
            }
        }
        // sSpace separates the fields, so a newline gives one field per line; balances, VIP and
        // caps are not part of this dump.
        return " id[" + m_iId + "]" + sSpace + " name[" + GetName() + "]" + sSpace + " TutoData[" + TutoData + "]" +
        sSpace + " level[" + m_iLevel + "]" + sSpace + " fb_account[" + GetFacebook() + "]" + sSpace + " tw_account[" + GetTwitter() + "]" +
        sSpace + " shield_enabled[" + m_bShieldEnabled + "]" + sSpace + " shield_since[" + m_iShieldSince + "]" +
        sSpace + " shield_duration[" + m_iShieldDuration + "]" + sSpace + " selected_hero[" + m_pCurrentHero + "]" +
        sSpace + " hero_defender[" + m_pHeroDefender + "]" + sSpace + " m_iBattleAmount[" + m_iBattleAmount + "]" +
        sSpace + " daily_bonus[" + m_sDailyBonusData + "]" + sSpace + " time_bonus[" + m_sTimeBonusData + "]" +
        sSpace + " elvotor_user[" + m_iElvotorUser + "]" + sSpace + " elvotor_points[" + m_iElvotorPoints + "]" +
        sSpace + " clan_id[" + m_iClanId + "]" + sSpace + " clan_name[" + m_sClanName + "]" + sSpace + " tags: " + strTags;
    }
}
