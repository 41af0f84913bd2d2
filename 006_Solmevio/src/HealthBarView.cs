/*
 * A pooled health bar that follows an IHealthBarInfo target on the GUI layer. SetTarget binds a
 * target and clears the cached percentage, visibility and auto-despawn state, so the next Update
 * redraws everything. Each Update polls the target but redraws the fill and colour only when the
 * clamped health fraction changes, and changes alpha only when MayShowHealthBar flips. LateUpdate
 * then repositions the bar and, if auto-despawn is set, removes it once the time since the last
 * health change reaches the limit. Despawn returns the object to its pool, or destroys it, and the
 * pool callbacks unbind the target; the static flag lets InitalizePool build the shared pool once.
 */
using System;
using UnityEngine;

/// <summary>
/// HealthBar View.
/// </summary>

public class HealthBarView : BaseSceneIcon, IPoolObject
{
	/// <summary>
	/// Shared by all instances. It is set by InitalizePool and cleared by ClearInstance or by any
	/// instance's OnDestroy, which lets the pool setup run again.
	/// </summary>
	protected static bool	m_bInitialized = false;

	[SerializeField] protected SpriteRoot	m_imgHealthBackground;
	[SerializeField] protected SpriteRoot	m_imgHealthFill;

	/// <summary>
	/// Filled lazily by GetSprites and then reused for the object's lifetime.
	/// </summary>
	protected IColorable[]				m_vSprites;

	protected IHealthBarInfo			m_pTarget;
	/// <summary>
	/// Null means nothing has been observed yet, so the first check after SetTarget always reports
	/// a change.
	/// </summary>
	protected bool?						m_bLatestVisibility;
	protected float?					m_fLatestHealthPercentage;

	protected float? 					m_fPosZ;

	/// <summary>
	/// Seconds allowed without a health change before the bar despawns itself; zero or less turns
	/// this off.
	/// </summary>
	protected float						m_fAutoDespawn;
	protected float						m_fAutoDespawnTimer;

	private IPool m_pool;

	public static void	InitalizePool()
	{
		if (!m_bInitialized)
		{
			m_bInitialized = true;
			// The pool is built only when none exists yet. Start is called directly so the new
			// pool can be used at once.
			if (DorvenexPools.GetHealthBarPool() == null)
			{
				SpawnPool pPrefabPool = DorvenexBundles.Load<SpawnPool>(DorvenexBundles.BUNDLES.Popups, "HealthBarPool");
				SpawnPool pReference = UtilityScript.SafeInstantiateResource<SpawnPool>(pPrefabPool.gameObject, false, true);

				if (pReference != null)
				{
					pReference.Start();
				}
			}
		}
	}

	public static void	ClearInstance()
	{
		m_bInitialized = false;
	}

	protected void	Update()
	{
		if (m_pTarget != null)
		{
			if (IsAutoDespawn())
			{
				// The timer counts up every frame and is zeroed below whenever health changes, so
				// with a limit of 3 the bar leaves 3 seconds after the last hit.
				m_fAutoDespawnTimer += Time.deltaTime;
			}

			if (HasTargetLifeChanged())
			{
				UpdateHealthInfo();
				if (IsAutoDespawn())
				{
					m_fAutoDespawnTimer = 0.0f;
				}
			}

			if (HasVisibilityChanged())
			{
				SetBarVisible(m_pTarget.MayShowHealthBar());
			}
		}
	}

	protected void	LateUpdate()
	{
		if (m_pTarget != null)
		{
			// Runs in LateUpdate so the position reflects target movement from this frame's Update
			// calls.
			UpdatePositionInGUI();

			if (IsAutoDespawn())
			{
				if (m_fAutoDespawnTimer >= m_fAutoDespawn)
				{
					// A 0.3 s delay gives a 0.27 s hide animation before the pool or Destroy
					// removes the object.
					Despawn(0.3f);
				}
			}
		}
	}

	protected void	OnDestroy()
	{
		m_bInitialized = false;
	}

	protected override float	GetZ()
	{
		if (Application.isPlaying)
		{
			if (!m_fPosZ.HasValue)
			{
				// The offset is fixed once per instance. For a panel at z 10 it gives 15, plus
				// Random.Range(0, 100) * 0.1 (integer overload, 0 to 99), so the result lies
				// between 15.0 and 24.9.
				m_fPosZ = UIPanelManager.instance.transform.position.z + 5.0f;
				m_fPosZ += UnityEngine.Random.Range(0, 100) * 0.1f;
			}
			return m_fPosZ.Value;
		}
		return 0.0f;
	}

	public virtual void	OnSpawn()
	{

	}

	public virtual void	OnDespawn()
	{
		SetTarget(null);
	}

	public virtual void	OnDespawnIn(float fTime)
	{
		SetTarget(null);
	}

	public IPool PoolOwner
	{
		get { return m_pool; }
		set { m_pool = value; }
	}

	public void	Despawn(float fDelay = 0.0f)
	{
		if (fDelay > 0.0f)
		{
			// The fade runs for 90% of the delay so it finishes before the object is removed.
			DoHideAnimation(fDelay * 0.9f);
		}

		if (PoolOwner != null)
			PoolOwner.Despawn(gameObject, fDelay);
		else
			Destroy(gameObject, fDelay);
	}

	protected void	UpdateHealthInfo()
	{
		if (m_pTarget != null)
		{
			SetHealthInfo(m_pTarget.GetHealthBarValue(), m_pTarget.GetHealthBarMaximum());
		}
	}

