/*
 * Drives the clan bank panel, which switches between a donation view, a war-ready view and an
 * at-war view. Init must run first, since it creates the two-slot league icon array that
 * SetScreen, the bank response and OnDestroy all index. SetScreen blanks the labels and either
 * asks the server for bank data or shows the at-war view; the bank response then picks war-ready
 * or donation and fills the shared counters. A donation goes through DoDonateRequest, and
 * OnDonateResponse either refetches bank data or rechecks the buttons. Two coroutines count the
 * cooldowns down and call SetScreen at zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClanBank : AutoReferenceMonoBehaviour {
    //Shared elements
	[SerializeField]
	SpriteText m_lblSugarValue;
	
	[SerializeField]
	SpriteText m_lblReputationValue;

	[SerializeField]
    SpriteText m_lblDailyDonationValue;

    [SerializeField]
    SpriteText m_lblDonationBtnInfo;
	
	[SerializeField]
	SpriteText m_lblLeagueNameValue;
	//upper part
	[SerializeField]
	SpriteText m_lblProgressValue;

    [SerializeField]
    SpriteText m_lblLeagueInfo;
	//Lower part
	[SerializeField]
	SpriteText m_lblWarWagerTotalValue;

    [SerializeField]
    Transform m_wpLeagueIconLeft;

    [SerializeField]
    Transform m_wpLeagueIconRight;

    #region referenced game objects

    [SerializeField]
    GameObject m_DonationObjects;

    [SerializeField]
    GameObject m_AtWarObjects;

    [SerializeField]
    GameObject m_WarReadyObjects;

    [SerializeField]
    GameObject m_AntSamObject;

    [SerializeField]
    GameObject m_SugarObjects;
    #endregion
    [SerializeField]
    Transform m_wpLeagueIconPosition;

    [SerializeField]
    Transform m_wpAntSamPosition;

    [SerializeField]
    SpriteText m_lblAntSam;

    [SerializeField]
    UIButton m_btnDonate;

    [SerializeField]
    UIButton m_btnDonate2;

    [SerializeField]
    UIButton m_btnDonateBulk;

    [SerializeField]
    protected GameObject m_pContainerDonateSingle;

    [SerializeField]
    protected GameObject m_pContainerDonateDouble;

    [SerializeField]
    UIProgressBar m_progressWager;

    [SerializeField]
    SpriteText m_lblWarReadyMessage;
    #region Lower Part references
    [SerializeField]
    SpriteText m_lblMembersValue;
    [SerializeField]
    UIProgressBar m_pMembersProgress;
    #endregion
   	/// <summary>
   	/// Today's donated total and the daily cap. Their difference bounds a bulk donation, and
   	/// reaching the cap triggers a bank refetch.
   	/// </summary>
   	private EncodedInt m_iDonated = 0;
	private EncodedInt m_iCap = 0;
	/// <summary>
	/// Bank capacity and current clan funds. The gap between them bounds a bulk donation, and funds
	/// at or above capacity disable donating.
	/// </summary>
	private EncodedInt m_iMaxPool = 0;
	private EncodedInt m_iCurrentFunds = 0;
	/// <summary>
	/// Set from the player's trophy count on bank load and from the response's sugar value after a
	/// donation. CheckDonation disables donating when it is 100 or less.
	/// </summary>
	private EncodedInt m_iCurrentTrophies = 0;
	
    /// <summary>
    /// Per-click amount from the server, shown on the single-donate button and sent by
    /// OnClickDonate.
    /// </summary>
    private EncodedInt m_iDonation = 0 ;
    private int m_iLeagueLevel = 10;
	/// <summary>
	/// Cooldowns that the two timer coroutines count down by one each second; a positive
	/// m_iNextDonation blocks donating.
	/// </summary>
	private long m_iNextDonation = 0, m_iNextWar = 0;

    private readonly Vector3 WAR_READY_LEAGUE_ICON_SIZE = new Vector3(50,50);

    /// <summary>
    /// Local positions for the AntSam object under each view's root, applied when that view is
    /// shown.
    /// </summary>
    private readonly Vector3 ANTSAM_DONATION_POS = new Vector3(-159.6071f, -87.93191f, -0.1500244f);
    private readonly Vector3 ANTSAM_WAR_READY_POS = new Vector3(-153.2587f, -101.7327f, -0.1500244f);
    private readonly Vector3 ANTSAM_AT_WAR_POS = new Vector3(-126.8716f, -6.722649f, -0.1500244f);

    private readonly Vector3 SUGAR_WAR_READY_POS = new Vector3(-107.8191f, -49.12857f, 0);
    private readonly Vector3 SUGAR_DONATION_POS = Vector3.zero;

    /// <summary>
    /// In the donation view both slots flank the league name; the war-ready view reuses slot 0
    /// alone for a larger icon.
    /// </summary>
    private ClanIcon[] m_pLeagueIcon;
    private ClanMenuPopup m_pMenuReference;
    private Transform m_pAntSamOriginalPos;

    /// <summary>
    /// Returns the spawned icons through Despawn and clears the slots.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0;i < m_pLeagueIcon.Length; i++ )
        {
            if (m_pLeagueIcon[i] != null)
            {
                m_pLeagueIcon[i].Despawn();
                m_pLeagueIcon[i] = null;
            }
        }
    }

    /// <summary>
    /// The server flag activates exactly one of the single and double donate containers. Button
    /// amounts are refreshed here only in bulk mode.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("TODO");
        bool isBulkDonateEnabled = false;

        if (WebServiceHandler.ServerDefs.IsClanBulkDonationEnabled())
        {
            isBulkDonateEnabled = true;
        }

        if (m_pContainerDonateSingle != null)
        {
            m_pContainerDonateSingle.SetActive(!isBulkDonateEnabled);
        }

        if (m_pContainerDonateDouble != null)
        {
            m_pContainerDonateDouble.SetActive(isBulkDonateEnabled);
        }

        if (isBulkDonateEnabled) UpdateDonationValues();
    }
    #region callback handlers
	/// <summary>
	/// The raw result string is parsed again instead of using resultJson, and any missing key reads
	/// as -1.
	/// </summary>
	private void OnRequestBankInfoResponse(int passed,
										   string act,
										   string result,
										   JsonObjectHelper resultJson)
	{
		if( passed == 0 )
		{
			/// we can handle that error code here or in the ClanInfoController, doesn't matter!
			return;
		}

		JsonObjectHelper jsonResult = new JsonObjectHelper(result);

		if (jsonResult.IsInitialized())
		{
            // War-ready needs both a full bank and the server's minimum member count. A full bank
            // with too few members still falls through to the donation view.
            if ((jsonResult.GetInt("clan_funds", -1) >= jsonResult.GetInt("bank_capacity", -1)) && HasEnoughMembes())
			{
				m_iLeagueLevel = jsonResult.GetInt("league_level", -1);
                m_iMaxPool = jsonResult.GetInt("bank_capacity", -1);
           		SetWarReadyScreen ();
			}
			else
			{
                // The league data and icons come from the controller's LeagueLevel, not from the
                // response's league_level. The old icons are despawned before their slots are
                // overwritten.
                LeagueData pData = GameDataReader.GetLeagueData(ClanInfoController.Instance.LeagueLevel);
				if (m_pLeagueIcon[0] != null) m_pLeagueIcon[0].Despawn();
				if (m_pLeagueIcon[1] != null) m_pLeagueIcon[1].Despawn();

                m_pLeagueIcon[0] = ClanIconFactory.GetInstance().SpawnLeagueIcon(0, LeagueData.GetLeagueIconNameByLevel(ClanInfoController.Instance.LeagueLevel));
                m_pLeagueIcon[1] = ClanIconFactory.GetInstance().SpawnLeagueIcon(0, LeagueData.GetLeagueIconNameByLevel(ClanInfoController.Instance.LeagueLevel));
				// Parenting at 27x27 happens only when both icons spawned.
				if (m_pLeagueIcon[0] != null && m_pLeagueIcon[1] != null)
                {
					Vector3 size = new Vector3 (27, 27, 0);
					m_pLeagueIcon[0].SetParent(m_wpLeagueIconLeft, Vector3.zero, size);
					m_pLeagueIcon[1].SetParent(m_wpLeagueIconRight, Vector3.zero, size);
				}
                // m_iDonation is set before the button info label, which reads it through
                // GetDonationAmount.
                m_iDonation = jsonResult.GetInt("donation", -1);
                m_lblDailyDonationValue.Text = jsonResult.GetInt("day_donation", -1) + "/" + jsonResult.GetInt("donation_cap", -1);
                m_lblDonationBtnInfo.Text = Lokaki.GetText(179).Replace("<Value>", UtilityScript.ThousandFormat(GetDonationAmount(), false));
				m_lblLeagueNameValue.Text = (pData != null) ? pData.Name : string.Empty;
				m_lblReputationValue.Text = UtilityScript.ThousandFormat(jsonResult.GetInt("reputation", -1), false);
				m_lblSugarValue.Text = UtilityScript.ThousandFormat(jsonResult.GetInt("sugar", -1), false);
				m_lblWarWagerTotalValue.Text = jsonResult.GetInt("bank_capacity", -1) + "";
				m_iCurrentTrophies = Player.GetInstance().GetData().GetTrophies();
                m_iCap = jsonResult.GetInt("donation_cap", -1);
                m_iDonated = jsonResult.GetInt("day_donation", -1);
                // m_iMaxPool must be assigned before UpdateWarWager, which divides funds by it.
                m_iMaxPool = jsonResult.GetInt("bank_capacity", -1);
				m_iNextDonation = jsonResult.GetLong("next_donation", -1);
                m_iLeagueLevel = jsonResult.GetInt("league_level",-1);
                UpdateWarWager(jsonResult.GetInt("clan_funds", -1));
				UpdateClanMembersAmount(ClanInfoController.Instance.GetMembersList().Length);

				m_iNextWar = ClanInfoController.Instance.WarCooldownTime;
				// Order matters. The donation view is shown first, CheckDonation then sets the
				// button state and the AntSam text, and UpdateDonationValues computes amounts from
				// the counters set above.
				SetDonationScreen ();
				CheckDonation ();
                UpdateDonationValues();
			}
		}
	}

	/// <summary>
	/// The buttons stay disabled from DoDonateRequest until CheckDonation or the bank refetch sets
	/// them again.
	/// </summary>
	private void OnDonateResponse(int passed, string act, string result, JsonObjectHelper resultJson){
		if( passed == 0 ){
			return;
		}
		JsonObjectHelper jsonResult = new JsonObjectHelper(result);
		if (jsonResult.IsInitialized())
		{
            int iDonated = jsonResult.GetInt("donation", -1);
		    RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnDonateTrophy, iDonated);
            // Funds are compared with the capacity from the last bank load. The ready-for-war chat
            // message goes out only when this response moves the view to war-ready.
            if (jsonResult.GetInt("clan_funds", -1) >= m_iMaxPool)
			{
                if (HasEnoughMembes())
                {
                    SetWarReadyScreen();
                    ClanChatSystemMessagesController.Instance.SendReadyForWarMessage();
                }
			}
			// The label adds this donation to the old total before m_iDonated is updated below:
			// with 300 donated, a 1000 cap and 200 given, it shows 500/1000.
			m_lblDailyDonationValue.Text = (m_iDonated + iDonated) + "/" + m_iCap;
            m_lblReputationValue.Text = UtilityScript.ThousandFormat(jsonResult.GetInt("points_total", -1), false);
			m_lblSugarValue.Text = jsonResult.GetInt("sugar", -1)+"";
            // The response's sugar value becomes the stored balance and is pushed to player data
            // and to the management menu, so the 100 threshold uses the new balance.
            m_iCurrentTrophies = jsonResult.GetInt("sugar", -1);
			Player.GetInstance().GetData().SetTrophies(m_iCurrentTrophies);
            UpdateWarWager(jsonResult.GetInt("clan_funds", -1));
			UpdateClanMembersAmount(ClanInfoController.Instance.GetMembersList().Length);

			SetAntSamThanks(jsonResult.GetInt("points_received", -1));
            m_iDonated += jsonResult.GetInt("donation", -1);
            // Reaching the daily cap refetches bank info to rebuild the view. Otherwise the
            // buttons are rechecked after one second; 500 of 1000, for example, takes the delayed
            // check.
            if (m_iDonated >= m_iCap)
			{
				ClanInfoController.Instance.RequestClanBankInfo (OnRequestBankInfoResponse);
			}
			else
			{
				Scheduler.ManagedExecute("CheckDonation", CheckDonation , 1f);
			}

            ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();

            if (pMenu != null)
            {
				pMenu.SetPlayerSugar(m_iCurrentTrophies);
            }

            UpdateDonationValues();
        }
	}
    #endregion
    #region Event handling

    private void OnClickDonate(ref POINTER_INFO ptr)
	{
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
            OnClickDonate();
        }
    }

    /// <summary>
    /// Sends the server's per-click amount; the bulk path below sends GetMaxDonateable instead.
    /// </summary>
    protected void OnClickDonate()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        int iDonationCount = GetDonationAmount();

        DoDonateRequest(iDonationCount);

        OnAnalyticsEventClick("Donate");
    }

    protected void OnClickDonateBulk()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Positive");

        int iDonationCount = GetMaxDonateable();

        DoDonateRequest(iDonationCount);

        OnAnalyticsEventClick("DonateBulk");
    }

	private void OnClickWarInfo(){
        VelsaniaAudioList.GetInstance().Play("Click_Positive");
		WarLeagueInfoPopup pLeagueInfoPopup = UIPopupManager.GetPopup<WarLeagueInfoPopup>();

		if( pLeagueInfoPopup != null )
		{
			// Toggles the war league info popup, opening it when closed and closing it when open.
			pLeagueInfoPopup.SetOpen (!pLeagueInfoPopup.IsOpen(), WarLeagueInfoPopup.InfoType.WAR);
		}

        OnAnalyticsEventClick("War Info");
	}

    #endregion
    #region public api
	/// <summary>
	/// Only m_btnDonate is wired here. Donating starts disabled until CheckDonation enables it.
	/// </summary>
	public void Init()
	{
		m_pLeagueIcon = new ClanIcon[2];
		if (m_btnDonate != null)
		{
			m_btnDonate.SetInputDelegate(OnClickDonate);
			SetDonationEnabled(false);
		}
		else
		{
			Debug.LogError("Reference not set for this btn");
		}
	}

	/// <summary>
	/// Hides all three views and blanks the labels so that stale values don't show while bank data
	/// loads.
	/// </summary>
	public void SetScreen()
	{
		m_DonationObjects.SetActive(false);
		m_WarReadyObjects.SetActive(false);
		m_AtWarObjects.SetActive(false);

		LeagueData pData = GameDataReader.GetLeagueData(10);
		m_lblDailyDonationValue.Text = string.Empty;
		m_lblDonationBtnInfo.Text = string.Empty;
		m_lblLeagueNameValue.Text = string.Empty;
		m_lblReputationValue.Text = string.Empty;
		m_lblSugarValue.Text = string.Empty;
		m_lblWarWagerTotalValue.Text = string.Empty;

		for (int i = 0;i < m_pLeagueIcon.Length;i++)
		{
			if (m_pLeagueIcon[i] != null)
			{
				m_pLeagueIcon[i].Despawn();
				m_pLeagueIcon[i] = null;
			}
		}
        // During an active war or pre-war, no bank data is requested and only the at-war view is
        // shown. CanDonate blocks donating in the same two states.
        if (ClanInfoController.Instance.WarState != ClanInfoController.WarState_e.WAR_ACTIVE &&
            ClanInfoController.Instance.WarState != ClanInfoController.WarState_e.PRE_WAR)
		{
			ClanInfoController.Instance.RequestClanBankInfo(OnRequestBankInfoResponse);
		}
		else
		{
			SetAtWarScreen();
		}
	}

	public void SetClanMenu(ClanMenuPopup pReference)
	{
		m_pMenuReference = pReference;
	}

	public void DeInit()
	{
		SetClanMenu(null);
	}
	#endregion
	#region Main Antsams Label
	/// <summary>
	/// The next-war countdown shows only while a war cooldown runs and no donation cooldown does.
	/// Stopping before starting keeps a single timer coroutine.
	/// </summary>
	private void SetAntSamWelcome()
	{
		if (m_iNextWar > 0 && m_iNextDonation <= 0)
		{
			StopCoroutine("_UpdateNextWarTimer");
			StartCoroutine("_UpdateNextWarTimer");
		}
		else 
		{
			StopCoroutine("_UpdateNextWarTimer");
			if (m_lblAntSam != null)
			{
                m_lblAntSam.Text = Lokaki.GetText(((int)ClanBankLocKeys.BANK_LABEL_WELCOME));
			}
		}
	}
	
	/// <summary>
	/// Appends the gained-reputation line to the thanks text, with &lt;Value&gt; replaced by the
	/// response's points_received.
	/// </summary>
	private void SetAntSamThanks(int iReputation)
	{
		if (m_lblAntSam != null)
		{
			m_lblAntSam.Text = string.Concat(Lokaki.GetText(((int)ClanBankLocKeys.BANK_LABEL_THANKS)), Lokaki.GetText(((int)ClanBankLocKeys.BANK_LABEL_GAINED_REPUTATION)).Replace("<Value>", iReputation + ""));
        }
	}

	private void SetAntSamNextDonate(long iDonationTime)
	{
		if (m_lblAntSam != null)
		{
			m_lblAntSam.Text = Lokaki.GetText(((int)ClanBankLocKeys.BANK_LABEL_NEXT_DONATION_TIME)).Replace("<Time>", "\n" + DorvenexUtility.TimeToStringFormat(iDonationTime));
        }
	}
	
	private void SetAntSamNextWar(long iWarTime)
	{
		if (m_lblAntSam != null)
		{
			m_lblAntSam.Text =  Lokaki.GetText(((int)ClanBankLocKeys.WAR_LABEL_READY_NEXT_WAR_TIME)) + "\n" + DorvenexUtility.TimeToStringFormat(iWarTime);
        }
    }
	
	private void SetAntSamNotEnough()
	{
		if (m_lblAntSam != null)
		{
			// The 100 put into the text matches the threshold in CheckDonation.
			m_lblAntSam.Text = Lokaki.GetText (1082).Replace ("<value>", 100 + "");
		}
	}
	#endregion
	#region Logic
	protected void DoDonateRequest(int iDonateAmount)
	{
		WebServiceHandler.GetInstance ().DonateToClan (Player.GetInstance ().GetData ().GetClanId (), iDonateAmount, OnDonateResponse);
		// The buttons go off as soon as the request is sent and stay off until the response path
		// sets them again.
		SetDonationEnabled (false);
		
		RenrenorElvotorEvents.OnDonateSugar();
        EventsHelper.OnClanDonation(Player.GetInstance().GetData().GetClanName(), Player.GetInstance().GetData().GetClanId(), iDonateAmount);
    }

    /// <summary>
    /// Checks run in priority order: war state, then the donation cooldown, then a full bank, then
    /// the sugar threshold. The buttons are enabled only when all of them pass, and a balance of
    /// exactly 100 counts as not enough.
    /// </summary>
    private void CheckDonation()
    {
        if (!CanDonate())
        {
            SetDonationEnabled(false);
        }
        else if (m_iNextDonation > 0)
        {
            // Restarting the coroutine leaves a single instance decrementing m_iNextDonation.
            StopCoroutine("_UpdatePlayerDonationTime");
            StartCoroutine("_UpdatePlayerDonationTime");
            SetDonationEnabled(false);
        }
        else if (m_iCurrentFunds >= m_iMaxPool)
        {
            m_lblProgressValue.Text = m_iMaxPool + "/" + m_iMaxPool;
            SetDonationEnabled(false);
            SetAntSamWelcome();
        }
        //the minimum number of trophies to donate to the clan is 100
        else if (m_iCurrentTrophies <= 100)
        {
            SetDonationEnabled(false);
            SetAntSamNotEnough();
        }
        else
        {
            SetDonationEnabled(true);
            SetAntSamWelcome();
        }
    }

    /// <summary>
    /// Applies one state to all three donate buttons, skipping any that are not assigned.
    /// </summary>
    private void SetDonationEnabled(bool bEnabled)
    {
        if (m_btnDonate != null)
        {
            m_btnDonate.SetControlEnabled(bEnabled);
        }

        if (m_btnDonateBulk != null)
        {
            m_btnDonateBulk.SetControlEnabled(bEnabled);
        }

        if (m_btnDonate2 != null)
        {
            m_btnDonate2.SetControlEnabled(bEnabled);
        }
    }

    /// <summary>
    /// Moves the AntSam and sugar objects under the war-ready root and shows full bars. Both
    /// callers reach this only when funds meet capacity and the member count is met.
    /// </summary>
    private void SetWarReadyScreen()
    {
		m_DonationObjects.SetActive(false);
		m_WarReadyObjects.SetActive(true);
		m_AtWarObjects.SetActive(false);

		if (m_AntSamObject != null) 
        {
            m_AntSamObject.transform.parent = m_WarReadyObjects.transform;
            m_AntSamObject.transform.localPosition = ANTSAM_WAR_READY_POS;
        }
		m_SugarObjects.transform.parent = m_WarReadyObjects.transform;
		m_SugarObjects.transform.localPosition = SUGAR_WAR_READY_POS;

        #region Upper part
        LeagueData pData = GameDataReader.GetLeagueData(m_iLeagueLevel);	
        m_progressWager.Value = 1;
        m_lblProgressValue.Text = m_iMaxPool + "/" + m_iMaxPool;
        #endregion

        #region Lower part
        m_pMembersProgress.Value = 1;
        // The members label shows the minimum over itself, such as 5/5, not the real count.
        int iMinWarMembers = WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers();
        m_lblMembersValue.Text = iMinWarMembers + "/" + iMinWarMembers;


        // Only slot 0 is respawned for this view, at 50x50 under m_wpLeagueIconPosition.
        if (m_pLeagueIcon != null)
	    {
		    if (m_pLeagueIcon[0] != null) m_pLeagueIcon[0].Despawn();
            m_pLeagueIcon[0] = ClanIconFactory.GetInstance().SpawnLeagueIcon(0, LeagueData.GetLeagueIconNameByLevel(ClanInfoController.Instance.LeagueLevel));
		    if (m_pLeagueIcon[0] != null)
            {
			     m_pLeagueIcon[0].SetParent(m_wpLeagueIconPosition, Vector3.zero, WAR_READY_LEAGUE_ICON_SIZE);
		    }
	    }
        #endregion

        m_lblLeagueInfo.Text = Lokaki.GetText (1025).Replace ("<League>", pData.Name);

        // The clan leader gets a different ready message from other members.
        if (ClanInfoController.Instance.IsClanLeader(Player.GetInstance().GetData().GetId()))
        {
            m_lblWarReadyMessage.Text = Lokaki.GetText(1086);
        }
        else
        {
            m_lblWarReadyMessage.Text = Lokaki.GetText(1026);
        }
    }

	private void SetAtWarScreen()
	{
		m_DonationObjects.SetActive(false);
		m_WarReadyObjects.SetActive(false);
		m_AtWarObjects.SetActive(true);
		// Only the AntSam object is moved here; the sugar objects keep their last parent.
		if (m_AntSamObject != null) 
		{
            m_AntSamObject.transform.parent = m_AtWarObjects.transform;
		    m_AntSamObject.transform.localPosition = ANTSAM_AT_WAR_POS;
		}
	}

	private void SetDonationScreen()
	{
		m_DonationObjects.SetActive(true);
		m_WarReadyObjects.SetActive(false);
		m_AtWarObjects.SetActive(false);
       
        if (m_AntSamObject != null) 
        {
            m_AntSamObject.transform.parent = m_DonationObjects.transform;
            m_AntSamObject.transform.localPosition = ANTSAM_DONATION_POS;
        }
		if (m_SugarObjects != null)
		{
            m_SugarObjects.transform.parent = m_DonationObjects.transform;
			m_SugarObjects.transform.localPosition = SUGAR_DONATION_POS;
		}
	}

	/// <summary>
	/// Stores the funds and fills the bar with funds over capacity, clamped to 0..1. 750 of 1000
	/// gives 0.75, while 1200 of 1000 fills the bar and the label reads 1200/1000.
	/// </summary>
	private void UpdateWarWager(int iNewValue)
	{
        m_iCurrentFunds = iNewValue;
		if (m_progressWager != null)
		{
            m_progressWager.Value = Mathf.Clamp01((float)iNewValue / (float)m_iMaxPool);
            m_lblProgressValue.Text = iNewValue + "/" + m_iMaxPool;
		}
		else
		{
			Debug.LogError("Progress reference not set");
		}
	}

    /// <summary>
    /// Caps the shown member count at the minimum needed for war: 7 members with a minimum of 5
    /// show 5/5 and a full bar.
    /// </summary>
    private void UpdateClanMembersAmount(int iAmount)
    {
        int iMax = WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers();
        if(iAmount > iMax)
        {
            iAmount = iMax;
        }
        m_pMembersProgress.Value = ((float)iAmount / (float)iMax);
        m_lblMembersValue.Text = iAmount + "/" + iMax;
    }

    private bool CanDonate()
    {
        return (ClanInfoController.Instance.WarState != ClanInfoController.WarState_e.WAR_ACTIVE && ClanInfoController.Instance.WarState != ClanInfoController.WarState_e.PRE_WAR);
    }
	#endregion
	#region Cooldown Handling
	/// <summary>
	/// Counts the donation cooldown down once per second and updates the AntSam text on each tick.
	/// The first yield waits one frame before the loop starts.
	/// </summary>
	private IEnumerator _UpdatePlayerDonationTime()
    {
		yield return null;
		while (m_iNextDonation > 0)
		{
	        yield return new WaitForSeconds(1.0f);
	        m_iNextDonation --;
			SetAntSamNextDonate(m_iNextDonation);
		}
		if (m_iNextDonation <= 0)
		{
			// Yielding a plain value resumes on the next frame. SetScreen then reloads the bank
			// data so that donating can be re-enabled.
			yield return 1f;
            SetScreen();
		}
	}

	private IEnumerator _UpdateNextWarTimer()
	{
		// Exits at once when no war cooldown remains. Otherwise it ticks down like the donation
		// timer and reloads through SetScreen at zero.
		if (m_iNextWar <= 0){yield break;}
		while (m_iNextWar > 0)
		{
			yield return new WaitForSeconds(1.0f);
			m_iNextWar --;
			SetAntSamNextWar(m_iNextWar);
		}
		if (m_iNextWar <= 0)
		{
			yield return 1f;
            SetScreen();
		}
	}
	
	#endregion

    private bool HasEnoughMembes()
    {
        if (ClanInfoController.Instance.GetMembersList().Length >= WebServiceHandler.GetInstance().m_ServerDefs.GetMinWarMembers())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The bulk amount is the smaller of the room left in the bank and the daily allowance, floored
    /// at zero. Capacity 1000 with 800 funds leaves 200, and cap 500 with 100 donated leaves 400,
    /// so 200 is returned.
    /// </summary>
    public int GetMaxDonateable()
    {
        int iMax = 0;
        int iAmountToCap = m_iMaxPool - m_iCurrentFunds;
        int iDonateCap = m_iCap - m_iDonated;
       
        iMax = Mathf.Min(iAmountToCap, iDonateCap);	       
        iMax = Mathf.Max(iMax, 0);

        return iMax;
    }

    private void Log(string msg)
    {
    }

    /// <summary>
    /// Tags the tap with the bank popup name and the button label that the click handlers pass in.
    /// </summary>
    public void OnAnalyticsEventClick(string sButtonType)
    {
        EventsHelper.OnUITapped("Clan Popup Bank", sButtonType);
    }


    #region bulk_donation

    public int GetDonationAmount()
    {
        return m_iDonation;
    }

    /// <summary>
    /// Recalculates all donation values and updates the relevant UI text and position values
    /// </summary>
    protected void UpdateDonationValues()
    {
        Debug.Log("UpdateDonationValues");

        #region Single donation

        // The single button shows m_iDonation and the bulk button shows GetMaxDonateable. Each
        // container is laid out again after its text changes.
        if (m_btnDonate2 != null)
        {
            UIContainer container = m_btnDonate2.GetComponentInChildren<UIContainer>();

            if ((container != null) && (m_btnDonate2.spriteText != null))
            {
                int iDonationCount = GetDonationAmount();

                m_btnDonate2.spriteText.Text = UtilityScript.ThousandFormat(iDonationCount);

                container.UpdatePosition();
            }
        }

        #endregion

        #region Double donation

        if (m_btnDonateBulk != null)
        {
            UIContainer container = m_btnDonateBulk.GetComponentInChildren<UIContainer>();

            if ((container != null) && (m_btnDonateBulk.spriteText != null))
            {
                int iDonationCount = GetMaxDonateable();

                m_btnDonateBulk.spriteText.Text = UtilityScript.ThousandFormat(iDonationCount);

                container.UpdatePosition();
            }
        }

        #endregion
    }

    #endregion
}
