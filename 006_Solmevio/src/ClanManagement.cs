using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// More cool the menu management of the clan

public class ClanManagement : MonoBehaviour
{
    [SerializeField]
    private SpriteText m_lblManagementClanName;
    [SerializeField]
    private SpriteTextBase m_lblManagementClanDescription;
    [SerializeField]
    private SpriteText m_lblMinimumSugarValue;
    [SerializeField]
    private SpriteText m_lblNoRequestInfo;
    [SerializeField]
    private UITextField m_txtfieldClanName;
    [SerializeField]
    private UITextField m_txtfieldClanDescription;
    [SerializeField]
    private UIButton m_btnSave;
    [SerializeField]
    private UIButton m_btnClanIcon;
    [SerializeField] 
    private SimpleSprite m_spriteClanIcon;
    [SerializeField]
    private ClanCheckBoxItem[] m_CheckItems;
    [SerializeField]
    private bool m_bCreateClan = false;
    [SerializeField]
    private UIScrollList m_scrollRequests;
    [SerializeField]
    private UIButton m_btnAddMinimumSugar;
    [SerializeField]
    private UIButton m_btnSubMinimumSugar;
    [SerializeField]
    private GameObject m_errorMessage;
    [SerializeField]
    private SpriteText m_labelErrorMessage;
    [SerializeField]
    private UITiledSprite m_spriteErrorBackground;
    [SerializeField]
    protected SpriteText m_labelTextFieldStatus;
    [SerializeField]
    protected SpriteText m_lblCaptainsAmount;

    protected bool m_bIsShowingErrorMessage;

    [SerializeField]
    private SpawnPool m_pRequestItemsPool;

    private List<System.Collections.Hashtable> m_pRequests = new List<System.Collections.Hashtable>();

    private int m_iSelectedIndex = -1;
    private int m_iMinimumSugar = 500;
    private float m_fDeltaTime;
    private float m_fUpdate;
    private ClanMenuPopup m_pMenuReference;
    private Hashtable m_pLastRequest;
    private Hashtable[]  m_pPlayers;

    private int m_iClanDescriptionMaxLength = 170;

    private int m_iClanNameMaxLength = 15;

    private bool m_bTypingClanName = false;

    private bool m_pRequesting = false;

    public void SetClanMenu( ClanMenuPopup pMenu )
    {
        m_pMenuReference = pMenu;
        m_lblMinimumSugarValue.Text = UtilityScript.ThousandFormat( 500 );
    }

    protected void Awake()
    {
        // Set up clan name text field
        if (m_txtfieldClanName != null)
        {
            DorvenexUtility.SetupTextFieldForName(m_txtfieldClanName);
            m_txtfieldClanName.maxLength = m_iClanNameMaxLength;
        }

        // Set up clan description text field
        if (m_txtfieldClanDescription != null)
        {
            m_txtfieldClanDescription.maxLength = m_iClanDescriptionMaxLength;
        }
    }

	void Start () 
    {
        // Load clan icon
        m_spriteClanIcon.LoadAssetTexture(ClanInfoController.Instance.ClanBadgePath);

        // Set button events
        m_btnSave.SetInputDelegate( OnClickSave );
        m_btnAddMinimumSugar.SetInputDelegate( OnClickAddMinimumSugar );
        m_btnSubMinimumSugar.SetInputDelegate( OnClickSubtractMinimumSugar );
        m_btnClanIcon.SetInputDelegate(OnClickClanIcon);

        // Go throw checkboxes with settings
        for ( int i = 0; i < m_CheckItems.Length; i++ )
        {
            m_CheckItems[i].SetIndex( i );
            m_CheckItems[i].SetInputDelegate( OnClickCheckbox );
        }

        // Show info message
        m_lblNoRequestInfo.gameObject.SetActive( true );

        // Close icon selection in every call
        if ( m_pMenuReference != null )
        {
            m_pMenuReference.m_FloatIconSelectMenu.Close();
        }

        // Set input and change delegate
        if (m_txtfieldClanName != null)
        {
            m_txtfieldClanName.AddValueChangedDelegate(OnChangeInputField);
            m_txtfieldClanName.SetValidationDelegate(OnInputClanName);
        }
        m_txtfieldClanDescription.SetValidationDelegate(OnInputClanDescription);

        m_bIsShowingErrorMessage = false;

        m_lblCaptainsAmount.gameObject.SetActive(false);
	}

