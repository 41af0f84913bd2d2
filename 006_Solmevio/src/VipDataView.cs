/*
 * Shows one VIP tier. SetVipData fills labels, icons and toggles from a VipData entry. Both
 * SetVipData and SetCashSource recompute the bonus-cash badge from the stored data and cash
 * amount, so they can be called in either order. The background sprite carries the row styling:
 * SetColumnIndex picks an alternating color, and SetCurrentRank lays a highlight over it or falls
 * back to the stored column color. ActiveParticle and AnimateBadge play one-off effects, and
 * GetAlignment, GetSize and gameObject let a UIContainer lay the view out by its background.
 */
using UnityEngine;


public class VipDataView : AutoReferenceMonoBehaviour, IContainerItem
{
	#region EXPOSED MEMEBERS
	[SerializeField] protected SpriteText				m_labelMinPurchase;
	[SerializeField] protected SpriteText				m_labelName;
	[SerializeField] protected SimpleSprite				m_spriteIcon;
	[SerializeField] protected SpriteText				m_labelBonusCash;
	[SerializeField] protected SpriteText				m_labelBuildReduction;
	[SerializeField] protected UISimpleSprite			m_spriteChatIcon;
	[SerializeField] protected UISimpleSprite			m_spriteClanIcon;
	[SerializeField] protected UISimpleSprite			m_spriteUnlockHero;
	[SerializeField] protected UISimpleSprite			m_spriteBonusWorker;
	[SerializeField] protected UISimpleSprite			m_spriteBarIndicator;
	[SerializeField] protected UISimpleSprite			m_spriteBackground;
	
	[SerializeField] protected ParticleSystem			m_pParticleReachMark;
	
	[Header("Bonus Cash Badge")]
	[SerializeField] protected UIContainer				m_pContainer;
	[SerializeField] protected SpriteText				m_labelBonusCashAmount;
	[SerializeField] protected GameObject				m_pVipBadgeBonusCash;
	#endregion
	#region MEMBERS
	
	
	protected Transform									m_tTitle;
	
	
	protected VipData									m_pVipData;
	protected int										m_iCashSource;
	protected int										m_iColumnIndex;
	#endregion
	
	
	
	
	
	
	
	#region CONSTANTS
	/// <summary>
	/// Alternating row backgrounds; SetColumnIndex takes the index modulo the array length, so
	/// index 3 uses the second entry.
	/// </summary>
	protected readonly Color[]							m_vColumnColors = new Color[2]
	{
		new RenrenorColor("ffffff28"),
		new RenrenorColor("ffffff00"),
	};
	
	/// <summary>
	/// Steady highlight for the current rank; m_cHighlightAnimation is where the animated highlight
	/// starts before it settles on this color.
	/// </summary>
	protected readonly Color							m_cHighlight = new RenrenorColor("ffb20028");
	protected readonly Color							m_cHighlightAnimation = new RenrenorColor("94ff0028");
	
	#endregion
	
	
	
	#region MONOBEHAVIOUR
	/// <summary>
	/// Hiding the particle here keeps a re-enabled view from resuming an old effect; only
	/// ActiveParticle shows it again.
	/// </summary>
	protected void OnDisable()
	{
		if(m_pParticleReachMark != null)
		{
			m_pParticleReachMark.gameObject.SetActive(false);
		}
	}
	#endregion
	
	#region PUBLIC METHODS
	
	#region GETTER/SETTER
	
