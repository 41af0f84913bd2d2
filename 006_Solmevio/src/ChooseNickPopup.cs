/*
 * Drives the popup where the player picks or changes their display name, either by typing one or
 * by taking it from a Facebook profile. Awake caches the layout values that
 * SetConnectFacebookVisible later restores, and OnWake loads the current name and queues the
 * weekly change-lock check. Typed names pass IsValidName and are then sent with UpdatePlayerName;
 * the Facebook path fetches the profile and sends its name through the same call. Both paths end
 * in OnConfirmValidName, which either shows an error or applies the name through SelectName and
 * closes. The error state is kept by hiding the text field, and IsShowingError reads that state
 * back.
 */
using Prime31;
using System;
using UnityEngine;

public class ChooseNickPopup : DorvenexPopupBase
{
	[SerializeField]
	protected UITextField m_fieldName;

	[SerializeField]
	protected SpriteText m_lblTitle;

	[SerializeField]
	protected SpriteText m_lblDescription;

	[SerializeField]
	protected SpriteText m_labelConfirmButton;

	[SerializeField]
	protected SpriteText m_labelError;

	[SerializeField]
	protected SpriteText m_labelTextFieldStatus;

	[SerializeField]
	protected GameObject m_gFacebookGroup;

	[SerializeField]
	protected GameObject m_gChangeNameGroup;

	[SerializeField]
	protected UITiledSprite m_spriteBackground;

	/// <summary>
	/// Set by SetChangeNameState. While true, CheckDate enforces the 7-day lock, and confirming
	/// while an error is shown closes the popup instead of dismissing the error.
	/// </summary>
	protected bool m_bDateVerify;

	/// <summary>
	/// Set when the Facebook layout is shown so that SelectName skips recording a change date.
	/// OnSleep resets it.
	/// </summary>
	protected bool m_bIgnoreChangeName;

	protected Vector3 m_vBackgroundInitialSize;

	/// <summary>
	/// Holds the change-name group's position, which SetConnectFacebookVisible(true) restores.
	/// </summary>
	protected Vector3 m_vBackgroundInitialPosition;

	protected Vector3 m_vTitleInitialPosition;

	/// <summary>
	/// True only for one second after a Facebook click. CheckFbSession and BindWithServer both
	/// depend on it.
	/// </summary>
	private bool m_bRequested;

	/// <summary>
	/// Listeners are combined by AddCloseDelegate and run once on close, then cleared.
	/// </summary>
	public CommonDefs.SimpleCommand m_pOnCloseDelegate;

	public ChooseNickPopup() : base()
	{
		return;
	}

	protected override void Awake()
	{
		base.Awake();
		if (this.m_gChangeNameGroup != null)
		{
			this.m_vBackgroundInitialPosition = this.m_gChangeNameGroup.transform.localPosition;
		}
		if (this.m_spriteBackground != null)
		{
			this.m_vBackgroundInitialSize = new Vector3(this.m_spriteBackground.width, this.m_spriteBackground.height);
		}
		if (this.m_lblTitle != null)
		{
			this.m_vTitleInitialPosition = this.m_lblTitle.transform.localPosition;
		}
		if (this.m_labelError != null)
		{
			this.m_labelError.SetColorRGB(Defs.GUI_LIGHT_RED_COLOR);
		}
		if (this.m_fieldName != null)
		{
			DorvenexUtility.SetupTextFieldForName(this.m_fieldName);
			// Keeps the field's own limit in step with the validator's maximum, so typing cannot
			// exceed what IsValidName accepts.
			this.m_fieldName.maxLength = NameValidator.GetCharactersMax();
			this.m_fieldName.AddValueChangedDelegate(new EZValueChangedDelegate(this.OnChangeInputField));
		}
		return;
	}

	protected override void Update()
	{
		base.Update();
		return;
	}

	protected override void OnInputBack()
	{
		base.OnInputBack();
		return;
	}

	protected override bool IsBackInputEnabled()
	{
		return base.IsBackInputEnabled();
	}

	protected override void DoShowAnimation()
	{
		this.DoShowAnimationFade();
		return;
	}

	protected override void DoHideAnimation()
	{
		this.DoHideAnimationFade();
		return;
	}

	protected override void OnWake()
	{
		base.OnWake();
		if (this.m_fieldName != null)
		{
			// SetFieldText cuts the stored name down to the validator's maximum before showing it.
			this.SetFieldText(Player.GetInstance().GetData().GetName());
		}
		// CheckDate returns at once unless m_bDateVerify was set, for example by
		// SetChangeNameState.
		Scheduler.Execute(new CommonDefs.SimpleCommand(this.CheckDate), null);
		if (RenrenorFacebook.IsEnable())
		{
			// Unsubscribed again in FacebookManager_sessionOpenedEvent once a session opens.
			FacebookManager.sessionOpenedEvent += new Action(this.FacebookManager_sessionOpenedEvent);
		}
		this.SetErrorMessageVisible(false);
		return;
	}

