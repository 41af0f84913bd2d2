using UnityEngine;
using Enums.Extensions;

/// <summary>
/// The top bar of a base screen (the player's own base, ManagementMenu, or a visited one,
/// VisitingMenu): the player's name and sugar, the thorium and nano counters with their storage
/// bars, and the mini chat at the bottom that shows the latest lines of the current channel and
/// opens the chat popup when tapped or dragged up.
/// The counters roll to a new value (SetCurrentThorium with bAnimate, AddCurrentThorium) over
/// RESOURCE_ROLL_DURATION seconds.
/// </summary>
public class BaseViewer : PanelControllerBase, IChatEventReceiver
{
	#region Members

	protected const float RESOURCE_ROLL_DURATION = 0.5f;
	protected const float MINI_CHAT_ANIM_DURATION = 0.3f;
	protected const int MINI_CHAT_LINES = 3;

	[Header("BaseViewer")]
	[SerializeField] protected SpriteText m_labelPlayerName;
	[SerializeField] protected SpriteText m_labelPlayerSugar;

	[SerializeField] protected SpriteText m_labelCurrentThorium;
	[SerializeField] protected SpriteText m_labelMaxThorium;
	[SerializeField] protected UIProgressBar m_barThorium;
	[SerializeField] protected SpriteRoot m_spriteIconThorium;

	[SerializeField] protected SpriteText m_labelCurrentNano;
	[SerializeField] protected SpriteText m_labelMaxNano;
	[SerializeField] protected UIProgressBar m_barNano;
	[SerializeField] protected SpriteRoot m_spriteIconNano;

	[SerializeField] protected GameObject m_pMiniChat;
	[SerializeField] protected SpriteText m_labelMiniChat;
	[SerializeField] protected AutoSpriteControlBase m_spriteMiniChatInput;

	/// <summary>
	/// How far the things above the mini chat move when the chat is minimized.
	/// </summary>
	[SerializeField] protected Vector3 m_vMinimizedChatOffset;

	protected PlayerInfo m_pPlayerInfo;

	protected Vector3? m_vMiniChatStartPosition;
	protected UIDragInputChat m_pDragInputChat;

	protected ResourceCounter m_stThorium;
	protected ResourceCounter m_stNano;

	/// <summary>
	/// A counter shown on the bar: it rolls from the shown value to the target.
	/// </summary>
	protected struct ResourceCounter
	{
		public int m_iTarget;
		public float m_fShown;
		public float m_fRollFrom;
		public float m_fRollStart;
		public bool m_bRolling;
		public int m_iMax;
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

		if (m_pMiniChat != null)
		{
			m_vMiniChatStartPosition = m_pMiniChat.transform.localPosition;
		}

		if (m_spriteMiniChatInput != null)
		{
			m_pDragInputChat = new UIDragInputChat(m_spriteMiniChatInput);
			m_spriteMiniChatInput.AddInputDelegate(OnInputMiniChat);
		}
	}

	protected override void Start()
	{
		base.Start();

		UpdateMiniChatVisibleState();
		UpdateMiniChat();
	}

	/// <summary>
	/// Rolls the resource counters.
	/// </summary>
	protected virtual void LateUpdate()
	{
		if (m_stThorium.m_bRolling)
		{
			StepCounter(ref m_stThorium, m_labelCurrentThorium, m_barThorium);
		}
		if (m_stNano.m_bRolling)
		{
			StepCounter(ref m_stNano, m_labelCurrentNano, m_barNano);
		}
	}

	#endregion

	#region Player info

	/// <summary>
	/// Shows the player's name, sugar and resources (the visited player's in a visit).
	/// </summary>
	public virtual void SetPlayerInfo(PlayerInfo pPlayerInfo)
	{
		m_pPlayerInfo = pPlayerInfo;
		if (pPlayerInfo == null)
		{
			return;
		}

		SetPlayerName(pPlayerInfo.GetName());
		SetPlayerSugar(pPlayerInfo.GetTrophies());
		SetMaxThorium(pPlayerInfo.GetMaximumThorium());
		SetMaxNano(pPlayerInfo.GetMaximumNano());
		SetCurrentThorium(pPlayerInfo.GetThorium(), false);
		SetCurrentNano(pPlayerInfo.GetNano(), false);
	}

