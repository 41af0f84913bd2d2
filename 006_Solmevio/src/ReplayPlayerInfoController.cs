/*
 * Shows one replay side's name, clan badge and remaining stealable resources. Unity's Update
 * drives it every frame while the replay is playing or finished. On the first of those frames it
 * loads player info once from the recording. After that it recomputes remaining nano and thorium
 * as the recorded maximum minus what the owning ReplayHudController reports stolen, and writes
 * bars, labels and sugar. Awake must have found that HUD panel before Update runs, and the virtual
 * getters let a subclass supply different player info or totals.
 */
using UnityEngine;

public class ReplayPlayerInfoController : AutoReferenceMonoBehaviour
{
	protected bool m_bInitialized;

	[SerializeField]
	protected UIDoubleSpriteText m_lblPlayerClanName;

	[SerializeField]
	protected UIDoubleSpriteText m_lblPlayerName;

	[SerializeField]
	protected SpriteText m_lblPlayerNanoAmount;

	[SerializeField]
	protected SpriteText m_lblPlayerThoriumAmount;

	[SerializeField]
	protected SpriteText m_lblSugar;

	[SerializeField]
	protected UIProgressBar m_PlayerNano;

	[SerializeField]
	protected UIProgressBar m_PlayerThorium;

	protected PlayerInfo m_pPlayerInfo;

	[SerializeField]
	protected SimpleSprite m_spritePlayerClanIcon;

	protected ReplayHudController m_pOwnerController;

	/// <summary>
	/// Reads trophies from m_pPlayerInfo, so the info must already be loaded; UpdateResources only
	/// calls this after UpdatePlayerInfoHud has initialised it.
	/// </summary>
	public void SetSugarResults()
	{
		if (this.m_lblSugar == null)
		{
			return;
		}
		int maxWinTrophy = BattleInspector.GetInstance().GetMaxWinTrophy();
		int maxLoseTrophy = BattleInspector.GetInstance().GetMaxLoseTrophy();
		int trophies = this.m_pPlayerInfo.GetTrophies();
		int minPlayerTrophies = BattleInspector.GetInstance().m_iMinPlayerTrophies;
		if (trophies - maxLoseTrophy < minPlayerTrophies)
		{
			maxLoseTrophy = minPlayerTrophies - trophies;
		}
		// Exact type test, not "is": this class shows the recording's enemy sugar, while any
		// subclass falls to the else branch and shows the player's sugar.
		if (base.GetType() == typeof(ReplayPlayerInfoController))
		{
			this.m_lblSugar.Text = UtilityScript.ThousandFormat(ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_iEnemySugar, true);
		}
		else
		{
			this.m_lblSugar.Text = UtilityScript.ThousandFormat(ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_iPlayerSugar, true);
		}
	}

	public void Awake()
	{
		this.m_pOwnerController = PanelControllerBase.GetPanel<ReplayHudController>();
	}

	public void Update()
	{
		// Before playback starts nothing is loaded or drawn; after it finishes the HUD keeps
		// refreshing from the final stolen totals.
		if (ReplaySystem.Instance.IsPlaying || ReplaySystem.Instance.IsFinished)
		{
			this.UpdatePlayerInfoHud();
		}
	}

	/// <summary>
	/// Default side is the defender, parsed from the recording's JSON into a new PlayerInfo on
	/// every call, so LoadPlayerInfo keeps the result.
	/// </summary>
	protected virtual PlayerInfo GetPlayerInfo()
	{
		PlayerInfo playerInfo = new PlayerInfo();
		playerInfo.FromJson(ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_sDefenderPlayerInfoJson);
		return playerInfo;
	}

	protected virtual int GetRemainingNano()
	{
		// Clamped at zero: with 5000 stealable and 5200 reported stolen this returns 0, not -200.
		return Mathf.Max(0, this.GetTotalNano() - this.m_pOwnerController.GetStolenResource(RESOURCE_TYPE.Nano));
	}

