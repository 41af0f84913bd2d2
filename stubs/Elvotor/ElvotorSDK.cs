// Stand-in for the Elvotor SDK (`ElvotorSDK`, `ElvotorEvent`, `ElvotorScreenOrientation`): a sign-in and
// rewards service that is not here. Its component exists only if a scene adds it; the user stays
// signed out, so its views open nothing and no event is ever tracked.
using System;
using UnityEngine;

/// <summary>Screen orientation given to the SDK's views (passed on as its int value).</summary>
public enum ElvotorScreenOrientation
{
}

/// <summary>A tracked event, handed to TrackEventFinished.</summary>
public class ElvotorEvent
{
}

public class ElvotorSDK : MonoBehaviour
{
	/// <summary>The SDK component of the scene, or null when there is none.</summary>
	public static ElvotorSDK Instance;

	/// <summary>Called when a tracked event ends (never, since nobody is signed in).</summary>
	public event Action<ElvotorEvent> TrackEventFinished;

	private string m_sPublicKey;
	private string m_sPrivateKey;
	private int m_iScreenOrientation;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void SetCredentials(string publicKey, string privateKey)
	{
		m_sPublicKey = publicKey;
		m_sPrivateKey = privateKey;
	}

	public void Initialize()
	{
		Debug.Log("[Elvotor] initialized; the user stays signed out");
	}

	/// <summary>Never true: the user stays signed out.</summary>
	public bool isLogged()
	{
		return false;
	}

	/// <summary>A field of the signed-in user's profile: empty, nobody is signed in.</summary>
	public string infoUser(string field)
	{
		return string.Empty;
	}

	/// <summary>Events of a signed-out user are not tracked.</summary>
	public void TrackEvent(string eventId)
	{
	}

	/// <summary>Events of a signed-out user are not tracked, so TrackEventFinished is not called.</summary>
	public void TrackEventWithCallback(string eventId)
	{
	}

	public void setScreenOrientation(int orientation)
	{
		m_iScreenOrientation = orientation;
	}

	/// <summary>No reward view: nobody is signed in.</summary>
	public void ShowInstantReward()
	{
	}

	/// <summary>No subscription view: the service is not here.</summary>
	public void ShowElvotorSubscription()
	{
	}

	/// <summary>No sign-in view: the service is not here, the user stays signed out.</summary>
	public void ShowViewLogin()
	{
	}
}