	public void SetVipData(VipData pVipData)
	{
		m_pVipData = pVipData;
		// With null data only the purchase label, icon and bar indicator are reset; the other
		// labels and icons keep what earlier data set.
		if(pVipData != null)
		{
		SetMinPurchase(pVipData.GetMinPurchase());
		SetName(Lokaki.GetText(pVipData.GetLokakiName()));
		SetIcon(pVipData.GetRank());
		SetBonusCash(pVipData.GetCashBonusFactor());
		SetBuildReduction(pVipData.GetBuildTimeReduction());
		SetChatIcon(pVipData.HasChatIcon());
		SetClanIcon(pVipData.HasClanIcon());
		SetUnlockHero(pVipData.GetUnlockHero());
		SetBonusWorker(pVipData.GetWorkerEarn());
		SetBarIndicatorVisible(true);
		
		
		}
		else
		{
			SetMinPurchase(0f);
			// SetIcon hides the sprite whenever GetVipTexture returns null for the given rank.
			SetIcon(-1);
			SetBarIndicatorVisible(false);
		}
	
		// Runs in both branches so the badge follows the new data; with null data the bonus stays
		// 0 and the badge is hidden.
		UpdateCashBonusLabel();
	}
	public void SetCashSource(int iCashSource)
	{
		m_iCashSource = iCashSource;
		UpdateCashBonusLabel();
	}
	public VipData GetVipData()
	{
		return m_pVipData;
	}
	public void SetName(string sName)
	{
		if(m_labelName != null)
		{
			m_labelName.Text = sName;
		}
	}
	public void SetMinPurchase(float fMinPurchase)
	{
		if(m_labelMinPurchase != null)
		{
			m_labelMinPurchase.Text = DorvenexUtility.ToCurrencyFormat(fMinPurchase);
		}
	}
	public void SetIcon(int iVipRank)
	{
		if(m_spriteIcon != null)
		{
			Texture2D pTexture = DorvenexUtility.GetVipTexture(iVipRank, 1);
			m_spriteIcon.SetTexture(pTexture);
			if(pTexture == null)
			{
				m_spriteIcon.gameObject.SetActive(false);
			}
			else
			{
				m_spriteIcon.gameObject.SetActive(true);
			}
		}
	}
	public void SetBonusCash(float fBonusCash)
	{
		if(m_labelBonusCash != null)
		{
			// Zero or negative values hide the label; the "0%" format multiplies by 100 and
			// rounds, so 0.15 shows as 15%.
			if(fBonusCash > 0)
			{
				m_labelBonusCash.gameObject.SetActive(true);
				m_labelBonusCash.Text = fBonusCash.ToString("0%");
			}
			else
			{
				m_labelBonusCash.gameObject.SetActive(false);
			}
		}
	}
	public void SetBuildReduction(float fBuildReduction)
	{
		if(m_labelBuildReduction != null)
		{
			if(fBuildReduction > 0)
			{
				m_labelBuildReduction.gameObject.SetActive(true);
				m_labelBuildReduction.Text = fBuildReduction.ToString("0%");
			}
			else
			{
				m_labelBuildReduction.gameObject.SetActive(false);
			}
		}
	}
	public void SetChatIcon(bool bEnabled)
	{
		if(m_spriteChatIcon != null)
		{
			m_spriteChatIcon.gameObject.SetActive(bEnabled);
		}
	}
	public void SetClanIcon(bool bEnabled)
	{
		if(m_spriteClanIcon != null)
		{
			m_spriteClanIcon.gameObject.SetActive(bEnabled);
		}
	}
	public void SetUnlockHero(HeroType eHero)
	{
		if(m_spriteUnlockHero != null)
		{
			// Only presence matters here: any hero other than None shows the same sprite.
			if(eHero == HeroType.None)
			{
				m_spriteUnlockHero.gameObject.SetActive(false);
			}
			else
			{
				m_spriteUnlockHero.gameObject.SetActive(true);
			}
		}
	}
	public void SetBonusWorker(int iAmount)
	{
		if(m_spriteBonusWorker != null)
		{
			if(iAmount > 0)
			{
				m_spriteBonusWorker.gameObject.SetActive((true));
			}
			else
			{
				m_spriteBonusWorker.gameObject.SetActive(false);
			}
		}
	}
	public void SetBarIndicatorVisible(bool bVisible)
	{
		if(m_spriteBarIndicator != null)
		{
			m_spriteBarIndicator.gameObject.SetActive(bVisible);
		}
		
	}
	
	public void SetColumnIndex(int iIndex, bool bAnimate = false)
	{
		m_iColumnIndex = iIndex;
		
		if(m_spriteBackground != null)
		{
			Color pColor = m_vColumnColors[iIndex%m_vColumnColors.Length];
			
			if(bAnimate)
			{
				VelsaniaFade pFade = VelsaniaFade.Do(
					m_spriteBackground,
					EZAnimation.ANIM_MODE.To,
					pColor,
					EZAnimation.linear,
					0.5f);
			}
			else
			{
			
				m_spriteBackground.Color = pColor;
			}
		}
	}
	
