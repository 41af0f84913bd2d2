// Stand-in for Prime31's Google Cloud Messaging plugin (`GoogleCloudMessaging`, `GoogleCloudMessagingManager`;
// global namespace). Push is not here: registering gets no registration id.
using System;
using UnityEngine;

public class GoogleCloudMessaging
{
	/// <summary>Registers for push: nothing is registered, so registrationSucceededEvent is never called.</summary>
	public static void register(string gcmSenderId)
	{
		Debug.Log("[GoogleCloudMessaging] push is not available; nothing registered");
	}
}

public class GoogleCloudMessagingManager
{
	public static event Action<string> registrationSucceededEvent;
}
