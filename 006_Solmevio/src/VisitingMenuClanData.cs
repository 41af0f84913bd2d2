/*
 * Holds one clan's member list for visiting, sorted by sugar from highest down, with a cursor
 * index into it. FromJsonObject parses the "result" string into PlayerData entries and sorts them.
 * SetPlayerIndex moves the cursor to a given id. Next and previous walk the list cyclically,
 * skipping the local player's own id, and move the cursor only when asked. ToJson returns an empty
 * string, so the data is only read in, never written back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class VisitingMenuClanData : IJsonObject
{
	public VisitingMenuClanData(int iClanId)
	{
		this.m_iClanId = iClanId;
	}

	public int GetPlayerIdNext(bool bStep = false)
	{
		int iIndex = this.m_iCurentIndex;
		int id;
		for (;;)
		{
			// Wraps forward; with 4 members, index 3 moves to 0, and the local player's own entry
			// is stepped over.
			iIndex = (iIndex + 1) % this.GetMaxMembers();
			id = this.m_vMembers[iIndex].GetId();
			if (id != Player.GetInstance().GetData().GetId())
			{
				break;
			}
		}
		if (bStep)
		{
			this.m_iCurentIndex = iIndex;
		}
		return id;
	}

	public int GetPlayerIdPrev(bool bStep = false)
	{
		int iIndex = this.m_iCurentIndex;
		int id;
		for (;;)
		{
			// Wraps backward; with 4 members, index 0 moves to 3.
			if (iIndex <= 0)
			{
				iIndex = this.GetMaxMembers() - 1;
			}
			else
			{
				iIndex--;
			}
			id = this.m_vMembers[iIndex].GetId();
			if (id != Player.GetInstance().GetData().GetId())
			{
				break;
			}
		}
		if (bStep)
		{
			this.m_iCurentIndex = iIndex;
		}
		return id;
	}

	public int GetCurrentIndex()
	{
		return this.m_iCurentIndex;
	}

	public int GetMaxMembers()
	{
		if (this.m_vMembers != null)
		{
			return this.m_vMembers.Length;
		}
		// Returns -1 rather than 0, so "no data yet" stays distinct from an empty member list.
		return -1;
	}

	public bool HasData()
	{
		return this.m_vMembers != null;
	}

	public void SetClanId(int iClanId)
	{
		this.m_iClanId = iClanId;
	}

	public int GetClanId()
	{
		return this.m_iClanId;
	}

	public string ToJson()
	{
		return string.Empty;
	}

	public void FromJson(string sJson)
	{
		this.FromJsonObject(new JsonObjectHelper(sJson));
	}

	public void FromJsonObject(JsonObjectHelper pData)
	{
		string jsonString = pData.GetString("result", null);
		List<VisitingMenuClanData.PlayerData> vMembers = new List<VisitingMenuClanData.PlayerData>(JsonObjectHelper.ParseJsonArray<VisitingMenuClanData.PlayerData>(jsonString));
		// Compares y against x, so higher sugar sorts first.
		vMembers.Sort(delegate(VisitingMenuClanData.PlayerData x, VisitingMenuClanData.PlayerData y)
		{
			int j = x.GetSugar();
			return y.GetSugar().CompareTo(j);
		});
		this.m_vMembers = vMembers.ToArray();
	}

	public void SetPlayerIndex(int iPlayerID)
	{
		// An id not in the list, or a null entry, leaves the cursor where it was, 0 on new data.
		for (int i = 0; i < this.m_vMembers.Length; i++)
		{
			if (this.m_vMembers[i] != null && this.m_vMembers[i].GetId() == iPlayerID)
			{
				this.m_iCurentIndex = i;
				break;
			}
		}
	}

	protected VisitingMenuClanData.PlayerData[] m_vMembers;

	protected int m_iClanId;

	protected int m_iCurentIndex;

	[DebuggerDisplay("Id = {m_iId}, Sugar = {m_iSugar}")]
	public class PlayerData : JsonObjectData
	{
		public override void FromJsonObject(JsonObjectHelper pData)
		{
			// A missing player_id gives -1; sugar comes from the nested "player" object's
			// "throphies" key and stays 0 when that object is absent.
			this.m_iId = pData.GetInt("player_id", -1);
			JsonObjectHelper jsonObjectHelper = new JsonObjectHelper(pData.GetHastable("player"));
			if (jsonObjectHelper.IsInitialized())
			{
				this.m_iSugar = jsonObjectHelper.GetInt("throphies", -1);
			}
		}

		public int GetId()
		{
			return this.m_iId;
		}

		public int GetSugar()
		{
			return this.m_iSugar;
		}

		protected int m_iId;

		protected int m_iSugar;
	}
}