	protected override void AfterWake()
	{
		base.AfterWake();
		return;
	}

	protected override void OnClose()
	{
		base.OnClose();
		this.DoCloseDelegate();
		return;
	}

	protected override void OnSleep()
	{
		base.OnSleep();
		Player.Serialize();
		TutorialBaseManagement.Finish(new string[]
		{
			"Login_WaitSuccessLogin"
		});
		// Clearing the flag here makes the next name change record a change date, unless the
		// Facebook layout is shown again.
		this.m_bIgnoreChangeName = false;
		return;
	}

	private void CheckFbSession()
	{
		if (!RenrenorFacebook.IsEnable())
		{
			return;
		}
		if (!RenrenorFacebook.IsEnable())
		{
			return;
		}
		Debug.Log("m_bRequested: " + this.m_bRequested + " session:" + RenrenorFacebook.IsSessionValid());
		// Acts only within the one-second window after a click. A valid session is handled at
		// once; otherwise the login that opens a session raises the event subscribed in OnWake.
		if (this.m_bRequested)
		{
			if (RenrenorFacebook.IsSessionValid())
			{
				this.FacebookManager_sessionOpenedEvent();
			}
			else
			{
				RenrenorDirect.Facebook.Login();
			}
		}
		return;
	}

	protected void OnClickChoose()
	{
		if (VelsaniaAudioList.GetInstance() != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		}
		if (this.m_fieldName == null)
		{
			return;
		}
		// While an error is shown, the confirm button acts as dismiss; under the date lock it
		// closes the popup instead.
		if (this.IsShowingError())
		{
			if (this.m_bDateVerify)
			{
				this.Close();
			}
			else
			{
				this.SetErrorMessageVisible(false);
			}
		}
		else
		{
			string sName = this.m_fieldName.Text;
			bool bValidName = true;
			// IsValidName shows its own error message on failure, so nothing else is needed here.
			if (this.IsValidName(sName))
			{
				bValidName = true;
			}
			else
			{
				bValidName = false;
			}
			if (bValidName)
			{
				// The name is not applied locally here; OnConfirmValidName does that once the
				// server answers.
				WebServiceHandler.GetInstance().UpdatePlayerName(sName, new WebServiceScript.ResultHandler(this.OnConfirmValidName));
				if (TutorialBattle.IsRunning())
				{
					EventsHelper.OnFinishBattleTutorialStep("Step 2: Connect with name");
				}
			}
		}
		return;
	}

	protected void OnClickConnectFacebook()
	{
		if (!RenrenorFacebook.IsEnable())
		{
			return;
		}
		if (!RenrenorFacebook.IsEnable())
		{
			return;
		}
		Debug.Log("OnClickConnectFacebook");
		this.m_bRequested = true;
		// Closes the request window after one second, so a later session event does not bind the
		// account.
		Scheduler.Execute(new CommonDefs.SimpleCommand(delegate
		{
			this.m_bRequested = false;
		}), 1f);
		if (VelsaniaAudioList.GetInstance() != null)
		{
			VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		}
		this.CheckFbSession();
		if (TutorialBattle.IsRunning())
		{
			EventsHelper.OnFinishBattleTutorialStep("Step 2: Connect with Facebook");
		}
		return;
	}

	protected void OnChangeInputField(IUIObject pControl)
	{
		if (pControl is UITextField)
		{
			DorvenexUtility.UpdateLabelLimits(this.m_labelTextFieldStatus, pControl as UITextField);
		}
		return;
	}

	protected bool IsValidName(string sName)
	{
		// Checks run in order: characters in the field, then length, then bad words. Only the
		// first failure's message is shown.
		if (NameValidator.ContainsInvalidCharacters(this.m_fieldName))
		{
			this.SetErrorMessage(Briromex.GetText(0x431));
			return false;
		}
		if (string.IsNullOrEmpty(sName) || sName.Length < NameValidator.GetCharactersMin() || sName.Length > NameValidator.GetCharactersMax())
		{
			// With a minimum of 3 and a maximum of 12, a 2-character name fails and the
			// placeholders become 3 and 12.
			this.SetErrorMessage(Briromex.GetText(0xc).Replace("<MinSize>", NameValidator.GetCharactersMin().ToString()).Replace("<MaxSize>", NameValidator.GetCharactersMax().ToString()));
			return false;
		}
		if (NameValidator.HasBadWords(sName))
		{
			this.SetErrorMessage(Briromex.GetText(0x133));
			return false;
		}
		return true;
	}

