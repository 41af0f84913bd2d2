/*
 * Menu shown while visiting another player's base, with that player's clan panel and controls to
 * step through clanmates. SetPlayerInfo fills the clan name, badge and visibility and hides the
 * member controls. When the server definitions enable it, it fetches the clan's members or reuses
 * the static cached list. Either path puts the cursor on the visited player and shows "current of
 * max". The next and previous buttons load the neighbouring clanmate. Escape returns home, and
 * Clear drops the cache.
 */
using System;
using UnityEngine;

public class VisitingMenu : BaseViewer
{
	protected void Update()
	{
		// Escape leaves only when the popup manager reports no popup in the way.
		if (Input.GetKeyDown(KeyCode.Escape) && UIPopupManager.GetInstance().IsFreePopup())
		{
			this.OnClickReturn();
		}
	}

	public override void SetPlayerInfo(PlayerInfo pPlayerInfo)
	{
		// Base handling runs first; a null player leaves all clan widgets as they were.
		base.SetPlayerInfo(pPlayerInfo);
		if (pPlayerInfo == null)
		{
			return;
		}
		this.SetClanVisible(pPlayerInfo.HasClan());
		this.SetClanName(pPlayerInfo.GetClanName());
		this.SetClanImage(pPlayerInfo.GetClanLogoPath());
		// Member controls stay hidden until UpdateVisitMembers confirms member data exists.
		this.SetVisitMembersVisible(false);
		if (WebServiceHandler.GetInstance().m_ServerDefs != null && WebServiceHandler.GetInstance().m_ServerDefs.IsNextClanMemberEnabled())
		{
			this.RequestClanMembers(pPlayerInfo);
		}
	}

	public void SetClanName(string sName)
	{
		if (this.m_labelClanName == null)
		{
			return;
		}
		this.m_labelClanName.Text = sName;
	}

	public void SetClanImage(string sPath)
	{
		if (this.m_imgClanImage == null)
		{
			return;
		}
		// Same fallback chain as the replay HUD: requested badge, then clan_icon01, else the image
		// is hidden.
		Texture2D texture2D = Resources.Load("Textures/GUI/ClanBadge/tex128/" + sPath) as Texture2D;
		if (texture2D != null)
		{
			this.m_imgClanImage.SetTexture(texture2D);
		}
		else
		{
			texture2D = (Resources.Load("Textures/GUI/ClanBadge/tex128/clan_icon01") as Texture2D);
			if (texture2D != null)
			{
				this.m_imgClanImage.SetTexture(texture2D);
			}
			else
			{
				this.m_imgClanImage.gameObject.SetActive(false);
			}
		}
	}

	public void SetClanVisible(bool bVisible)
	{
		if (this.m_pClanDialog == null)
		{
			return;
		}
		this.m_pClanDialog.SetActive(bVisible);
	}

	public void SetVisitMembersVisible(bool bVisible)
	{
		if (this.m_pVisitMembers != null)
		{
			this.m_pVisitMembers.gameObject.SetActive(bVisible);
		}
	}

	public void SetVisitMembersEnabled(bool bEnabled)
	{
		if (this.m_buttonVisitNext != null)
		{
			this.m_buttonVisitNext.SetControlEnabled(bEnabled);
		}
		if (this.m_buttonVisitPrev != null)
		{
			this.m_buttonVisitPrev.SetControlEnabled(bEnabled);
		}
	}

