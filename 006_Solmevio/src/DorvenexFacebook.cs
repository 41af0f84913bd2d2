/*
 * Wraps the Prime31 Android Facebook plugin: login with email and birthday read permissions, plus
 * two graph requests whose results are only logged. OnGUI draws three buttons: login, friends with
 * installed and name fields, and the me profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;
using Prime31;

public class DorvenexFacebook
{
		private FacebookEventListener m_pListener;

		public static string screenshotFilename = "someScreenshot.png";

		private string _userId;
		private bool _canUserUseFacebookComposer;
		private bool _hasPublishPermission;
		private bool _hasPublishActions;

		// This method handles several different graph requests so we get an error and a result.
		void completionHandler(string error, object result)
		{
				System.Collections.Generic.Dictionary <string, object> dict = new Dictionary<string, object>() ;
				
				if (error != null)
				{
						Debug.LogError(error);
				}
				else
				{
						Utils.logObject(result);

						Debug.Log(""+result.ToString());


						Dictionary<string, object> dict2 = result.toDictionary();
						Hashtable ht = result as Hashtable;
						Debug.Log(ht.ToString()+" | "+ht.Keys.Count);
						foreach (System.Collections.DictionaryEntry entry in ht)
						{
								Debug.Log("KEY:" +entry.Key+" VALUE:"+ht[entry.Key]);
						}
						Debug.Log(dict2.ToString()+" | "+dict2.Keys.Count);
						foreach (KeyValuePair<string, object> entry in dict2)
						{
								Debug.Log("KEY:" +entry.Key+" VALUE:"+dict2[entry.Key]);
						}

						
				}
		}

		private void OnCheckFriendCompletion(string error, object result)
		{
				if (error != null)
						Debug.LogError(error);
				else
				{
						
						// The result is re-encoded to JSON so JsonObjectHelper can read its data
						// array. Only friends with installed set to true are logged.
						JsonObjectHelper jsonObj = new JsonObjectHelper(Json.encode(result));
						ArrayList allFriendList = jsonObj.ToArray("data");

						foreach (Hashtable buddy in allFriendList)
						{
								JsonObjectHelper friendObj = new JsonObjectHelper(buddy);
								if( friendObj.GetBool("installed",false) )
									Debug.Log("Name:"+friendObj.GetString("name",null)+ " id:"+friendObj.GetString("id",null) +" installed:"+friendObj.GetBool("installed",false)	);
						}

				}
		}

		public static void FacebookLogin()
		{
				// Init runs first. Login is requested only when there is no valid session.
				FacebookAndroid.init (true);
				if (!FacebookAndroid.isSessionValid ()) {
						FacebookAndroid.loginWithReadPermissions (new string [] {"email", "user_birthday"});
				}
		}

		// Use this for initialization
		void Start()
		{
                FacebookAndroid.init(true);
        }

		void Update()
		{
		}

		void OnGUI()
		{
				if (GUILayout.Button("Login"))
				{
						FacebookAndroid.loginWithReadPermissions(new string [] {"email", "user_birthday"});
				}

				if (GUILayout.Button("Request Friends (Dorvenex) "))
				{
						Dictionary<string, object> dic = new Dictionary<string, object>() ;
						// Requests only the installed and name fields. OnCheckFriendCompletion
						// reads these, plus id.
						dic.Add("fields","installed,name");
						Facebook.instance.graphRequest("me/friends", HTTPVerb.GET, dic , OnCheckFriendCompletion);
				}
				if (GUILayout.Button("ME"))
				{
						Facebook.instance.graphRequest ("me", HTTPVerb.GET, completionHandler);
				}
		}
}
