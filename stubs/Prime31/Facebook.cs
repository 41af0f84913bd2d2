// Stand-in for Prime31's Facebook plugins (`Prime31`: Facebook, FacebookAndroid, FacebookCombo,
// FacebookManager, FacebookEventListener, FacebookSessionDefaultAudience, HTTPVerb, P31Error, Utils).
// Sign-in is not here: the session is never valid, logins and reauthorizations fail through
// FacebookManager's events, and graph requests and dialogs answer with an error.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum HTTPVerb
	{
		GET,
		POST
	}

	public enum FacebookSessionDefaultAudience
	{
		EVERYONE
	}

	/// <summary>An error from the plugin.</summary>
	public class P31Error
	{
		public string message;

		internal P31Error(string sMessage)
		{
			message = sMessage;
		}

		public override string ToString()
		{
			return message;
		}
	}

	public static class Utils
	{
		/// <summary>Writes the object to the console.</summary>
		public static void logObject(object obj)
		{
			Debug.Log(obj != null ? Json.encode(obj) : "null");
		}
	}

	/// <summary>The plugin's events.</summary>
	public class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<object> graphRequestCompletedEvent;
		public static event Action<P31Error> graphRequestFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action<bool> facebookComposerCompletedEvent;
		public static event Action<P31Error> shareDialogFailedEvent;
		public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
		public static event Action reauthorizationSucceededEvent;
		public static event Action<P31Error> reauthorizationFailedEvent;

		internal const string SIGNED_OUT = "Facebook sign-in is not available";

		internal static void OnLoginFailed()
		{
			if (loginFailedEvent != null)
			{
				loginFailedEvent(new P31Error(SIGNED_OUT));
			}
		}

		internal static void OnGraphRequestFailed()
		{
			if (graphRequestFailedEvent != null)
			{
				graphRequestFailedEvent(new P31Error(SIGNED_OUT));
			}
		}

		internal static void OnDialogFailed()
		{
			if (dialogFailedEvent != null)
			{
				dialogFailedEvent(new P31Error(SIGNED_OUT));
			}
		}

		internal static void OnShareDialogFailed()
		{
			if (shareDialogFailedEvent != null)
			{
				shareDialogFailedEvent(new P31Error(SIGNED_OUT));
			}
		}

		internal static void OnReauthorizationFailed()
		{
			if (reauthorizationFailedEvent != null)
			{
				reauthorizationFailedEvent(new P31Error(SIGNED_OUT));
			}
		}
	}

	/// <summary>The component that receives the plugin's native messages.</summary>
	public class FacebookEventListener : MonoBehaviour
	{
	}

	/// <summary>The Graph API client.</summary>
	public class Facebook
	{
		private static Facebook m_pInstance;

		public static Facebook instance
		{
			get
			{
				if (m_pInstance == null)
				{
					m_pInstance = new Facebook();
				}
				return m_pInstance;
			}
		}

		public string accessToken;

		/// <summary>Graph request: nobody is signed in, so the completion gets an error and no result.</summary>
		public void graphRequest(string path, HTTPVerb verb, Action<string, object> completionHandler)
		{
			graphRequest(path, verb, null, completionHandler);
		}

		/// <summary>Graph request: nobody is signed in, so the completion gets an error and no result.</summary>
		public void graphRequest(string path, HTTPVerb verb, Dictionary<string, object> parameters, Action<string, object> completionHandler)
		{
			FacebookManager.OnGraphRequestFailed();
			if (completionHandler != null)
			{
				completionHandler(FacebookManager.SIGNED_OUT, null);
			}
		}

		/// <summary>Posts an image: nobody is signed in, so the completion gets an error and no result.</summary>
		public void postImage(byte[] image, string message, Action<string, object> completionHandler)
		{
			if (completionHandler != null)
			{
				completionHandler(FacebookManager.SIGNED_OUT, null);
			}
		}
	}

	/// <summary>The Android session calls.</summary>
	public class FacebookAndroid
	{
		public static void init(bool printKeyHash)
		{
		}

		/// <summary>Never true: the user stays signed out.</summary>
		public static bool isSessionValid()
		{
			return false;
		}

		/// <summary>Login fails through FacebookManager.loginFailedEvent.</summary>
		public static void loginWithReadPermissions(string[] permissions)
		{
			FacebookManager.OnLoginFailed();
		}
	}

	/// <summary>The cross-platform session calls.</summary>
	public class FacebookCombo
	{
		public static void init()
		{
		}

		/// <summary>Never true: the user stays signed out.</summary>
		public static bool isSessionValid()
		{
			return false;
		}

		/// <summary>No session, no token.</summary>
		public static string getAccessToken()
		{
			return string.Empty;
		}

		/// <summary>No session, no permission.</summary>
		public static List<object> getSessionPermissions()
		{
			return new List<object>();
		}

		/// <summary>Login fails through FacebookManager.loginFailedEvent.</summary>
		public static void loginWithReadPermissions(string[] permissions)
		{
			FacebookManager.OnLoginFailed();
		}

		/// <summary>Fails through FacebookManager.reauthorizationFailedEvent.</summary>
		public static void reauthorizeWithReadPermissions(string[] permissions)
		{
			FacebookManager.OnReauthorizationFailed();
		}

		/// <summary>Fails through FacebookManager.reauthorizationFailedEvent.</summary>
		public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience defaultAudience)
		{
			FacebookManager.OnReauthorizationFailed();
		}

		public static void logout()
		{
		}

		/// <summary>Fails through FacebookManager.dialogFailedEvent.</summary>
		public static void showDialog(string dialogType, Dictionary<string, string> options)
		{
			FacebookManager.OnDialogFailed();
		}

		/// <summary>Fails through FacebookManager.shareDialogFailedEvent.</summary>
		public static void showFacebookShareDialog(Dictionary<string, object> parameters)
		{
			FacebookManager.OnShareDialogFailed();
		}
	}
}
