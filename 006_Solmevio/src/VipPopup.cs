/*
 * Shows the player's VIP progress as a bar with one marker view per tier and as a table with one
 * column per tier. Both are built once by cloning sample views and refreshed on every wake.
 * SetSpentAmount moves the spent marker and the fill; when asked to animate, it tweens the value
 * through VipAnimatorProgressBar, whose setter calls SetSpentAmount again at each step.
 * AnimateVipProgress records start and final ranks and spendings for StartVipAnimation, which runs
 * right away or from AfterWake. While m_bAnimatingVipRankUp is set, each rank crossed fires that
 * tier's particle, reaching the final rank moves the table highlight, and OnEndVipAnimation clears
 * the flag when the tween ends.
 */
using System;


using UnityEngine;


/// <summary>
/// Represents the popop for Vip information.
/// </summary>
public class VipPopup : DorvenexPopupBase
{
	#region EXPOSED MEMBERS
	
	/// <summary>
	/// Inset on each side of the bar: GetBarPosition shrinks the usable width by twice this, and
	/// SetSpentAmount keeps the fill inside the same margins.
	/// </summary>
	protected const float PROGRESS_BORDER = 7;
	
	public const string AUDIO_RANK_UP = "Skill_Full";
	
	[SerializeField] protected UIProgressBar			m_barFillVip;
	[SerializeField] protected VipDataView				m_pSampleVipDataViewProgress;
	[SerializeField] protected UISimpleSprite			m_spritePlayerSpent;
	[SerializeField] protected ParticleSystem			m_pParticleProgress;
	

	[SerializeField] protected VipDataView				m_pSampleVipDataViewColumn;
	[SerializeField] protected UIContainer				m_pContainerColumn;
	[SerializeField] protected SpriteText				m_labelRowWorker;
	[SerializeField] protected SpriteText				m_labelRowHero;
	
	#endregion
	
	
	
	#region MEMBERS
	
	protected VipDataView[]								m_vVipDataViewProgress;
	protected VipDataView[]								m_vVipDataViewTable;
	/// <summary>
	/// Filled lazily by GetSortedVipData, in ascending order of minimum purchase.
	/// </summary>
	protected VipData[]									m_vSortedVipData;
	protected float										m_fSpentValue;
	
	
	// Animation:
	protected bool										m_bAnimatingVipRankUp;
	protected int										m_iAnimationVipRankStart;
	protected int										m_iAnimationVipRankFinal;
	protected float										m_fAnimationSpendingStart;
	protected float										m_fAnimationSpendingFinal;
	
	#endregion
	
	
	
	#region INTERNALS
	
	/// <summary>
	/// Lets AnimateFloatValue tween the spent amount; each set takes the non-animated path of
	/// SetSpentAmount, which is where rank crossings are detected.
	/// </summary>
	protected class VipAnimatorProgressBar: IFloatValue
	{
		public VipPopup	m_pPopup;
		public float Value { 
			get {
				return m_pPopup.m_fSpentValue;
			} 
			set {
				m_pPopup.SetSpentAmount(value);
			} 
		}
	}

	#endregion
	
	#region MONOBEHAVIOUR
	
	protected void Start()
	{
		// Puts the marker and fill at zero before any wake sets the real value.
		SetSpentAmount(0f);
	}
	
	#endregion
	
	#region OVERRIDE
	protected override void  DoShowAnimation ()
	{
		DoShowAnimationTranslate();
	}

	protected override void  DoHideAnimation ()
	{
		DoHideAnimationTranslate();
	}
	