	public void SetTarget(IHealthBarInfo pTarget)
	{
		//reset
		m_fLatestHealthPercentage = null;
		// This reset runs for both binding and unbinding, so a rebound bar redraws on its next
		// Update.
		m_bLatestVisibility = null;
		m_fAutoDespawn = 0.0f;
		m_fAutoDespawnTimer = 0.0f;

		if (pTarget != null)
		{
			m_pTarget = pTarget;

			m_tTarget = pTarget.GetTransform();
			SetSizeScale(pTarget.GetHealthBarScale());

			UpdatePositionInGUI();
			UpdateHealthInfo();
		}
		else
		{
			if (m_pTarget != null)
			{
				// Before unbinding, the fill is drawn from the old target one last time and the
				// target's back reference to this view is cleared.
				UpdateHealthInfo();
				m_pTarget.SetHealthBarView(null);
			}

			m_tTarget = null;
			m_pTarget = pTarget;
		}
	}

	protected bool	HasTargetLifeChanged()
	{
		if (m_pTarget == null)
		{
			return false;
		}

		float	fHealthPercentage;

		// The clamp keeps overheal or negative values in 0 to 1; for example, 120 / 100 compares
		// as 1.
		fHealthPercentage = Mathf.Clamp01(m_pTarget.GetHealthBarValue() / m_pTarget.GetHealthBarMaximum());

		bool	bHealthPercentageChanged = true;
		if (m_fLatestHealthPercentage.HasValue && m_fLatestHealthPercentage.Value == fHealthPercentage)
		{
			bHealthPercentageChanged = false;
		}

		if (bHealthPercentageChanged)
		{
			m_fLatestHealthPercentage = fHealthPercentage;
		}

		return bHealthPercentageChanged;
	}

	protected bool	HasVisibilityChanged()
	{
		if (m_pTarget == null)
		{
			return false;
		}

		bool	bVisibility;

		bVisibility = m_pTarget.MayShowHealthBar();

		bool	bVisibilityChanges = true;
		if (m_bLatestVisibility.HasValue && m_bLatestVisibility.Value == bVisibility)
		{
			bVisibilityChanges = false;
		}

		if (bVisibilityChanges)
		{
			m_bLatestVisibility = bVisibility;
		}

		return bVisibilityChanges;
	}

	public void	SetSizeScale(Vector2 vSizeScale)
	{
		if (m_imgHealthBackground != null)
		{
			m_imgHealthBackground.SetSizeScale(vSizeScale);
		}

		if (m_imgHealthFill != null)
		{
			m_imgHealthFill.SetSizeScale(vSizeScale);
		}
	}

	public void	SetHealthInfo(float fCur, float fMax)
	{
		if (m_imgHealthFill == null)
		{
			return;
		}

		float	fHealthPercentage;

		// Not clamped here. With 30 / 100 the fraction is 0.3, which picks the HALF colour;
		// exactly 0.5 also picks HALF, because the tests are strict.
		fHealthPercentage = fCur / fMax;

		m_imgHealthFill.TruncateRight(fHealthPercentage);

		if (fHealthPercentage > 0.5f)
		{
			m_imgHealthFill.SetColorRGB(Defs.HEALTHBAR_COLOR_FULL);
		}
		else if (fHealthPercentage > 0.25f)
		{
			m_imgHealthFill.SetColorRGB(Defs.HEALTHBAR_COLOR_HALF);
		}
		else
		{
			m_imgHealthFill.SetColorRGB(Defs.HEALTHBAR_COLOR_QUARTER);
		}
	}

	public void	SetBarVisible(bool bVisible)
	{
		IColorable[]	vSprites;
		
		vSprites = GetSprites();

		if (vSprites != null)
		{
			float	fAlpha = 0.0f;

			// Visibility is all or nothing: every IColorable child, background included, gets
			// alpha 1 or 0.
			if (bVisible)
			{
				fAlpha = 1.0f;
			}
			else
			{
				fAlpha = 0.0f;
			}

			for (int i = 0; i < vSprites.Length; ++i)
			{
				if (vSprites[i] != null)
				{
					vSprites[i].SetColorAlpha(fAlpha);
				}
			}
		}
	}

	public void	SetAutoDespawn(float fAutoDespawn)
	{
		// A stored value of -1 is kept and never overwritten here; SetTarget resets the field to
		// 0.
		if (m_fAutoDespawn != -1.0f)
			m_fAutoDespawn = fAutoDespawn;
	}

	public bool	IsAutoDespawn()
	{
		if (m_fAutoDespawn > 0)
		{
			return true;
		}
		return false;
	}

	protected IColorable[]	GetSprites()
	{
		if (m_vSprites == null)
		{
			Component[]	vList;

			// Passing true includes inactive children, so sprites that start hidden are still
			// faded.
			vList = gameObject.GetComponentsInChildren(typeof(IColorable), true);

			m_vSprites = new IColorable[vList.Length];
			for (int i = 0; i < vList.Length; i++)
			{
				m_vSprites[i] = (IColorable)vList[i];
			}
		}

		return m_vSprites;
	}

	protected void	DoShowAnimation(float fDuration)
	{
		VelsaniaFade.DoAlpha(GetSprites(), EZAnimation.ANIM_MODE.To, 1.0f, new EZAnimation.Interpolator(EZAnimation.linear), fDuration, 0.0f,
						null, null);
	}

	protected void	DoHideAnimation(float fDuration)
	{
		// Fades every cached sprite linearly to alpha 0 over the given duration, with no start
		// delay.
		VelsaniaFade.DoAlpha(GetSprites(), EZAnimation.ANIM_MODE.To, 0.0f, new EZAnimation.Interpolator(EZAnimation.linear), fDuration, 0.0f,
						null, null);
	}
}
