// Stand-in for the Google Play Games plugin (`GooglePlayGames.PlayGamesPlatform`,
// `GooglePlayGames.OurUtils.PlayGamesHelperObject`). Sign-in is not here: activating changes nothing,
// the user stays signed out, and there is no helper object.
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform m_pInstance;

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (m_pInstance == null)
				{
					m_pInstance = new PlayGamesPlatform();
				}
				return m_pInstance;
			}
		}

		/// <summary>Makes the platform the social one: the engine's Social stays as it is (signed out).</summary>
		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		/// <summary>Nobody is signed in.</summary>
		public void SignOut()
		{
		}
	}
}

namespace GooglePlayGames.OurUtils
{
	/// <summary>The plugin's main-thread helper component (none exists here).</summary>
	public class PlayGamesHelperObject : MonoBehaviour
	{
		public static PlayGamesHelperObject Instance;
	}
}