    public void SetClanInfo( string sName, string sDescription, string sSymbol )
    {
        m_txtfieldClanDescription.Text = sDescription;
        m_txtfieldClanName.Text = sName;

        //Update button labels
        DorvenexUtility.UpdateLabelLimits(m_labelTextFieldStatus, m_txtfieldClanName);
    }

    public void SetMinimumSugar( int iMinimumSugar )
    {
        if (iMinimumSugar % 100 != 0)
        {
            iMinimumSugar = iMinimumSugar - (iMinimumSugar % 100);
        }

        m_iMinimumSugar = iMinimumSugar;
        m_lblMinimumSugarValue.Text = UtilityScript.ThousandFormat( iMinimumSugar );
    }

    public void SetScreen( bool bCreate = false, int iCheckedIndex = 0 )
    {
        m_pMenuReference.m_FloatIconSelectMenu.Close();

        // Reset notifications
        m_pMenuReference.SetTabNotifications(0, false);

        m_btnSave.SetControlState( UIButton.CONTROL_STATE.NORMAL );
       
        // Set clan icon
        string sIconTexturePath = string.Empty;
        if (ClanInfoController.Instance.ClanBadgePath == string.Empty)
        { 
            sIconTexturePath = "Textures/GUI/ClanBadge/tex128/clan_icon01"; 
        }
        else
        { 
            sIconTexturePath = "Textures/GUI/ClanBadge/tex128/" + ClanInfoController.Instance.ClanBadgePath; 
        }
        Texture2D texture = (Texture2D)Resources.Load(sIconTexturePath, typeof(Texture2D));
        if (texture != null)
        {
            m_spriteClanIcon.SetTexture(texture);
        }

        // Join Type uncheck all items
        for (int i = 0; i < m_CheckItems.Length; i++)
        {
            m_CheckItems[i].SetChecked(false);
        }

        if ( bCreate == false )
        {
            SetClanInfo(ClanInfoController.Instance.ClanName, ClanInfoController.Instance.ClanDescription, string.Empty);
            SetMinimumSugar(ClanInfoController.Instance.ClanRequiredSugar);
            iCheckedIndex = ClanInfoController.Instance.ClanJoinType - 1;
            Log("FUCKING ICHECKED INDEX:"+ iCheckedIndex);

            m_lblCaptainsAmount.gameObject.SetActive(true);
            SetCaptainsAmount(ClanInfoController.Instance.CaptainCount);
        }
        else
        {
            SetClanInfo(string.Empty, string.Empty, string.Empty);
            SetMinimumSugar(m_iMinimumSugar);
            m_lblCaptainsAmount.gameObject.SetActive(false);
        }
 
        // Check index range
        if (iCheckedIndex > 2)
        {
            iCheckedIndex = 2;
        }

        if (iCheckedIndex < 0)
        {
            iCheckedIndex = 0;
        }

        m_bCreateClan = bCreate;
        
        // Set index and update checkbox status
        m_iSelectedIndex = iCheckedIndex;
        m_CheckItems[iCheckedIndex].SetChecked(true);
       
        if (bCreate)
        {
            // Change save button text
            if (m_btnSave != null && m_btnSave.gameObject.GetComponentInChildren<SpriteText>() != null)
            {
                m_btnSave.gameObject.GetComponentInChildren<SpriteText>().Text = Lokaki.GetText(144);
            }

            m_lblManagementClanDescription.gameObject.SetActive(false);
            m_lblManagementClanName.gameObject.SetActive(false);
            m_CheckItems[2].gameObject.SetActive(false);
        }
        else
        {
            // Change save button text
            if (m_btnSave != null && m_btnSave.gameObject.GetComponentInChildren<SpriteText>() != null)
            {
                m_btnSave.gameObject.GetComponentInChildren<SpriteText>().Text = Lokaki.GetText(143);
            }

            m_lblManagementClanDescription.gameObject.SetActive(false);
            m_lblManagementClanName.gameObject.SetActive(false);
            m_CheckItems[2].gameObject.SetActive(true);

            // Get Pending Join
            GetJoinRequests();

            SetPermissions();
        }
    }

