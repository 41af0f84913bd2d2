/*
 * Fills the inherited scroll list with one row per entry of a fixed table that pairs reward keys
 * with localized text ids. Start clears the list and the pool, then builds each row's text and
 * spawns a row. Enemy-type keys become troop rewards, and all other keys become oil and thorium
 * rewards with a medal. Rows alternate their background by list position.
 */
using System;
using Server;
using System.Collections.Generic;
using UnityEngine;

public class ClanLoserRewardInfoPopup : BaseInfoPopup
{
	/// <summary>
	/// The three enemy entries share text 1309, and its &lt;Unit&gt; placeholder is filled with
	/// each enemy's name.
	/// </summary>
	private readonly Dictionary<string, int> m_InfoItens = new Dictionary<string, int>
	{
		{"Sugar",  1304 },
		{"Victories",  1305 },
		{"Defense",  1306 },
		{"Attacks",  1307 },
		{"Top",  1308 },

		{EnemyType.ENEMY_BEETLE.ToString(),  1309 },
		{EnemyType.ENEMY_SPIDER.ToString(),  1309 },
		{EnemyType.ENEMY_TATU_BALL.ToString(),  1309 }
	};

	[SerializeField]
	ManagedSpawnPool m_poolRewardInfo;
	// Use this for initialization
	void Start ()
	{	
		if(m_poolRewardInfo != null)
		{
			if(m_scrollList != null)
			{
				m_scrollList.ClearList(false);
			}

			if(m_poolRewardInfo != null)
			{
				m_poolRewardInfo.Clear();
			}

			foreach(string sKey in m_InfoItens.Keys)
			{
				string sInfo = string.Empty;
				if(sKey == "Top")
				{
					// The "Top" text gets its <Value> placeholder replaced by the server's count
					// of top loser members rewarded.
					sInfo = (Lokaki.GetText(m_InfoItens[sKey]).Replace( "<Value>", WebServiceHandler.GetInstance().m_ServerDefs.GetWarTopLoserMembersRewarded().ToString() ));
				}
				else
				{
					sInfo = Lokaki.GetText(m_InfoItens[sKey]);
				}

				if(m_poolRewardInfo != null)
				{
					ClanLoserRewardsInfoItem pItem = m_poolRewardInfo.Spawn<ClanLoserRewardsInfoItem>();
					if(pItem == null)
					{
						continue;
					}

					if(Enum.IsDefined(typeof(EnemyType), sKey))
					{
						EnemyType pEnemy = (EnemyType) Enum.Parse(typeof(EnemyType), sKey);
						pItem.SetTroopType(pEnemy, GameDataReader.GetLoserEndWarRewards(sKey, 0));
						pItem.SetMedal("None");
						sInfo = sInfo.Replace( "<Unit>", DorvenexUtility.EnemyTypeToString(pEnemy));
					}
					else
					{
						// Reward column 1 fills the oil parameter and column 0 fills the thorium
						// parameter.
						pItem.SetResources(GameDataReader.GetLoserEndWarRewards(sKey, 1), GameDataReader.GetLoserEndWarRewards(sKey, 0));
						if(sKey != "Top")
						{
							pItem.SetMedal(sKey);
						}
						else
						{
							pItem.SetMedal("None");
						}
					}
					
					pItem.SetName(sInfo);
					// Count modulo 2 gives 0, 1, 0, … so neighbouring rows alternate background
					// states.
					pItem.SetBackgroundState(m_scrollList.Count % 2);
					m_scrollList.AddItem(pItem);
				}
			}
		}
	}
	
}