	public void SetCurrentRank (bool bCurrent, bool bAnimate = false)
	{
		if(m_spriteBackground != null)
		{
			if(bCurrent)
			{
				if(bAnimate)
				{
					// The animated highlight snaps to m_cHighlightAnimation, runs a ping-pong
					// alpha fade based on the previous alpha, and after a delay of iFlashes
					// seconds fades to m_cHighlight over 0.25 s.
					float fAlpha = m_spriteBackground.Color.a;
					float iFlashes = 1;
					m_spriteBackground.Color = m_cHighlightAnimation;
					VelsaniaFade pFade = VelsaniaFade.DoAlpha(
						m_spriteBackground,
						EZAnimation.ANIM_MODE.By,
						fAlpha,
						0.5f,
						EZAnimation.linear, iFlashes*-0.5f
					);
					pFade.pingPong = true;
					pFade.pingPongAmount = 1;
					
					Scheduler.Execute(
						delegate()
						{
						
							VelsaniaFade pFadeFinal = VelsaniaFade.Do(
								m_spriteBackground,
								EZAnimation.ANIM_MODE.To,
								m_cHighlight,
								EZAnimation.linear,
								0.25f);
							
						}, iFlashes);
				}
				else
				{
					m_spriteBackground.Color = m_cHighlight;
				}
			}
			else
			{
				// Restores the alternating column color; if SetColumnIndex was never called,
				// m_iColumnIndex is 0 and the first color is used.
				SetColumnIndex(m_iColumnIndex, bAnimate);
			}
		}
		
	}
	#endregion
	
	
	protected void UpdateCashBonusLabel()
	{
		int iCashBonus = 0;
		if(m_labelBonusCashAmount != null)
		{
			if(m_pVipData != null)
			{
				// The bonus is the cash source times the factor, rounded: a source of 1000 with a
				// factor of 0.15 gives 150.
				iCashBonus = Mathf.RoundToInt(m_iCashSource * m_pVipData.GetCashBonusFactor());
			}
			m_labelBonusCashAmount.Text = UtilityScript.ThousandFormat(iCashBonus);
			
			// The label width changes with its text, so the container lays out its items again.
			if(m_pContainer != null)
			{
				m_pContainer.UpdatePosition();
			}
		}
		// If the amount label is missing, iCashBonus stays 0 and the badge is always hidden.
		if(m_pVipBadgeBonusCash != null)
		{
			if(iCashBonus > 0)
			{
				m_pVipBadgeBonusCash.SetActive(true);
			}
			else
			{
				m_pVipBadgeBonusCash.SetActive(false);
			}
		}
	}
	public void AnimateBadge()
	{
		if(m_pVipBadgeBonusCash != null && m_pVipBadgeBonusCash.activeSelf)
		{
			// Starting from a near-zero scale lets the bounce grow the badge to full size over 0.6
			// s; an inactive badge is left alone.
			m_pVipBadgeBonusCash.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
			AnimateScale.Do(
				m_pVipBadgeBonusCash,
				EZAnimation.ANIM_MODE.To,
				new Vector3(0.001f, 0.001f, 0.001f),
				new Vector3(1f, 1f, 1f),
				EZAnimation.bounceOut,
				0.6f);
		}
	}
	
	
	public void ActiveParticle(bool bAnimateIconBefore = false)
	{
		// With the flag, the icon grows to 1.2x over 0.2 s and the scheduled plain call starts the
		// particle at the peak. A second tween, delayed by 0.2 s, shrinks the icon back over 0.5
		// s.
		if(bAnimateIconBefore && (m_spriteIcon != null) && m_spriteIcon.gameObject.activeSelf)
		{
			VelsaniaAudioList.GetInstance().Play(VipPopup.AUDIO_RANK_UP);
			float fAnimationTimePart = 0.2f;
			float fAnimationTime = 0.5f;
			Vector3 vOriginal = m_spriteIcon.GetTransform().localScale;
			Vector3 vTarget = vOriginal*1.2f;
			AnimateScale.Do(m_spriteIcon.gameObject, EZAnimation.ANIM_MODE.By, vOriginal, vTarget, EZAnimation.quadraticOut, fAnimationTimePart); 
			
			Scheduler.Execute(delegate(){
				ActiveParticle();
			}, fAnimationTimePart);
			
			AnimateScale.Do(m_spriteIcon.gameObject, EZAnimation.ANIM_MODE.By, vTarget, vOriginal, EZAnimation.quadraticIn, fAnimationTime, fAnimationTimePart); 
			
		}
		else if(m_pParticleReachMark != null) 
		{
			// Clearing and toggling the object off and on restarts the particle system from the
			// beginning, even if it was already playing.
			m_pParticleReachMark.Clear();
			m_pParticleReachMark.gameObject.SetActive(false);
			m_pParticleReachMark.gameObject.SetActive(true);
		}
	}
	
	
	/// <summary>
	/// Layout queries are answered by the background sprite; without one the view reports centered
	/// alignment and zero size.
	/// </summary>
	public ContainerAlignment.Alignment_Type GetAlignment(int axis)
	{
		if (m_spriteBackground != null)
			return m_spriteBackground.GetAlignment(axis);
		return ContainerAlignment.Alignment_Type.Center;
	}
	public Vector3 GetSize()
	{
		if (m_spriteBackground != null)
			return m_spriteBackground.GetSize();
		return Vector3.zero;
	}
	#endregion
    #region PUBLIC INTERFACE PROPERTIES

    GameObject IContainerItem.gameObject
    {
        get { return this.gameObject; }
    }

    #endregion
}