    private void GetJoinRequests()
    {
        ClearList();
        ClanInfoController.Instance.RequestPendingClanJoin(Player.GetInstance().GetData().GetClanId(), OnGetPendingResponseCallback);
    }

    // Callback from method save
    private void OnSaveResponseCallback( int passed, string act, string result, JsonObjectHelper resultJson )
    {
        Log("OnSaveResponseCallback");
        
        m_pMenuReference.m_bDownloadClanData = true;
        // Make the button work
        m_btnSave.SetControlState( UIButton.CONTROL_STATE.NORMAL );
        // Check response result
        if ( passed == 0 )
        {
            Log("Request error:" + result);
            string sError = string.Empty;
            if (result == "ERROR_CLAN_NAME_NOT_ALLOWED")
            {
                sError = Lokaki.GetText(365);
            }
            else
            {
                sError = Lokaki.GetText(366);
                m_pMenuReference.m_bDownloadClanData = true;
            }

            GenericPopup pPopup = GenericPopup.Spawn();
            if (pPopup != null)
            {
                pPopup.ShowConfirm(Lokaki.GetText(383), sError, null);
            }
            return;
        }

        // Clear cache saved from webservice
        WebServiceScript.GetInstance().ClearCache("clanInfo");

        // Check if creating
        if ( m_bCreateClan )
        {
            Hashtable hashTable = resultJson.GetHastable("result");

            Log("msg:" + hashTable["msg"] + " The generated cla_id:" + hashTable["clan_id"] + " new thorium:" + hashTable["gold"]+hashTable["league_level"]);
            
            // Update player thorium balance
            Player.GetInstance().GetData().SetThorium(int.Parse(hashTable["gold"].ToString()));
            // Update player clan id
            Player.GetInstance().GetData().SetClanId(int.Parse(hashTable["clan_id"].ToString()));
            
            // Update clancomponent and menu
            if (m_pMenuReference != null)
            {
                m_pMenuReference.m_bDownloadClanData = false;
                m_pMenuReference.GetClanScreenItem().SetClanLeader(Player.GetInstance().GetData().GetName());
                m_pMenuReference.GetClanScreenItem().SetSugar(Player.GetInstance().GetData().GetTrophies());
                m_pMenuReference.GetClanScreenItem().SetMembers(1);
                m_pMenuReference.GetClanScreenItem().ClearList(false);
                m_pMenuReference.GetClanScreenItem().AddScrollItem(Player.GetInstance().GetData().GetName(), Player.GetInstance().GetData().GetTrophies(), Player.GetInstance().GetData().GetDharmaPoints(), Defs.CLAN_PATENTS.GENERAL);
                m_pMenuReference.GetClanScreenItem().SetWarTargetIcon(null);
                m_pMenuReference.GetClanScreenItem().SetCaptainsAmount(0);
            }
            else
            {
                Debug.LogError("Error: no reference is set");
            }
            // Set visual properties
            int iGeneratedClanId = int.Parse(hashTable["clan_id"].ToString());
    
            //Set Clan Information
            ClanInfoController.Instance.SetInfo(iGeneratedClanId, m_iSelectedIndex + 1, m_iMinimumSugar, m_txtfieldClanName.Text, m_txtfieldClanDescription.Text, true, Player.GetInstance().GetData().GetId(), int.Parse(hashTable["league_level"].ToString()), m_spriteClanIcon.GetTexture().name);
            ClanChatSystemMessagesController.Instance.PlayerName = Player.GetInstance().GetData().GetName();
            ClanInfoController.Instance.OnEnterClan(iGeneratedClanId);
            
            // Reload player
            Player.Load();

            // Fire event
            EventsHelper.OnCreateClan(m_txtfieldClanName.Text, iGeneratedClanId);
        }

        // Show clan management menu
        ClanInfoController.Instance.OpenClanMenuPopup(0);         
    }