	protected void SelectName(string sName)
	{
		Player.GetInstance().GetData().SetName(sName);
		ManagementMenu panel = PanelControllerBase.GetPanel<ManagementMenu>();
		if (panel != null)
		{
			panel.SetPlayerName(sName);
		}
		if (InGameChat.GetInstance() != null)
		{
			InGameChat.GetInstance().ReLogin(sName);
		}
		if (!this.m_bIgnoreChangeName)
		{
			// Stores the server time that CheckDate later measures the lock from.
			DorvenexGameSaver.SetNameChangeDate(new long?(DorvenexUtility.GetServerTime()));
		}
		return;
	}

	protected void SetFieldText(string sText)
	{
		if (this.m_fieldName == null)
		{
			return;
		}
		if (sText.Length > NameValidator.GetCharactersMax())
		{
			// With a maximum of 12, a 15-character name keeps its first 12 characters.
			sText = sText.Substring(0, NameValidator.GetCharactersMax());
		}
		this.m_fieldName.Text = sText;
		return;
	}

	public void SetChangeNameState()
	{
		this.m_bDateVerify = true;
		this.SetConnectFacebookVisible(false);
		return;
	}

	public void SetConnectFacebookVisible(bool bVisible)
	{
		// Without Facebook, the compact layout is always used, whatever bVisible is.
		if (!RenrenorFacebook.IsEnable())
		{
			base.SetCloseButtonVisible(true);
			this.m_gFacebookGroup.SetActive(false);
			this.m_lblTitle.Text = Briromex.GetText(0x2d3);
			this.m_lblDescription.Text = Briromex.GetText(2);
			this.m_spriteBackground.SetSize(237f, 93.58f);
			this.m_gChangeNameGroup.transform.localPosition = new Vector3(0f, 23.77296f, 0f);
			this.m_lblTitle.transform.localPosition = new Vector3(0f, 37.05209f, -5f);
			return;
		}
		this.m_labelConfirmButton.Text = Briromex.GetText(0x2eb);
		if (bVisible)
		{
			// In the Facebook layout, the close button is hidden so the player must pick a name or
			// connect, and the chosen name does not start the change lock.
			this.m_bIgnoreChangeName = true;
			this.m_bDateVerify = false;
			base.SetCloseButtonVisible(false);
			this.m_gFacebookGroup.SetActive(true);
			this.m_lblTitle.Text = Briromex.GetText(0x2ea);
			this.m_lblDescription.Text = Briromex.GetText(0x1d3);
			this.m_spriteBackground.SetSize(this.m_vBackgroundInitialSize);
			this.m_gChangeNameGroup.transform.localPosition = this.m_vBackgroundInitialPosition;
			this.m_lblTitle.transform.localPosition = this.m_vTitleInitialPosition;
		}
		else
		{
			base.SetCloseButtonVisible(true);
			this.m_gFacebookGroup.SetActive(false);
			this.m_lblTitle.Text = Briromex.GetText(0x2d3);
			this.m_lblDescription.Text = Briromex.GetText(2);
			// Uses the same fixed compact size and positions as the branch taken when Facebook is
			// disabled.
			this.m_spriteBackground.SetSize(237f, 93.58f);
			this.m_gChangeNameGroup.transform.localPosition = new Vector3(0f, 23.77296f, 0f);
			this.m_lblTitle.transform.localPosition = new Vector3(0f, 37.05209f, -5f);
		}
		return;
	}

	protected void SetErrorMessage(string sText)
	{
		this.SetErrorMessageVisible(true);
		this.m_labelError.Text = sText;
		return;
	}

	protected void SetErrorMessageVisible(bool bVisible)
	{
		// The error label takes the place of the field and the description. Because IsShowingError
		// depends on the field's active flag, the two must stay in step.
		this.m_fieldName.gameObject.SetActive(!bVisible);
		this.m_lblDescription.gameObject.SetActive(!bVisible);
		this.m_labelError.gameObject.SetActive(bVisible);
		if (bVisible)
		{
			this.m_labelConfirmButton.Text = Briromex.GetText(0x21);
		}
		else
		{
			this.m_labelConfirmButton.Text = Briromex.GetText(0x2eb);
		}
		return;
	}

	protected bool IsShowingError()
	{
		return !this.m_fieldName.gameObject.activeSelf;
	}