	protected virtual int GetRemainingThorium()
	{
		return Mathf.Max(0, this.GetTotalThorium() - this.m_pOwnerController.GetStolenResource(RESOURCE_TYPE.Thorium));
	}

	protected virtual int GetTotalNano()
	{
		return ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_iMaxStealableNano;
	}

	protected virtual int GetTotalThorium()
	{
		return ReplaySystem.Instance.ReplayPlayer.GetRecordingData().m_iMaxStealableThorium;
	}

	protected virtual void InitializePlayerInfo()
	{
		this.LoadPlayerInfo();
		// Set after loading, so UpdatePlayerInfoHud loads info only once per instance.
		this.m_bInitialized = true;
	}

	protected void LoadPlayerInfo()
	{
		this.m_pPlayerInfo = this.GetPlayerInfo();
		if (this.m_pPlayerInfo != null)
		{
			if (this.m_pPlayerInfo.HasClan())
			{
				this.m_spritePlayerClanIcon.gameObject.SetActive(true);
				this.m_lblPlayerClanName.gameObject.SetActive(true);
				this.m_lblPlayerName.Text = this.m_pPlayerInfo.GetName();
				// With a clan but no clan name, the badge and clan label stay active but keep
				// whatever texture and text they had.
				if (this.m_pPlayerInfo.GetClanName() != null)
				{
					this.SetPlayerClan(this.m_pPlayerInfo.GetClanName(), "Textures/GUI/ClanBadge/tex128/" + this.m_pPlayerInfo.GetClanLogoPath());
				}
			}
			else
			{
				this.m_spritePlayerClanIcon.gameObject.SetActive(false);
				this.m_lblPlayerClanName.gameObject.SetActive(false);
				this.m_lblPlayerName.Text = this.m_pPlayerInfo.GetName();
			}
		}
	}

	protected void SetPlayerClan(string sClanName, string sPath)
	{
		if (this.m_lblPlayerClanName != null)
		{
			this.m_lblPlayerClanName.Text = sClanName;
		}
		// Falls back from the requested badge to clan_icon01, and hides the icon only if neither
		// loads; the clan label is set either way.
		Texture2D texture2D = Resources.Load(sPath) as Texture2D;
		if (texture2D != null)
		{
			this.m_spritePlayerClanIcon.SetTexture(texture2D);
		}
		else
		{
			texture2D = (Resources.Load("Textures/GUI/ClanBadge/tex128/clan_icon01") as Texture2D);
			if (texture2D != null)
			{
				this.m_spritePlayerClanIcon.SetTexture(texture2D);
			}
			else
			{
				this.m_spritePlayerClanIcon.gameObject.SetActive(false);
			}
		}
	}

	protected virtual void UpdatePlayerInfoHud()
	{
		if (!this.m_bInitialized)
		{
			this.InitializePlayerInfo();
		}
		this.UpdateResources();
	}

	protected virtual void UpdateResources()
	{
		int totalThorium = this.GetTotalThorium();
		int totalNano = this.GetTotalNano();
		int remainingThorium = this.GetRemainingThorium();
		int remainingNano = this.GetRemainingNano();
		// A total of zero or less shows an empty bar instead of dividing; otherwise, for example,
		// 750 remaining of 3000 gives 0.25.
		if (totalThorium <= 0)
		{
			this.m_PlayerThorium.Value = 0f;
		}
		else
		{
			this.m_PlayerThorium.Value = (float)remainingThorium / Mathf.Max(1E-05f, (float)totalThorium);
		}
		if (totalNano <= 0)
		{
			this.m_PlayerNano.Value = 0f;
		}
		else
		{
			this.m_PlayerNano.Value = (float)remainingNano / Mathf.Max(1E-06f, (float)totalNano);
		}
		this.m_lblPlayerThoriumAmount.Text = UtilityScript.ThousandFormat((long)remainingThorium, false);
		this.m_lblPlayerNanoAmount.Text = UtilityScript.ThousandFormat((long)remainingNano, false);
		this.SetSugarResults();
	}
}