    // Callback from method Get pending
    private void OnGetPendingResponseCallback( int passed, string act, string result, JsonObjectHelper resultJson )
    {
        // Check if request failed
        if (passed == 0)
        {
            Log("Request error:" + result);
            WebServiceHandler.GetInstance().StopTimeOut("joinRequestList");
            return;
        }

        if (result == "ERROR_NO_DATA")
        {
            // There are no members
            return;
        }

        // Get members
        List<System.Collections.Hashtable> arrayResult = new List<System.Collections.Hashtable>();

        JsonObjectHelper json = new JsonObjectHelper( resultJson.GetString("result") );

        ArrayList requestResults = json.ToArray();
        foreach (System.Collections.Hashtable hashTable in requestResults)
        {
            arrayResult.Add(hashTable);
        }
        
        // Copy array
        m_pRequests.Clear();
        m_pRequests = arrayResult;

        StopCoroutine("_PopulateList");
        StartCoroutine("_PopulateList");
    }

    // Coroutine to populate info
    private IEnumerator _PopulateList()
    {
        VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker(10);

        for ( int i = 0; i < m_pRequests.Count; i++ )
        {
            if (pTimer.MayEndFrame()) yield return null;

            JsonObjectHelper jsonObj = new JsonObjectHelper(m_pRequests[i]["player"]);

            ClanRequestInfoItem pItem = m_pRequestItemsPool.Spawn<ClanRequestInfoItem>();
            if(pItem != null)
            {
                pItem.SetPlayerName(jsonObj.GetString("name"));
                pItem.SetSugarValue(jsonObj.GetInt("throphies").ToString());
                pItem.SetId( jsonObj.GetInt( "id" ), int.Parse( m_pRequests[i]["id"].ToString() ) );
                pItem.SetData(pItem);
                pItem.SetDelegates( OnClickAcceptMember, OnClickRejectMember, OnClickRequestItem );
                m_scrollRequests.AddItemFading(pItem, 0.075f, 0.075f * i);
            }
            
        }
        
        if ( m_pRequests.Count > 0 )
        {
            // Hide info message
            m_lblNoRequestInfo.gameObject.SetActive( false );
        }

        yield return null;
    }

    // Click in accept member
    private void OnClickAcceptMember( ref POINTER_INFO ptr )
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play( "Click_Positive" );

            // Accept request
            ClanRequestInfoItem pItem = ptr.targetObj.Data as ClanRequestInfoItem;
            ClanInfoController.Instance.AcceptClanJoinRequest(pItem.GetRequestId(), OnJoinRequestFinish);