	protected override void OnWake()
	{
		base.OnWake();
		UpdateVipInfoProgress();
		UpdateVipInfoTable();
		if(m_bAnimatingVipRankUp)
		{
			// When awking, reset back to the start animation
			m_bAnimatingVipRankUp = false;
			// The flag is cleared so these instant resets fire no rank-up particles or final-rank
			// highlight, then set again so AfterWake starts the animation.
			SetSpentAmount(m_fAnimationSpendingStart);
			SetTableVipRank(m_iAnimationVipRankStart);
			m_bAnimatingVipRankUp = true;
		}
		else if(m_pParticleProgress != null)
		{
			m_pParticleProgress.gameObject.SetActive(false);
		}
	}
	
	protected override void AfterWake()
	{
		base.AfterWake();
		if(m_bAnimatingVipRankUp)
		{
			StartVipAnimation();
		}
		else if(Player.GetInstance().GetData() != null)
		{
			// Otherwise the bar animates from its current value to the player's spending over 0.5
			// s.
			float fPlayerSpending = Player.GetInstance().GetData().GetSpendings();
			SetSpentAmount(fPlayerSpending, true);
		}
	}
	
	protected override void OnClose()
	{
		base.OnClose();
	}
	
	
	protected override void OnSleep()
	{
		base.OnSleep();
	}
	
	
	#endregion
	
	#region EVENTS
	
	protected void OnClickGoShop ()
	{
		VelsaniaAudioList.GetInstance().Play("Click_Positive");
        CloseAndDoSomething(delegate() {
            ShoppingPopup pPopup = UIPopupManager.GetPopup<ShoppingPopup>(false);
            if (null != pPopup) {
                pPopup.Open(SHOPPING_SECTION.Bank);
            }
		});
	}
	
	#endregion
	
	
	
	#region PUBLIC METHODS
		
	#region PROGRESS-INFO	
	/// <summary>
	/// Updates the info row that displays the small icon of the bonus VIP status.
	/// </summary>
	[ContextMenu("UpdateVipInfoProgress")]
	public void UpdateVipInfoProgress ()
	{
		if(m_pSampleVipDataViewProgress == null)
		{
			return;
		}
		if(m_barFillVip == null)
		{
			return;
		}
		
		m_pSampleVipDataViewProgress.gameObject.SetActive(false);
		// Views are cloned only once; later calls just reassign data and positions.
		if(m_vVipDataViewProgress == null)
		{
			int iVipDataCount = GameDataReader.GetVipDataCount();
			
			// One additional sample for the "original rank"
			iVipDataCount += 1;
			m_vVipDataViewProgress = new VipDataView[iVipDataCount];
			for(int i = 0; i < m_vVipDataViewProgress.Length; ++i)
			{
				GameObject pClonedObject = (GameObject)Instantiate(m_pSampleVipDataViewProgress.gameObject);
				VipDataView pDataView = pClonedObject.GetComponent<VipDataView>();
				m_vVipDataViewProgress[i] = pDataView;
				pDataView.gameObject.SetActive(true);
			}
		}
		
		
		
		if(m_vVipDataViewProgress != null)
		{
			for(int i = 0; i < m_vVipDataViewProgress.Length; ++i)
			{
				VipDataView pDataView = m_vVipDataViewProgress[i];
				
				if(pDataView != null)
				{
					// Index i runs from 0 to the tier count, one more than the table uses;
					// SetSpentAmount indexes this array by rank value.
					VipData pVipData = GameDataReader.GetVipDataSum(1, i);
					pDataView.SetVipData(pVipData);
					
					float fBarPosition = 0f;
					if(pVipData != null)
					{
						fBarPosition = pVipData.GetBarPosition();
					}
					
					Transform pParentTransform = pDataView.transform;
					// Reparented under the bar's parent so that localPosition is in the same space
					// as the bar.
					pParentTransform.parent = m_barFillVip.GetTransform().parent;
					pDataView.transform.localPosition = GetBarPosition(fBarPosition);;
				}
			}
		}
	}
	