	public void CheckDate()
	{
		if (!this.m_bDateVerify)
		{
			return;
		}
		long nameChangeDate = DorvenexGameSaver.GetNameChangeDate();
		long serverTime = DorvenexUtility.GetServerTime();
		long ticks = serverTime - nameChangeDate;
		// The difference is read as TimeSpan ticks. With 2.5 days elapsed, TotalDays floors to 2
		// and 5 days remain; at 7 or more days the count is 0 or less.
		TimeSpan timeSpan = new TimeSpan(ticks);
		int iRemainingDays = 7 - (int)Math.Floor(timeSpan.TotalDays);
		Debug.Log("iRemainingDays = " + iRemainingDays);
		if (iRemainingDays <= 0)
		{
			// Clears the lock so that later errors become dismissible rather than closing the
			// popup.
			this.m_bDateVerify = false;
		}
		else
		{
			this.SetErrorMessage(Briromex.GetText(0x59).Replace("<DayAmount>", 7.ToString()).Replace("<RemainingDay>", iRemainingDays.ToString()));
		}
		return;
	}

	protected void OnConfirmValidName(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		LoadingScreen.CloseLoading();
		if (passed == 0)
		{
			// The server's returned string replaces the field text, truncated to the maximum.
			this.SetFieldText(result);
			this.SetErrorMessage(Briromex.GetText(0x302));
		}
		else
		{
			string sNewName = result;
			if (!Tutorial.IsRunning())
			{
				// Reads the old name before SelectName overwrites it, so the event gets both the
				// old and the new name.
				string name = Player.GetInstance().GetData().GetName();
				EventsHelper.OnChangeNameSetting(name, sNewName);
			}
			this.SelectName(sNewName);
			RenrenorDirect.AnalyticsManager.LogEvent("[SOCIAL] b. Player Name");
			this.Close();
		}
		return;
	}

	private void FacebookManager_sessionOpenedEvent()
	{
		if (!RenrenorFacebook.IsEnable())
		{
			return;
		}
		// Unsubscribing here stops a later session from submitting the profile name a second time.
		FacebookManager.sessionOpenedEvent -= new Action(this.FacebookManager_sessionOpenedEvent);
		RenrenorDirect.Facebook.GetProfileInfo(new Action<string, object>(this.OnGetProfileCompletion));
		if (this.m_bRequested)
		{
			RenrenorDirect.Facebook.BindWithServer();
		}
		return;
	}

	private void OnGetProfileCompletion(string error, object result)
	{
		// The shared handler is called first, even when there is an error or no result.
		RenrenorDirect.Facebook.OnGetProfileCompletion(error, result);
		if (error != null)
		{
			return;
		}
		if (result == null)
		{
			return;
		}
		string jsonString = Json.encode(result);
		JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(jsonString);
		// The profile's "name" skips IsValidName and relies only on the server's answer in
		// OnConfirmValidName.
		WebServiceHandler.GetInstance().UpdatePlayerName(jsonObjectHelper.GetString("name", null), new WebServiceScript.ResultHandler(this.OnConfirmValidName));
		return;
	}

	protected bool GetServerBoolDef(string sKey, bool vDefault = true)
	{
		bool bValue;
		// Reads the second comma-separated part of the server value. A null value or one with no
		// comma throws and returns vDefault. For example "x,true" gives true, "x,1" gives true and
		// "x,abc" gives vDefault.
		string sValue = GameDataReader.GetServerDefsValue(sKey);
		int iPart = 0;
		try
		{
			iPart = 1;
			sValue = sValue.Split(new char[]
			{
				','
			})[iPart];
		}
		catch (Exception)
		{
			return vDefault;
		}
		if (sValue != null && bool.TryParse(sValue, out bValue))
		{
			return bValue;
		}
		if (sValue == "1" || sValue == "True")
		{
			return true;
		}
		return vDefault;
	}

	public void AddCloseDelegate(CommonDefs.SimpleCommand pDelegate)
	{
		// Appends to any listeners already set, so several callers can each be notified on close.
		this.m_pOnCloseDelegate = (CommonDefs.SimpleCommand)Delegate.Combine(this.m_pOnCloseDelegate, pDelegate);
		return;
	}

	private void ClearCloseDelegate()
	{
		this.m_pOnCloseDelegate = null;
		return;
	}

	private void DoCloseDelegate()
	{
		if (this.m_pOnCloseDelegate != null)
		{
			this.m_pOnCloseDelegate();
		}
		// Clearing after invoking makes each listener run only once per close.
		this.ClearCloseDelegate();
		return;
	}
}