	public void SetPlayerName(string sName)
	{
		if (m_labelPlayerName != null)
		{
			m_labelPlayerName.Text = sName ?? string.Empty;
		}
	}

	public void SetPlayerSugar(int iSugar)
	{
		if (m_labelPlayerSugar != null)
		{
			m_labelPlayerSugar.Text = UtilityScript.ThousandFormat(iSugar);
		}
	}

	/// <summary>
	/// The button taps of the screen, for the analytics.
	/// </summary>
	public virtual void FlurryEventClick(string sButtonType)
	{
		EventsHelper.OnUITapped(GetType().Name, sButtonType);
	}

	#endregion

	#region Resources

	public void SetCurrentThorium(int iAmount, bool bAnimate)
	{
		SetCounter(ref m_stThorium, iAmount, bAnimate, m_labelCurrentThorium, m_barThorium);
	}

	public void SetCurrentNano(int iAmount, bool bAnimate)
	{
		SetCounter(ref m_stNano, iAmount, bAnimate, m_labelCurrentNano, m_barNano);
	}

	/// <summary>
	/// Adds to the shown thorium (collected resources reaching the bar).
	/// </summary>
	public void AddCurrentThorium(int iAmount, bool bAnimate)
	{
		SetCurrentThorium(m_stThorium.m_iTarget + iAmount, bAnimate);
	}

	public void AddCurrentNano(int iAmount, bool bAnimate)
	{
		SetCurrentNano(m_stNano.m_iTarget + iAmount, bAnimate);
	}

	public void SetMaxThorium(int iMax)
	{
		SetCounterMax(ref m_stThorium, iMax, m_labelMaxThorium, m_barThorium);
	}

	public void SetMaxNano(int iMax)
	{
		SetCounterMax(ref m_stNano, iMax, m_labelMaxNano, m_barNano);
	}

	/// <summary>
	/// The thorium icon of the bar (where collected thorium flies to).
	/// </summary>
	public SpriteRoot GetIconThorium()
	{
		return m_spriteIconThorium;
	}

	public SpriteRoot GetIconNano()
	{
		return m_spriteIconNano;
	}

	protected void SetCounter(ref ResourceCounter stCounter, int iAmount, bool bAnimate, SpriteText pLabel, UIProgressBar pBar)
	{
		stCounter.m_iTarget = iAmount;

		if (bAnimate && Application.isPlaying)
		{
			stCounter.m_fRollFrom = stCounter.m_fShown;
			stCounter.m_fRollStart = Time.realtimeSinceStartup;
			stCounter.m_bRolling = true;
		}
		else
		{
			stCounter.m_fShown = iAmount;
			stCounter.m_bRolling = false;
			ShowCounter(ref stCounter, pLabel, pBar);
		}
	}

	protected void SetCounterMax(ref ResourceCounter stCounter, int iMax, SpriteText pLabel, UIProgressBar pBar)
	{
		stCounter.m_iMax = iMax;
		if (pLabel != null)
		{
			pLabel.Text = UtilityScript.ThousandFormat(iMax);
		}
		ShowCounter(ref stCounter, null, pBar);
	}

	protected void StepCounter(ref ResourceCounter stCounter, SpriteText pLabel, UIProgressBar pBar)
	{
		float fProgress = Mathf.Clamp01((Time.realtimeSinceStartup - stCounter.m_fRollStart) / RESOURCE_ROLL_DURATION);
		stCounter.m_fShown = Mathf.Lerp(stCounter.m_fRollFrom, stCounter.m_iTarget, fProgress);
		if (fProgress >= 1f)
		{
			stCounter.m_fShown = stCounter.m_iTarget;
			stCounter.m_bRolling = false;
		}
		ShowCounter(ref stCounter, pLabel, pBar);
	}

	protected void ShowCounter(ref ResourceCounter stCounter, SpriteText pLabel, UIProgressBar pBar)
	{
		int iShown = Mathf.RoundToInt(stCounter.m_fShown);
		if (pLabel != null)
		{
			pLabel.Text = UtilityScript.ThousandFormat(iShown);
		}
		if (pBar != null)
		{
			pBar.Value = stCounter.m_iMax > 0 ? Mathf.Clamp01((float)iShown / (float)stCounter.m_iMax) : 0f;
		}
	}

	#endregion

	#region Mini chat