	protected void OnClickReturn()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		GameModeChanger.GetInstance().LoadMyBase();
	}

	protected void OnClickVisitNext()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		// Passing true moves the stored cursor before the load, so the cursor already points at
		// the member being visited.
		int playerIdNext = VisitingMenu.m_pClanData.GetPlayerIdNext(true);
		GameModeChanger.GetInstance().LoadVisitor(playerIdNext);
	}

	protected void OnClickVisitPrev()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
		int playerIdPrev = VisitingMenu.m_pClanData.GetPlayerIdPrev(true);
		GameModeChanger.GetInstance().LoadVisitor(playerIdPrev);
	}

	protected void RequestClanMembers(PlayerInfo pPlayerInfo)
	{
		// A visited player without a clan triggers no request, and the member controls stay
		// hidden.
		if (pPlayerInfo.HasClan())
		{
			int clanId = pPlayerInfo.GetClanId();
			// Member data is static, so it outlives scene reloads; the list is fetched again only
			// when the clan changes or no members have arrived yet.
			if (VisitingMenu.m_pClanData == null || VisitingMenu.m_pClanData.GetClanId() != clanId || !VisitingMenu.m_pClanData.HasData())
			{
				// New data is created before the request; only the reply for the data still held
				// fills it, so a reply after Clear or for another clan is dropped.
				VisitingMenuClanData pClanData = new VisitingMenuClanData(clanId);
				VisitingMenu.m_pClanData = pClanData;
				WebServiceHandler.GetInstance().RequestClanMembers(clanId, new WebServiceScript.ResultHandler(delegate(int passed, string act, string result, JsonObjectHelper resultJson)
				{
					if (VisitingMenu.m_pClanData == pClanData)
					{
						this.OnRequestClanMembers(passed, act, result, resultJson);
					}
				}));
			}
			else
			{
				// Cached path: no network call, only the cursor moves to the visited player.
				VisitingMenu.m_pClanData.SetPlayerIndex(pPlayerInfo.GetId());
				this.UpdateVisitMembers();
			}
		}
	}

	protected void OnRequestClanMembers(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// On failure the data stays empty, so HasData is false and the next SetPlayerInfo for this
		// clan requests again.
		if (passed == 0)
		{
			return;
		}
		VisitingMenu.m_pClanData.FromJsonObject(resultJson);
		// Positions the cursor on the player this menu is currently showing, which may differ from
		// the one that was visited when the request was sent.
		VisitingMenu.m_pClanData.SetPlayerIndex(this.m_pPlayerInfo.GetId());
		this.UpdateVisitMembers();
	}

	protected void UpdateVisitMembers()
	{
		if (VisitingMenu.m_pClanData.HasData())
		{
			this.SetVisitMembersVisible(true);
			int maxMembers = VisitingMenu.m_pClanData.GetMaxMembers();
			int currentIndex = VisitingMenu.m_pClanData.GetCurrentIndex();
			// With one member or none, the buttons are disabled but the count still shows; for
			// example, cursor 2 of 5 members shows 3 for <Current> and 5 for <Max>.
			if (maxMembers <= 1)
			{
				this.SetVisitMembersEnabled(false);
			}
			else
			{
				this.SetVisitMembersEnabled(true);
			}
			if (this.m_labelVisitMembers != null)
			{
				this.m_labelVisitMembers.Text = Lokaki.GetText(1417).Replace("<Current>", UtilityScript.ThousandFormat((long)(currentIndex + 1), false)).Replace("<Max>", UtilityScript.ThousandFormat((long)maxMembers, false));
			}
		}
	}

	public static void Clear()
	{
		// Dropping the cache makes the next SetPlayerInfo fetch the member list again.
		VisitingMenu.m_pClanData = null;
	}

	public override void FlurryEventClick(string sButtonType)
	{
	}

	[SerializeField]
	protected SpriteText m_labelClanName;

	[SerializeField]
	protected SimpleSprite m_imgClanImage;

	[SerializeField]
	protected GameObject m_pClanDialog;

	[SerializeField]
	protected GameObject m_pVisitMembers;

	[SerializeField]
	protected UIButton m_buttonVisitNext;

	[SerializeField]
	protected UIButton m_buttonVisitPrev;

	[SerializeField]
	protected SpriteText m_labelVisitMembers;

	/// <summary>
	/// Static, so every VisitingMenu shares it and it outlives the menu that created it.
	/// </summary>
	protected static VisitingMenuClanData m_pClanData;
}