            // Remove item
            m_scrollRequests.RemoveItem( pItem, false, true );
            m_pMenuReference.m_bDownloadMemberData = true;
            m_pMenuReference.m_bDownloadClanData = true;
        }
    }

    // Click in reject member
    private void OnClickRejectMember( ref POINTER_INFO ptr )
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play( "Click_Positive" );

            // Reject request
            ClanRequestInfoItem pItem = ptr.targetObj.Data as ClanRequestInfoItem;
            ClanInfoController.Instance.RejectClanJoinRequest( pItem.GetRequestId(), OnJoinRequestFinish );

            // Remove item
            m_scrollRequests.RemoveItem( pItem, false, true );
        }
    }

    // Click in checkbox
    public void OnClickCheckbox( ref POINTER_INFO ptr )
    {
        if ( ptr.evt == Defs.GUI_PRESS_EVENT && ptr.targetObj.Data is int )
        {
            VelsaniaAudioList.GetInstance().Play( "Click_Positive" );

            // Uncheck all
            for ( int i = 0; i < m_CheckItems.Length; i++ )
            {
                m_CheckItems[i].SetChecked( false );
            }

            // Get click target
            int iIndex = (int)ptr.targetObj.Data;

            // Set checked for target
            m_CheckItems[iIndex].SetChecked( true );

            m_iSelectedIndex = iIndex;
        }
    }

    // Show navigation to request item
    public void OnClickRequestItem( ref POINTER_INFO ptr )
    {
        if( ptr.evt == Defs.GUI_PRESS_EVENT && ptr.targetObj.Data is ClanRequestInfoItem )
        {
            ClanRequestInfoItem pItem = ptr.targetObj.Data as ClanRequestInfoItem;
            
            if( pItem != null )
            {
                GenericPlayerActionPopup pActionMenu = UIPopupManager.GetPopup<GenericPlayerActionPopup>();
                if( pActionMenu != null )
                {
                    pActionMenu.SetPlayerTarget( new PlayerInfo( pItem.GetPlayerId(), pItem.GetPlayerName(), -1 ) );
                    pActionMenu.SetUITarget( pItem.gameObject );
                    pActionMenu.SetActions( Enums.Extensions.EnumerationExtensions.Remove(Enums.Extensions.EnumerationExtensions.Remove(Enums.Extensions.EnumerationExtensions.Remove(Enums.Extensions.EnumerationExtensions.Remove(GenericPlayerActionPopup.ACTION.All, GenericPlayerActionPopup.ACTION.ClanDetail), GenericPlayerActionPopup.ACTION.ClanInvite), ( GenericPlayerActionPopup.ACTION.FriendAdd )), GenericPlayerActionPopup.ACTION.FriendRemove) );
                    pActionMenu.Open();
                }
            }
        }
    }

    // Click Save/Create
    private void OnClickSave( ref POINTER_INFO ptr )
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            if (IsClanNameValid())
            {
                VelsaniaAudioList.GetInstance().Play("Click_Positive");

                //Replace bad words (asteriks)
                m_txtfieldClanDescription.Text = NameValidator.ReplaceBadWords(m_txtfieldClanDescription.Text);

                // Get clan name
                string sClanName = m_txtfieldClanName.Text;

                // Get clan description
                string sClanDescription = m_txtfieldClanDescription.Text;

                // Get clan join type
                int iClanJoinType = m_iSelectedIndex + 1;
                string sClanBadge = string.Empty;

                m_btnSave.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                if (m_spriteClanIcon.GetTexture() != null)
                {
                    sClanBadge = m_spriteClanIcon.GetTexture().name;
                }
                
                if (m_bCreateClan)
                {
                    ClanInfoController.Instance.CreateClan(sClanName, sClanDescription, iClanJoinType, m_iMinimumSugar, 50, sClanBadge, OnSaveResponseCallback);
                }
                else
                {
                    ClanInfoController.Instance.UpdateClanInfo(sClanName, sClanDescription, iClanJoinType, m_iMinimumSugar, sClanBadge, OnSaveResponseCallback);
                }
            }
            else
            {
                VelsaniaAudioList.GetInstance().Play("Feedback_Negative");
                Debug.Log("[ClanManagement] Clan name cannot be empty or the name is inappropriate!");
                if (NameValidator.IsEmpty(m_txtfieldClanName.Text))
                {
                    StartCoroutine(ShowErrorMessage(Lokaki.GetText(294)));
                }
                else
                {
                    StartCoroutine(ShowErrorMessage(Lokaki.GetText(295)));
                }
            }
        }
    }

    // Subtract thorium from minimum value ( 100 by 100 )
    private void OnClickSubtractMinimumSugar( ref POINTER_INFO ptr )
    {
        bool? bSetSubtractMinAvailable = null;

        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            if (m_iMinimumSugar > 0)
            {
                bSetSubtractMinAvailable = true;
                SetMinimumSugar(m_iMinimumSugar - 100);
            }
            else
            {
                bSetSubtractMinAvailable = false;
            }

            m_fDeltaTime = 0;
        }

        // Continue to move
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
        {
            m_fDeltaTime += Time.deltaTime;
            m_fUpdate -= Time.deltaTime;

            if (m_fDeltaTime < 3.0f)
            {
                if (m_fUpdate <= 0.0f)
                {
                    if (m_iMinimumSugar > 0)
                    {
                        bSetSubtractMinAvailable = true;
                        SetMinimumSugar(m_iMinimumSugar - 100);
                    }
                    else
                    {
                        bSetSubtractMinAvailable = false;
                    }
                    
                    m_fUpdate = 0.4f;
                }
            }
            else
            {
                if (m_fUpdate <= 0.0f)
                {
                    if (m_iMinimumSugar > 0)
                    {
                        SetMinimumSugar(m_iMinimumSugar - 100);
                        bSetSubtractMinAvailable = true;
                    }
                    else
                    {
                        bSetSubtractMinAvailable = false;
                    }

                    m_fUpdate = 0.2f;
                }
            }
        }

        // Press that hosn't available value
        if (bSetSubtractMinAvailable != null)
        {
            if (bSetSubtractMinAvailable.Value == true)
            {
                VelsaniaAudioList.GetInstance().Play("Click_Positive");
            }
            else if (bSetSubtractMinAvailable.Value == false)
            {
                VelsaniaAudioList.GetInstance().Play("Feedback_Negative");
            }
        }
        
    }

    // Add thorium to minimum value ( 100 by 100 )
    private void OnClickAddMinimumSugar( ref POINTER_INFO ptr )
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            VelsaniaAudioList.GetInstance().Play("Click_Positive");

            SetMinimumSugar(m_iMinimumSugar + 100);
            m_fDeltaTime = 0;
        }

        if( ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE )
        {
            m_fDeltaTime += Time.deltaTime;
            m_fUpdate -= Time.deltaTime;

            if (m_fDeltaTime < 3.0f)
            {
                if (m_fUpdate <= 0.0f)
                {
                    VelsaniaAudioList.GetInstance().Play("Click_Positive");

                    SetMinimumSugar( m_iMinimumSugar + 100 );
                    m_fUpdate = 0.2f;
                }
            }
            else
            {
                if (m_fUpdate <= 0.0f)
                {
                    VelsaniaAudioList.GetInstance().Play("Click_Positive");

                    SetMinimumSugar( m_iMinimumSugar + 100 );
                    m_fUpdate = 0.1f;
                }
            }
        }
    }

    // Called when the player clicked in the clan name text field in order to create or update clan
    private void OnClickClanNameTextField(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
        {
            m_bTypingClanName = true;
        }
    }

    // Called when the player clicked out of the clan name text filed in order to create or update clan
    private void OnClickClanDescriptionTextField(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
        {
            m_bTypingClanName = false;

            StopCoroutine("_CheckTyping");
            StartCoroutine("_CheckTyping");
        }
    }

    // Click in clan icon
    public void OnClickClanIcon( ref POINTER_INFO ptr )
    {
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            Log("OnClickClanIcon");
            VelsaniaAudioList.GetInstance().Play("Click_Positive");

            m_pMenuReference.m_FloatIconSelectMenu.Open( m_spriteClanIcon );
        }
    }
    
    private void OnJoinRequestFinish( int passed, string act, string result, JsonObjectHelper resultJson )
    {
        // Check if request failed
        if ( passed == 0 )
        {
            GenericPopup pPopup = GenericPopup.Spawn();
            if (result == "ERROR_CLAN_IS_FULL")
            { 
                pPopup.ShowConfirm(Lokaki.GetText(409)); 
            }
            else
            { 
                pPopup.ShowConfirm(Lokaki.GetText(456));
            }
            return;
        }
    }

    private void ClearList()
    {
        for ( int i = 0; i < m_scrollRequests.Count; i++ )
        {
            m_pRequestItemsPool.Despawn(m_scrollRequests.GetItem(i).gameObject);
        }

        m_scrollRequests.ClearList(false);
    }

    private void Log( string msg )
    {
#if UNITY_DIAGNOSTICS
        Debug.Log("[ClanManagement] " + msg);
#endif
    }

    public void DeInit()
    {
        // De init all variables
        if ( m_scrollRequests != null ) 
            m_scrollRequests.ClearList(true);
        if ( m_pRequestItemsPool != null ) 
            m_pRequestItemsPool.Clear(false);
        m_pLastRequest = null;
        m_pMenuReference = null;
        m_pPlayers = null;
        m_pRequests = null;

        // Delete pools
        Destroy( m_pRequestItemsPool );
    }

    #region Text Input Validation

    // Input Validation. To allow only format name
    private string OnInputClanName(UITextField textField, string text, ref int insertionPoint)
    {
        if (text.Length > m_iClanNameMaxLength)
            text = text.Remove(m_iClanNameMaxLength);

        return text;
    }

    // Input Validation. To allow only format name
    private string OnInputClanDescription(UITextField textField, string text, ref int insertionPoint)
    {
        if (text.Length > m_iClanDescriptionMaxLength)
            text = text.Remove(m_iClanDescriptionMaxLength);

        return text;
    }

    private bool IsClanNameValid ()
    {
        if (!NameValidator.IsEmpty(m_txtfieldClanName.Text) && !NameValidator.HasJustSpaces(m_txtfieldClanName.Text) && !NameValidator.HasBadWords(m_txtfieldClanName.Text) && !NameValidator.ContainsInvalidCharacters(m_txtfieldClanName))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    protected void OnChangeInputField(IUIObject obj)
    {
        if ((obj as UITextField) != null)
        {
            DorvenexUtility.UpdateLabelLimits(m_labelTextFieldStatus, (UITextField)obj); 
        }
    }

    private IEnumerator ShowErrorMessage( string sMessage )
    {
        if (!m_bIsShowingErrorMessage)
        {
            m_bIsShowingErrorMessage = true;

            m_labelErrorMessage.Text = sMessage;
            m_errorMessage.SetActive(true);

            VelsaniaFade.Do(m_labelErrorMessage, EZAnimation.ANIM_MODE.By, new Color(0, 0, 0, 0), new Color(0, 0, 0, 1), EZAnimation.expOut, 0.5f);
            VelsaniaFade.Do(m_spriteErrorBackground, EZAnimation.ANIM_MODE.By, new Color(0, 0, 0, 0), new Color(0, 0, 0, 1), EZAnimation.expOut, 0.5f);

            yield return new WaitForSeconds(2);

            VelsaniaFade.Do(m_labelErrorMessage, EZAnimation.ANIM_MODE.By, new Color(0, 0, 0, 1), new Color(0, 0, 0, 0), EZAnimation.expOut, 0.5f);
            VelsaniaFade.Do(m_spriteErrorBackground, EZAnimation.ANIM_MODE.By, new Color(0, 0, 0, 1), new Color(0, 0, 0, 0), EZAnimation.expOut, 0.5f);

            yield return new WaitForSeconds(1);
            m_errorMessage.SetActive(false);

            m_bIsShowingErrorMessage = false;
        }
        
    }
    #endregion

    private void SetCaptainsAmount( int iAmount )
    {
        
        if (iAmount > 5)
        {
            iAmount = 5;
        }

        m_lblCaptainsAmount.Text = Lokaki.GetText(1166) + ": " + iAmount.ToString() + "/" + 5.ToString();
    }

    private void SetPermissions ()
    {
        ClanPermissionsController pPermissionController = ClanPermissionsController.Instance;

        if (pPermissionController.CanChangeClanName)
        {
            m_txtfieldClanName.collider.enabled = true;
        }
        else
        {
            m_txtfieldClanName.collider.enabled = false;
        }

        if (pPermissionController.CanChangeClanMessage)
        {
            m_txtfieldClanDescription.collider.enabled = true;
        }
        else
        {
            m_txtfieldClanDescription.collider.enabled = false;
        }

        if (pPermissionController.CanChangeClanMinSugar)
        {
            SetMinSugarControlButtonsVisible(true);
        }
        else
        {
            SetMinSugarControlButtonsVisible(false);
        }

        if (pPermissionController.CanChangeClanJoinType)
        {
            SetCheckBoxesVisible(true);
        }
        else
        {
            SetCheckBoxesVisible(false);
        }
    }

    private void SetCheckBoxesVisible(bool bVisible)
    {
        for (int i = 0; i < m_CheckItems.Length; ++i)
        {
            m_CheckItems[i].gameObject.SetActive(bVisible);
        }
    }

    private void SetMinSugarControlButtonsVisible(bool bVisible)
    {
        m_btnAddMinimumSugar.gameObject.SetActive(bVisible);
        m_btnSubMinimumSugar.gameObject.SetActive(bVisible);
    }
}
