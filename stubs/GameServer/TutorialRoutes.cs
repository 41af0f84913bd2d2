// Stands in for the game's web service: the opponent of the base tutorial's first battle.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Routes
	{
		/// <summary>
		/// The opponent the base tutorial's find match asks for (FindMatchPopup.PrepareBattle(-100)).
		/// </summary>
		const int TUTORIAL_OPPONENT_REQUEST = -100;

		/// <summary>
		/// That opponent: player -991 (whose base GameModeChanger starts the battle's tutorial on), not
		/// one of the players, with the base a new player's tutorial leaves and a little of each
		/// resource to loot.
		/// </summary>
		static PlayerRecord TutorialOpponent()
		{
			PlayerRecord pOpponent = new PlayerRecord { m_iId = -991, m_sUid = string.Empty, m_sBuildingSave = ServerState.TUTORIAL_BASE };
			pOpponent.m_pInfo = new JsonObject
			{
				["name"] = "Player-991",
				["level"] = 1,
				["throphies"] = 0,
				["gold"] = 500,
				["elixir"] = 500,
				["clan_id"] = -1,
				["clan_name"] = string.Empty,
				["tutodata"] = ServerState.TUTORIAL_CLEAR,
			};
			return pOpponent;
		}
	}
}
