/*
 * A pooled icon showing an IProgressObject's remaining time, a progress bar and a state text.
 * SetTarget activates the icon, sets the refresh interval to 0.2 s and refreshes at once.
 * LateUpdate repositions the icon while the remaining tick is non-negative, refreshes when the
 * timing checker allows, and returns the icon to its pool once it has no target.
 * SetProgressVisible and SetDescription move the description label and resize the background
 * around it. The depth and initial background size are static, shared by all instances.
 */
using System;
using UnityEngine;

/// <summary>
/// GameObject Progress Bar view / not used for entries. Use HealthBarView for that. 
/// </summary>
public class ObjectProgressIcon : BaseSceneIcon
{
	private const float	UPDATE_INTERVAL = 0.2f;

	protected static float?				m_fPosZ;
	/// <summary>
	/// Taken once, from the first instance that wakes with a background. SetDescription always
	/// starts from this size, so repeated calls do not grow it.
	/// </summary>
	protected static Vector3?			m_vBackgroundInitialSize;
	[SerializeField] protected UISimpleSprite	m_imgBackground;

	[SerializeField] protected SpriteText		m_labelProgress;
	[SerializeField] protected SpriteText		m_labelDescription;
	[SerializeField] protected UIProgressBar	m_barProgress;
	[SerializeField] protected GameObject       m_pProgressBar;

	[SerializeField] protected ObjectTimer		m_pFinishTimer;

	protected IProgressObject						m_pTarget;

	protected bool									m_bShowingProgress;

	protected VelsaniaTimingChecker						m_pTimer;

	protected static readonly Vector3				m_vDescriptionOffset = new Vector3(0.0f, 12.0f, 0.0f);

	protected void	Awake()
	{
		m_pTimer = new VelsaniaTimingChecker(10);

		m_pFinishTimer.Init();

		// Applies the default hidden state, which also puts the description label at local zero.
		SetProgressVisible(m_bShowingProgress);

		if (!m_vBackgroundInitialSize.HasValue && m_imgBackground != null)
		{
			m_vBackgroundInitialSize = new Vector3(m_imgBackground.width, m_imgBackground.height);
		}
	}

	protected virtual void	LateUpdate()
	{
		if (m_pTarget != null)
		{
			// A negative remaining tick stops both repositioning and refreshing, but the icon
			// keeps its target.
			if (m_pTarget.GetProgressRemainingTick() >= 0)
			{
				UpdatePositionInGUI();

				if (m_pTimer.MayEndFrame())
				{
					UpdateProgress();
				}
			}
		}

		// An active icon with no target returns itself to the progress-icon pool.
		if (m_pTarget == null && gameObject.activeSelf)
		{
			SpawnPool	pPool;

			pPool = DorvenexPools.GetObjectProgressIconPool();
			if (pPool != null)
			{
				pPool.Despawn(gameObject);
			}
		}
	}

	protected override float GetZ()
	{
		if (Application.isPlaying)
		{
			if (!m_fPosZ.HasValue)
			{
				m_fPosZ = UIPanelManager.instance.transform.position.z + 30.0f;
			}
			return m_fPosZ.Value;
		}
		return 0.0f;
	}

	public void	SetTarget(IProgressObject pTarget)
	{
		m_pTarget = pTarget;
		//reset
		if (pTarget != null)
		{
			gameObject.SetActive(true);

			m_pTimer.SetDelayRate(UPDATE_INTERVAL);
			m_pTimer.UpdateTimer();
			m_vOffset = Vector3.zero;

			m_tTarget = pTarget.transform;

			UpdateProgress();
		}
		else
		{
			m_tTarget = null;
		}
	}
	
	public void	UpdateProgress()
	{
		if (m_pTarget == null)
		{
			return;
		}

		string	sProgressText;

		bool	bShowProgress = m_pTarget.ShowProgress();

		if (m_bShowingProgress != bShowProgress)
		{
			SetProgressVisible(bShowProgress);
		}

		if (bShowProgress == true)
		{
			long	iTimeRemainingTick;
			long	iTotalTime;

			iTimeRemainingTick = m_pTarget.GetProgressRemainingTick();
			iTotalTime = m_pTarget.GetProgressTotalTime();

			if (m_barProgress != null)
			{
				// Example: 30 ticks remaining of 120 gives 0.25, so the bar shows 0.75 (the
				// elapsed part).
				float fProgressPercentage = (float)iTimeRemainingTick / (float)iTotalTime;
				m_barProgress.Value = 1.0f - fProgressPercentage;
			}

			if (m_labelProgress != null)
			{
				sProgressText = DorvenexUtility.ToDateFormat(iTimeRemainingTick, 2, false);
                m_pFinishTimer.SetTimeLabel(iTimeRemainingTick);

				// The label is written only when its text differs.
				if (m_labelProgress.Text != sProgressText)
				{
					m_labelProgress.Text = sProgressText;
				}
			}
		}

		sProgressText = m_pTarget.GetStateText();

		// The state text updates whether or not progress is shown, and only when it differs.
		if (sProgressText != m_labelDescription.Text)
		{
			SetDescription(sProgressText);
		}
	}

	protected void	SetProgressVisible(bool bVisible)
	{
		m_bShowingProgress = bVisible;
		m_pProgressBar.SetActive(bVisible);

		Transform	tDesc;
		Vector3		vPosition;

		tDesc		= m_labelDescription.transform;
		vPosition	= tDesc.localPosition;

		// Showing adds the offset to the current position, while hiding resets to zero. Because
		// UpdateProgress calls this only when the state flips, the label alternates between zero
		// and 12 units up.
		if (bVisible)
			vPosition += m_vDescriptionOffset;
		else
			vPosition = Vector3.zero;

		tDesc.localPosition = vPosition;
	}

	protected void	SetDescription(string sText)
	{
		if (m_labelDescription == null)
		{
			return;
		}

		if (m_imgBackground == null)
		{
			return;
		}

		m_labelDescription.Text = sText;

		Vector3	vSize = m_vBackgroundInitialSize.Value;
		Vector3	vLabelSize = m_labelDescription.GetSize();

		if (string.IsNullOrEmpty(sText))
		{
			if (m_bShowingProgress)
			{
				// With a size scale of 1 and no text while progress shows, the background becomes
				// 17 units narrower than its initial size.
				vSize.x -= 17.0f / m_imgBackground.GetSizeScale().x;
			}
		}
		else
		{
			if (m_bShowingProgress)
			{
				float fHeightOffset;

				// Example: a 20-unit label at scale 1 makes the background 24 units taller.
				fHeightOffset = vLabelSize.y + 4;
				fHeightOffset /= m_imgBackground.GetSizeScale().y;

				vSize.y += fHeightOffset;
			}
			else
			{
				float fHeightOffset;
				float fWidth;

				fHeightOffset = vLabelSize.y + 14.0f;
				fHeightOffset /= m_imgBackground.GetSizeScale().y;

				// Without progress the background is sized from the label alone.
				fWidth = vLabelSize.x / 2.0f;

				vSize.x = fWidth;
				vSize.y = fHeightOffset;
			}
		}

		m_imgBackground.SetSize(vSize);

		// The progress label width follows the background's scaled width, minus 4.
		m_labelProgress.maxWidth = vSize.x * m_imgBackground.GetSizeScale().x - 4;
	}

	public void		OnUpdateOffset(float fValue)
	{
		m_vOffset = new Vector3(0, fValue, 0);
	}
}