	/// <summary>
	/// Opens the chat popup; bIgnoreAnim opens it without its slide, for a drag to move it.
	/// Null while the chat is off.
	/// </summary>
	public ChatPopup OpenChat(bool bIgnoreAnim)
	{
		if (!InGameChat.IsEnabled())
		{
			return null;
		}

		ChatPopup pPopup = UIPopupManager.GetPopup<ChatPopup>();
		if (pPopup != null && !pPopup.IsOpen())
		{
			pPopup.Open(bIgnoreAnim);
		}
		return pPopup;
	}

	/// <summary>
	/// Shows the mini chat when the chat is on and a channel of it is enabled in the settings.
	/// </summary>
	public void UpdateMiniChatVisibleState()
	{
		bool bVisible = InGameChat.IsEnabled() &&
			(DorvenexGameSaver.IsGlobalChatEnabled() || DorvenexGameSaver.IsRegionalChatEnabled() || DorvenexGameSaver.IsClanChatEnabled());
		SetMiniChatVisible(bVisible);
	}

	public virtual void SetMiniChatVisible(bool bVisible, bool bIgnoreAnim = false)
	{
		if (m_pMiniChat == null)
		{
			return;
		}

		Vector3 vStart = GetMiniChatStartPosition();
		Vector3 vHidden = vStart - new Vector3(0f, 2f * Mathf.Abs(m_vMinimizedChatOffset.y) + 1f, 0f);

		if (bVisible)
		{
			m_pMiniChat.SetActive(true);
			UpdateMiniChat();
		}

		if (bIgnoreAnim)
		{
			m_pMiniChat.transform.localPosition = bVisible ? vStart : vHidden;
			m_pMiniChat.SetActive(bVisible);
		}
		else if (bVisible)
		{
			AnimatePosition.Do(m_pMiniChat, EZAnimation.ANIM_MODE.To, vStart, new EZAnimation.Interpolator(EZAnimation.quadraticOut), MINI_CHAT_ANIM_DURATION, 0f);
		}
		else
		{
			AnimatePosition.Do(m_pMiniChat, EZAnimation.ANIM_MODE.To, vHidden, new EZAnimation.Interpolator(EZAnimation.quadraticIn), MINI_CHAT_ANIM_DURATION, 0f, null, OnMiniChatHidden);
		}
	}

	protected void OnMiniChatHidden(EZAnimation pAnim)
	{
		if (m_pMiniChat != null)
		{
			m_pMiniChat.SetActive(false);
		}
	}

	/// <summary>
	/// Where the mini chat sits when it shows (its place in the screen's layout).
	/// </summary>
	public Vector3 GetMiniChatStartPosition()
	{
		if (!m_vMiniChatStartPosition.HasValue && m_pMiniChat != null)
		{
			m_vMiniChatStartPosition = m_pMiniChat.transform.localPosition;
		}
		return m_vMiniChatStartPosition.HasValue ? m_vMiniChatStartPosition.Value : Vector3.zero;
	}

	/// <summary>
	/// The latest lines of the current channel (only the last one while minimized).
	/// </summary>
	protected void UpdateMiniChat()
	{
		if (m_labelMiniChat == null || !ChatController.HasInstance() || !InGameChat.HasInstance())
		{
			return;
		}

		int iLines = DorvenexGameSaver.IsChatMinimize() ? 1 : MINI_CHAT_LINES;
		ChatController.ChatItem[] vItems = ChatController.GetInstance().GetChatItemsRecent(InGameChat.GetInstance().CurrentChannel, iLines);

		string sText = string.Empty;
		// Recent first: the newest line goes at the bottom.
		for (int i = vItems.Length - 1; i >= 0; --i)
		{
			if (sText.Length > 0)
			{
				sText += "\n";
			}
			sText += vItems[i].GetMessage();
		}
		m_labelMiniChat.Text = sText;
	}

	protected void OnInputMiniChat(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			FlurryEventClick("Chat");
			OpenChat(false);
		}
	}

	public void OnChatItemAdded(ChatController.ChatItem pChatItem)
	{
		if (pChatItem != null && InGameChat.HasInstance() && pChatItem.GetChatType().Has(InGameChat.GetInstance().CurrentChannel))
		{
			UpdateMiniChat();
		}
	}

	#endregion
}
