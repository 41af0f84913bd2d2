/*
 * Wraps the ElvotorSDK singleton as an SDK behaviour. Validate reads both keys into fields that
 * OnInitialize hands to SetCredentials, so Validate must run first. Resume events drive login
 * detection: a switch to logged-in while paused calls OnLogin, which uses a PlayerPrefs counter to
 * run first-access work once. The view-open flag lives from ShowViewLogin until the next resume
 * and is reported to the pausable registry through IsExecuting.
 */
using System;
using UnityEngine;
using FyberPlugin;

public class RenrenorElvotorSDK : BaseSDKBehaviour, IPausable
{
	private bool m_bViewOpenned = false;
	/// <summary>
	/// Login state recorded at the last resume; compared against the current state to detect a new
	/// login.
	/// </summary>
	private bool m_bWasLoggedIn = false;

	private string m_sPublicKey = string.Empty;
	private string m_sPrivateKey = string.Empty;

	public static int LoginCount
	{
		// Stored in PlayerPrefs and defaults to 0, so OnLogin's first-access branch runs until
		// this is incremented.
		get{ return PlayerPrefs.GetInt("RenrenorElvotor.firstLogin",0); }
		set{ PlayerPrefs.SetInt("RenrenorElvotor.firstLogin", value); }
	}

	public override AvailableSDKs GetSdkType ()
	{
		return AvailableSDKs.Elvotor;
	}

	public override bool IsAvailable ()
	{
		return ElvotorSDK.Instance != null;
	}

	public override bool Validate ()
	{
		m_sPublicKey  = RenrenorConfigReader.GetValue("Elvotor", "publicKey");
		m_sPrivateKey = RenrenorConfigReader.GetValue("Elvotor", "privateKey"); 

		if(Application.isPlaying)
			RenrenorSDKHelper.LogSDK(GetSdkType(), "Keys: m_PublicKey["+m_sPublicKey+"] m_PrivateKey["+(m_sPrivateKey.Length > 0 ? "***" : string.Empty)+"]");
		return (m_sPublicKey.Length > 0 && m_sPrivateKey.Length > 0);   
	}

	public override string DumpKeys()
	{
		Validate();
		return GetSdkType()+"Keys: m_PublicKey["+m_sPublicKey+"] m_PrivateKey["+m_sPrivateKey+"]";   
	}

	public override void OnInitialize ()
	{
		if(IsAvailable())
		{
			Elvotor.SetCredentials(m_sPublicKey, m_sPrivateKey);
			Elvotor.Initialize();

			ElvotorSDK.Instance.TrackEventFinished += OnTrackEventFinished;

			GameRestarter.AddDontDestroy(Elvotor.gameObject);
		}
	}

	protected void OnLogin()
	{
		// The count is incremented even when no WebServiceHandler exists, so registration is
		// skipped and not retried on later logins.
		if(LoginCount <= 0)
		{
			RenrenorElvotorEvents.OnFirstAccess();

			if(WebServiceHandler.GetInstance() != null)
			{
				WebServiceHandler.GetInstance().ProcessRegisterElvotorUser(
					ElvotorSDK.Instance.infoUser("id"),
					ElvotorSDK.Instance.infoUser("username"),
					string.Empty);
			}

			LoginCount++;
		}
	}

	public ElvotorSDK Elvotor
	{
		get { return ElvotorSDK.Instance; }
	}

	public void ShowViewLogin()
	{
		m_bViewOpenned = true;
		if(IsLogged() == false)
		{
			Elvotor.ShowElvotorSubscription();
		}
		else
		{
			Elvotor.ShowViewLogin();
		}
	}

	public bool IsLogged()
	{
		if(ElvotorSDK.Instance != null)
			return ElvotorSDK.Instance.isLogged();
		return false;
	}

	public string GetInfo(string sFieldName)
	{
		return ElvotorSDK.Instance.infoUser(sFieldName);
	}

	public void TrackEvent(string sEventId)
	{
		// Calls are dropped when the SDK is missing or the user is not logged in;
		// TrackEventWithCallback has no such check.
		if(ElvotorSDK.Instance && IsLogged())
		{
			ElvotorSDK.Instance.TrackEvent(sEventId);
		}
	}

	public void TrackEventWithCallback(string sEventId)
	{
		ElvotorSDK.Instance.TrackEventWithCallback(sEventId);
	}

	public void TrackEvent(AchievementDefs.EVENT_TYPE eType, int iValue = 1)
	{
		if(ElvotorSDK.Instance && IsLogged())
		{
			string sEvent = eType.ToString();
			// For example, a type named X with iValue 3 sends "X_3"; iValue 1 or less sends just
			// "X".
			if(iValue > 1)
				sEvent += "_"+iValue;
			TrackEvent(sEvent);
		}
	}

	public void SetScreenOrientation(ElvotorScreenOrientation eOrientation)
	{
		// Convert.ToInt32 passes the enum's underlying numeric value.
		ElvotorSDK.Instance.setScreenOrientation(Convert.ToInt32(eOrientation));
	}


	public void OnTrackEventFinished(ElvotorEvent elvotorEvent)
	{
	}

	public void InstantReward()
	{
		if(ElvotorSDK.Instance && IsLogged())
		{
			ElvotorSDK.Instance.ShowInstantReward();
		}
	}

	private void OnApplicationPause(bool bPause)
	{
		// OnLogin fires only if the user was logged out at the last resume and is logged in now.
		if(bPause == false && ElvotorSDK.Instance != null)
		{
			if(m_bWasLoggedIn == false && Elvotor.isLogged())
			{
				OnLogin();
			}
		}

		// Runs after the check above, so that comparison still sees the previous resume's login
		// state.
		if(bPause == false)
		{
			m_bViewOpenned = false;
			m_bWasLoggedIn = IsLogged();
		}
	}

	public void InitializePausable()
	{
		SingletonClass<RenrenorPausable>.GetInstance().AddPausable(this);
	}

	public bool IsExecuting()
	{
		return m_bViewOpenned;
	}
}