	public Vector3 GetBarPosition (float fProgress)
	{
		Vector3 vPosition = Vector3.zero;
		if(m_barFillVip != null)
		{
			// For a bar 200 wide the usable width is 186: progress 0 gives x -93, 0.5 gives 0 and
			// 1 gives 93, centered on the bar's origin.
			Vector3 vSize = m_barFillVip.GetSize();
			vSize.x -= PROGRESS_BORDER*2;
			
			vPosition.x = Mathf.Lerp(0, vSize.x, fProgress) - vSize.x*0.5f;
		}
		return vPosition;
	}
	
	public float GetSpentProgress (float fSpentValue)
	{
		float fProgress = 0f;
		VipData[] vSortedVipData = GetSortedVipData();
		if(vSortedVipData != null)
		{
			float fFromProgress = 0f;
			float fFromSpent = 0f;
			
			float fToProgress = 1f;
			float fToSpent = 0f;
			
			
			// Find next close grade:
			for(int i = 0; i < vSortedVipData.Length; ++i)
			{
				VipData pData = vSortedVipData[i];
				float fMinPurchase = pData.GetMinPurchase();
				
				if(fSpentValue < fMinPurchase)
				{
					fToProgress = pData.GetBarPosition();
					fToSpent = fMinPurchase;
					break;
				}
				else
				{
					fFromProgress = pData.GetBarPosition();
					fFromSpent = fMinPurchase;
				}
			}
			
			
			
			// Example: tiers at 100 and 500 with bar positions 0.25 and 0.6 and a spending of 300
			// give (300-100)/400 = 0.5, so progress is 0.425.
			float fAnimationProgress = (fSpentValue - fFromSpent) / (fToSpent - fFromSpent);
			fProgress = Mathf.Lerp(fFromProgress, fToProgress, fAnimationProgress);
		}
		return fProgress;
	}
	
	public void SetSpentAmount ( float fSpentValue, bool bAnimate = false)
	{
		if(bAnimate)
		{
			VipAnimatorProgressBar pAnimator = new VipAnimatorProgressBar();
			pAnimator.m_pPopup = this;
			float fAnimationTime = 0.5f;
			// A rank-up runs for 2 s instead of 0.5 s; OnEndVipAnimation is called when the tween
			// ends in either case.
			if(m_bAnimatingVipRankUp)
			{
				fAnimationTime = 2f;
			}
			AnimateFloatValue.Do(
				pAnimator,
				EZAnimation.ANIM_MODE.To,
				fSpentValue, 
				EZAnimation.quadraticInOut, 
				fAnimationTime, 
				0,
				null,
				OnEndVipAnimation);
		}
		else
		{
			if(m_bAnimatingVipRankUp)
			{
				// Compares the rank of the previous value, still held in m_fSpentValue, with the
				// new one, so this must run before the assignment below.
				int iVipRankOld = DorvenexUtility.GetVipRankForSpendAmount(m_fSpentValue);
				int iVipRankNow = DorvenexUtility.GetVipRankForSpendAmount(fSpentValue);
				if(iVipRankOld != iVipRankNow)
				{
					int iIndex = iVipRankNow;
					if(iIndex >= 0 && iIndex < m_vVipDataViewProgress.Length)
					{
						if(m_vVipDataViewProgress[iIndex] != null)
						{
							m_vVipDataViewProgress[iIndex].ActiveParticle(true);
						}
					}
					if(iVipRankNow == m_iAnimationVipRankFinal)
					{
						// reached last VIP rank
						SetTableVipRank(m_iAnimationVipRankFinal, true);
					}
				}
			}
			m_fSpentValue = fSpentValue;
			
			if(m_barFillVip != null)
			{
				float fProgress = GetSpentProgress(fSpentValue);
				if(m_spritePlayerSpent != null)
				{
					m_spritePlayerSpent.GetTransform().localPosition = GetBarPosition(fProgress);;
					if(m_spritePlayerSpent.spriteText != null)
					{
						string sSpendingText = DorvenexUtility.ToCurrencyFormat(fSpentValue);
						m_spritePlayerSpent.spriteText.Text = sSpendingText;
						Vector3 vSpriteSize = m_spritePlayerSpent.spriteText.GetSize();
						// The marker keeps its own height but takes the text width plus 10.
						vSpriteSize.y = m_spritePlayerSpent.GetSize().y;
						vSpriteSize.x += 10;
						
						m_spritePlayerSpent.SetSize(vSpriteSize);
					}
				}
				
				// The fill is squeezed inside the border margins: with a 200-wide bar the boundary
				// is 0.035, so progress 0 fills 0.035 and progress 1 fills 0.965.
				float fMoveBoundary = PROGRESS_BORDER / m_barFillVip.GetSize().x;
				float fProgressValue = Mathf.Lerp(0f + fMoveBoundary, 1f - fMoveBoundary, fProgress);
				m_barFillVip.Value = fProgressValue;
			}
		}
		
	}
	#endregion
	
