/*
 * Hero unit behaviour built on UnitManagement: a hero is bound to a home building, walks back to
 * it whenever that building is placed, takes its team from the first main hall, and picks its
 * config, data, skin and idle animation by hero type. A type left at HERO_INDEX_START falls back
 * to the base unit's name and config and gets no skin update. Inside a heroes hall it also runs a
 * sitting loop: SitAnimate starts a coroutine of queued idle clips and parents the hall's chair,
 * and SetDrinking the cup, to bones that ScanModel finds in the editor. SitCancel clears the flag,
 * resets both props and stops the coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroManagement : UnitManagement
{
	[Header("HeroManagement")]
	public HeroType m_HeroType;

	/// <summary>
	/// Bone the hall's cup is parented to while drinking; ScanModel fills it from the "CupPosition"
	/// child, and SetDrinking does nothing while it is null.
	/// </summary>
	[SerializeField]
	protected Transform m_tHandToDrink;
	/// <summary>
	/// ScanModel fills this only for HERO_MAXIMUS, so other heroes keep the serialized value, and
	/// SetChairAttached does nothing while it is null.
	/// </summary>
	[SerializeField]
	protected Transform m_tAssToSit;

	/// <summary>
	/// True from SitAnimate until SitCancel; it blocks a second sit coroutine from starting and
	/// keeps the running coroutine's loop alive.
	/// </summary>
	protected bool m_bIsSitting;

	public void Initialize(BaseBuilding pHome)
	{
		// The home must be set before Initialize(), which calls methods on it and would throw on a
		// null home.
		m_HomeReference = pHome;
		Initialize();
	}

	public override string GetUnityTypeName()
	{
		if (m_HeroType == HeroType.HERO_INDEX_START)
		{
			return base.GetUnityTypeName();
		}
		else
		{
			return m_HeroType.ToString();
		}
	}

	protected override void UserDefaultEnemyType()
	{
	}

	protected override UnitConfig GetUnitConfig()
	{
		if (m_HeroType == HeroType.HERO_INDEX_START)
		{
			return base.GetUnitConfig();
		}
		else 
		{
			return GameDataReader.GetHeroConfig(m_HeroType, IsPlayersUnit() ? UnitConfig.Side.Player : UnitConfig.Side.Defender);
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		// Clearing first leaves this hero's handler as the only one on the home, so repeated
		// Initialize calls don't stack handlers.
		m_HomeReference.ClearOnPlaceBuildingDelegate();
		m_HomeReference.AddOnPlaceBuildingDelegate(OnChangeDestinyPosition);
		// With no MainHall built, the team stays whatever the base Initialize left.
		BaseBuilding _Home = BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall);
		if (_Home != null)
		{
			SetCurrentTeam(_Home.GetUnityTeam());
		}

		// Any hero type with a StanceChangerModel component takes its run animation from that
		// model.
		StanceChangerModel _changerModel = GetComponent<StanceChangerModel>();
		if (_changerModel != null)
		{
			SetCurrentRunAnimation(_changerModel.GetAnimationRun());
		}

		UpdateSkin();
	}

	public override System.Nullable<UnitData> GetUnityData()
	{
		// This branch tests m_EnemyType, not m_HeroType; for ENEMY_HERO the level data comes from
		// the hero table at m_currentLevel cast to int.
		if (m_EnemyType == EnemyType.ENEMY_HERO)
		{
			return GameDataReader.GetHeroData(m_HeroType, (int)m_currentLevel);
		}
		else
		{
			return base.GetUnityData();
		}
	}

	public override void OnGotoActionFinish()
	{
        base.OnGotoActionFinish();
	}

	protected override void OnReachGoal()
	{
		base.OnReachGoal();
	}

	public override string GetIdleAnim()
	{
		string _anim = null;
		// Only a stance changer whose model is present can supply an idle clip; a null result
		// falls through to the base idle.
		if (m_HeroType == HeroType.HERO_StanceChanger)
		{
			StanceChangerModel _changerModel = GetComponent<StanceChangerModel>();
			if (_changerModel != null)
			{
				_anim = _changerModel.GetAnimationIdle();
			}
		}

		if (_anim == null)
		{
			_anim = base.GetIdleAnim();
		}

		return _anim;
	}

	public void OnChangeDestinyPosition()
	{
		// Inactive heroes ignore the home being placed; active ones path to the home's current
		// position.
		if (gameObject.activeInHierarchy)
		{
			SetDestination(m_HomeReference, m_HomeReference.GetTransform().position);
		}
	}

	public void UpdateSkin()
	{
		if(m_HeroType == HeroType.HERO_INDEX_START)
		{
			return ;
		}

		UnitsSkinManager.GetInstance().UpdateSkin(this);
	}

	protected BuildingModelHeroesHall GetHeroHall()
	{
		if (m_HomeReference is HeroesHall)
		{
			HeroesHall _heroHall = (HeroesHall)m_HomeReference;
			if (_heroHall.GetBuildingModel() is BuildingModelHeroesHall)
			{
				return (BuildingModelHeroesHall)_heroHall.GetBuildingModel();
			}
		}

		return null;
	}

	public override void ScanModel()
	{
		// Runs only in the editor while not playing, so play mode and builds keep the serialized
		// references.
		if (Application.isPlaying || Application.isEditor == false)
		{
			return;
		}

		base.ScanModel();

		//======================
		// Try finding objects
		//======================
		m_tHandToDrink = UtilityScript.FindChild(transform, "CupPosition", false);
		if (m_HeroType == HeroType.HERO_MAXIMUS)
		{
			m_tAssToSit = UtilityScript.FindChild(transform, "main", false);
		}
	}

	public void SitCancel()
	{
		m_bIsSitting = false;
		
		// Reset Cup
		SetDrinking(false);
		SetChairAttached(false);

		// Stopping every coroutine on this component ends _SitAnimation even in the middle of a
		// wait.
		StopAllCoroutines();
	}

	public void SitAnimate()
	{
		if (m_bIsSitting)
		{
			return;
		}

		// The flag is set even when the hall clip is missing, so later calls return early until
		// SitCancel, and neither a coroutine nor the chair is started.
		m_bIsSitting = true;
		if (GetAnimation().GetClip("Idle_HeroesHall1") != null)
		{
			StartCoroutine(_SitAnimation());
			SetChairAttached(true);
		}
	}

	protected IEnumerator _SitAnimation()
	{
		GetAnimation().Play("Idle_HeroesHall1");
		
		// The list holds Idle_HeroesHall1 three times and Idle_HeroesHall2 once, and the duration
		// below sums every entry.
		string[] vAnimations = { "Idle_HeroesHall1", "Idle_HeroesHall1", "Idle_HeroesHall1", "Idle_HeroesHall2" };
		VelsaniaRandom<string> pRandomAnim = new VelsaniaRandom<string>(vAnimations);

		// Total duration - a little less bit to choose a new animation ASAP
		float fTotalDuration = 0.0f;
		for (int i = 0; i < vAnimations.Length; ++i)
		{
			AnimationClip pClip = GetAnimation().GetClip(vAnimations[i]);
			if (pClip != null)
			{
				fTotalDuration += pClip.length;
			}
		}
		// Example: Idle1 lasting 2 s and Idle2 lasting 3 s give 2+2+2+3 = 9 s, and the wait
		// becomes 8.1 s.
		fTotalDuration *= 0.9f;

		while (m_bIsSitting)
		{
			// Queues as many picks as pRandomAnim.Length, one batch per pass of the loop.
			for (int i = 0; i < pRandomAnim.Length; ++i)
			{
				GetAnimation().PlayQueued(pRandomAnim.Next());
			}

			yield return new WaitForSeconds(fTotalDuration);

			// After the shortened wait, this polls frame by frame until the queue has finished, so
			// the next batch starts right after the last clip.
			while (GetAnimation().isPlaying)
			{
				yield return null;
			}
		}
	}

	protected void _animOnCupGrab()
	{
		SetDrinking(true);
	}

	protected void _animOnCupRelease()
	{
		SetDrinking(false);
	}

	protected void SetDrinking(bool bDrink)
	{
		if (m_tHandToDrink == null)
		{
			return;
		}

		BuildingModelHeroesHall _heroHall = GetHeroHall();
		// GetHeroHall returns null when home is not a heroes hall with that model, and that case
		// is skipped here.
		if (_heroHall != null && _heroHall.GetCup() != null)
		{
			if (bDrink)
			{
				// Drinking moves the cup under the hand bone; the other case hands it back to the
				// hall through ResetCup.
				_heroHall.GetCup().parent = m_tHandToDrink;
			}
			else
			{
				_heroHall.ResetCup();
			}
		}
	}

	public void SetChairAttached(bool bAttach)
	{
		if (m_tAssToSit == null)
		{
			return;
		}

		BuildingModelHeroesHall _heroHall = GetHeroHall();
		if (_heroHall != null && _heroHall.GetChair() != null)
		{
			if (bAttach)
			{
				_heroHall.GetChair().parent = m_tAssToSit;
			}
			else
			{
				_heroHall.ResetChair();
			}
		}
	}
}
