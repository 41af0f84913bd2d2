// Stand-in for the game's logging library `WW.debug`: a message with its category and priority,
// written to the console.
namespace WW
{
	public class debug
	{
		/// <summary>What a message is about.</summary>
		public enum cat
		{
			NONE,
			Default,
			LOG,
			Console,
			GENERAL,
			DATA,
			UI,
			Html,
			HTTP_COMM,
			Chat,
			CLAN,
			CLANCONTROLLER,
			FRIENDS,
			LEADERBOARD,
			Shopping,
			Tutorial,
			eEvent,
			Ultimate_Track,
			HAYDAY_GAME,
			DINGFEI
		}

		/// <summary>Writes "[category] message" to the console.</summary>
		public static void log(cat category, object message, int priority = 1)
		{
			UnityEngine.Debug.Log("[" + category + "] " + message);
		}
	}
}