	#region TABLE-INFO
	
	/// <summary>
	/// Updates the info table that lists the bonus VIP status.
	/// </summary>
	[ContextMenu("UpdateVipInfoTable")]
	public void UpdateVipInfoTable ()
	{
		if((m_pContainerColumn == null) || (m_pSampleVipDataViewColumn == null))
		{
			return;
		}
		
		if(m_vVipDataViewTable == null)
		{
			m_pSampleVipDataViewColumn.gameObject.SetActive(false);
			int iVipDataCount = GameDataReader.GetVipDataCount();
			
			m_vVipDataViewTable = new VipDataView[iVipDataCount];
			for(int i = 0; i < m_vVipDataViewTable.Length; ++i)
			{
				GameObject pClonedObject = (GameObject)Instantiate(m_pSampleVipDataViewColumn.gameObject);
				VipDataView pDataView = pClonedObject.GetComponent<VipDataView>();
				pDataView.gameObject.SetActive(true);
				// The container owns the layout of the cloned columns, using their IContainerItem
				// size and alignment.
				m_pContainerColumn.AddItem(pDataView);
				
				pDataView.transform.localPosition = Vector3.zero;
				m_vVipDataViewTable[i] = pDataView;
			}
			
			// The entry looked up with the tier count supplies the hero name for the hero row; the
			// worker row uses Defs.MAX_WORKER.
			VipData pVipDataMax = GameDataReader.GetVipDataSum(1, iVipDataCount);
			if(pVipDataMax != null)
			{
				if(m_labelRowWorker != null)
				{
					m_labelRowWorker.Text = Lokaki.GetText(m_labelRowWorker.lokakiTextId).Replace("<MaxWorker>", UtilityScript.ThousandFormat(Defs.MAX_WORKER));
				}
				if(m_labelRowHero != null)
				{
					m_labelRowHero.Text = Lokaki.GetText(m_labelRowHero.lokakiTextId)
						.Replace("<HeroName>", DorvenexUtility.HeroTypeToString(pVipDataMax.GetUnlockHero()));
				}
			}
			
			m_pContainerColumn.UpdatePosition();
		}
		
		
	if(m_vVipDataViewTable != null)
		{
			int iVipRank = -1;
			if(Player.GetInstance().GetData() != null)
			{
				iVipRank = Player.GetInstance().GetData().GetVipRank();
			}
			
			for(int i = 0; i < m_vVipDataViewTable.Length; ++i)
			{
				// Columns use indices 1 to the tier count, skipping the 0 index that the progress
				// row uses.
				VipData pVipData = GameDataReader.GetVipDataSum(1, i+1);
				VipDataView pDataView = m_vVipDataViewTable[i];
				
				// SetColumnIndex resets the background before SetCurrentRank, so a highlight left
				// from an earlier rank is cleared and only the row matching the player's rank is
				// highlighted.
				pDataView.SetColumnIndex(i);
				pDataView.SetVipData(pVipData);
				if(pVipData.GetRank() == iVipRank)
				{
					pDataView.SetCurrentRank(true);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Highlights the row whose rank matches and restores column colors on the others; rows without
	/// data are skipped.
	/// </summary>
	public void SetTableVipRank(int iVipRank, bool bAnimate = false)
	{
		if(m_vVipDataViewTable != null)
		{
			for(int i = 0; i < m_vVipDataViewTable.Length; ++i)
			{
				VipDataView pVipDataView = m_vVipDataViewTable[i];
				if(pVipDataView != null && pVipDataView.GetVipData() != null)
				{
					if(pVipDataView.GetVipData().GetRank() == iVipRank)
					{
						pVipDataView.SetCurrentRank(true, bAnimate);
					}
					else
					{
						pVipDataView.SetCurrentRank(false, bAnimate);
					}
				}
			}
		}
	}
	
	
	#endregion
	
	#region ANIMATIONS
	
	public void AnimateVipProgress(int iOldRank, int iNewRank, float fOldSenpdings, float fNewSenpdings)
	{
		m_iAnimationVipRankStart = iOldRank;
		m_iAnimationVipRankFinal = iNewRank;
		m_fAnimationSpendingStart = fOldSenpdings;
		m_fAnimationSpendingFinal = fNewSenpdings;
		
		m_bAnimatingVipRankUp = true;

		// If the popup is closed or still animating, the stored values wait for AfterWake, which
		// calls StartVipAnimation.
		if(IsOpen() && !IsAnimating())
		{
			StartVipAnimation();
		}
	}
	public void AnimateVipProgress(float fOldSenpdings, float fNewSenpdings)
	{
		int iVipRankOld = DorvenexUtility.GetVipRankForSpendAmount(fOldSenpdings);
		int iVipRankNow = DorvenexUtility.GetVipRankForSpendAmount(fNewSenpdings);
		
		
		AnimateVipProgress(iVipRankOld, iVipRankNow, fOldSenpdings, fNewSenpdings);
	}
	
	protected void StartVipAnimation()
	{
		// REFRESH
		m_bAnimatingVipRankUp = false;
		// Jumps to the start spending with the flag off so no rank effects fire, then animates to
		// the final spending with the flag on so that each crossed rank fires during the tween.
		SetSpentAmount(m_fAnimationSpendingStart);
		m_bAnimatingVipRankUp = true;
		
		SetSpentAmount(m_fAnimationSpendingFinal, true);
		// The table starts on the old rank; SetSpentAmount moves the highlight to the final rank
		// when the tween reaches it.
		SetTableVipRank(m_iAnimationVipRankStart);
		
		if(m_pParticleProgress != null)
		{
			m_pParticleProgress.Clear();
			m_pParticleProgress.gameObject.SetActive(true);
		}
	}
	
	protected void OnEndVipAnimation(EZAnimation anim)
	{
		if(m_bAnimatingVipRankUp)
		{
			m_bAnimatingVipRankUp = false;
			if(m_pParticleProgress != null)
			{
				m_pParticleProgress.Stop();
				// Stopping lets the particles already emitted play out; the object is scheduled to
				// deactivate after the system's duration.
				Scheduler.ActiveObject(m_pParticleProgress.gameObject, false, m_pParticleProgress.duration);
			}
		}
	}
	
	#endregion
	
	
	#endregion
	
	#region PROTECTED METHODS
	
	public VipData[] GetSortedVipData ()
	{
		// Sorted once on first use; GetSpentProgress relies on this ascending order.
		if(m_vSortedVipData == null)
		{
			m_vSortedVipData = GameDataReader.GetVipDataAll();
			if(m_vSortedVipData != null)
			{
				Array.Sort(m_vSortedVipData, delegate(VipData x, VipData y) 
				{
					return x.GetMinPurchase().CompareTo(y.GetMinPurchase());
				});
			}
		}
		return m_vSortedVipData;
	}
	
	#endregion
	
	
}
