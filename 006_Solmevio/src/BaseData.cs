using System.Collections;

/// <summary>
/// A player's base as the server's base-data response gives it: the player id and the save blobs
/// under the keys the game pushes them with (player_save, hero_save, building_save, army_save,
/// research_save, task_list, defenders_save, clan_army_save, clan_defenders_save,
/// collectable_save). A key the response lacks reads as Defs.IGNORE_SERVER_SAVE.
/// </summary>
public class BaseData
{
	protected int		m_iPlayerId = -1;
	protected string	m_sPlayerSave;
	protected string	m_sHeroSave;
	protected string	m_sBuildsSave;
	protected string	m_sArmySave;
	protected string	m_sResearchSave;
	protected string	m_sTaskSave;
	protected string	m_sDefendersSave;
	protected string	m_sClanArmySave;
	protected string	m_sClanDefendersSave;
	protected string	m_sCollectableSave;

	#region Response

	/// <summary>
	/// Reads the saves of a base-data response's "result".
	/// </summary>
	public void ParseResponse(Hashtable pResult)
	{
		m_iPlayerId				= -1;
		if (pResult != null && pResult["player_id"] != null)
		{
			int.TryParse(pResult["player_id"].ToString(), out m_iPlayerId);
		}

		m_sPlayerSave			= GetSave(pResult, "player_save");
		m_sHeroSave				= GetSave(pResult, "hero_save");
		m_sBuildsSave			= GetSave(pResult, "building_save");
		m_sArmySave				= GetSave(pResult, "army_save");
		m_sResearchSave			= GetSave(pResult, "research_save");
		m_sTaskSave				= GetSave(pResult, "task_list");
		m_sDefendersSave		= GetSave(pResult, "defenders_save");
		m_sClanArmySave			= GetSave(pResult, "clan_army_save");
		m_sClanDefendersSave	= GetSave(pResult, "clan_defenders_save");
		m_sCollectableSave		= GetSave(pResult, "collectable_save");
	}

	protected static string GetSave(Hashtable pResult, string sKey)
	{
		if (pResult == null || pResult[sKey] == null)
		{
			return Defs.IGNORE_SERVER_SAVE;
		}
		return pResult[sKey].ToString();
	}

	/// <summary>
	/// A save the server marks with Defs.IGNORE_SERVER_SAVE (or lacks) is skipped: the player's
	/// signed local save of that slot is taken instead, when local sync is on and the slot holds
	/// one.
	/// </summary>
	public IEnumerator ValidateWithLocalSave()
	{
		ServerDefs pDefs = WebServiceHandler.GetInstance().m_ServerDefs;
		if (pDefs != null && pDefs.IsLocalSyncEnabled())
		{
			m_sPlayerSave	= TakeLocalIfIgnored(m_sPlayerSave, DorvenexGameSaver.PLAYER_DATA.Player);
			m_sHeroSave		= TakeLocalIfIgnored(m_sHeroSave, DorvenexGameSaver.PLAYER_DATA.Hero);
			m_sBuildsSave	= TakeLocalIfIgnored(m_sBuildsSave, DorvenexGameSaver.PLAYER_DATA.Builds);
			m_sArmySave		= TakeLocalIfIgnored(m_sArmySave, DorvenexGameSaver.PLAYER_DATA.Army);
			m_sResearchSave	= TakeLocalIfIgnored(m_sResearchSave, DorvenexGameSaver.PLAYER_DATA.Research);
			m_sTaskSave		= TakeLocalIfIgnored(m_sTaskSave, DorvenexGameSaver.PLAYER_DATA.Tasks);
		}
		yield break;
	}

	/// <summary>
	/// The local save of the slot when the server's is ignored and the local one is there and
	/// signed ("none" and "cheat" are LoadPlayerData's answers for missing and tampered).
	/// </summary>
	protected static string TakeLocalIfIgnored(string sServerSave, DorvenexGameSaver.PLAYER_DATA eSlot)
	{
		if (sServerSave != Defs.IGNORE_SERVER_SAVE)
		{
			return sServerSave;
		}

		string sLocal = DorvenexGameSaver.LoadPlayerData(eSlot);
		if (sLocal == "none" || sLocal == "cheat")
		{
			return sServerSave;
		}
		return sLocal;
	}

	#endregion

	#region Saves

	public int		PlayerId		{ get { return m_iPlayerId; } }
	public string	PlayerSave		{ get { return m_sPlayerSave; } }
	public string	HeroSave		{ get { return m_sHeroSave; } }
	public string	BuildsSave		{ get { return m_sBuildsSave; } }
	public string	ArmySave		{ get { return m_sArmySave; } }
	public string	ResearchSave	{ get { return m_sResearchSave; } }
	public string	TaskSave		{ get { return m_sTaskSave; } }
	public string	CollectableSave	{ get { return m_sCollectableSave; } }

	public string GetDefendersSave()
	{
		return m_sDefendersSave;
	}

	public string GetClanArmySave()
	{
		return m_sClanArmySave;
	}

	public string GetClanDefendersSave()
	{
		return m_sClanDefendersSave;
	}

	#endregion
}
