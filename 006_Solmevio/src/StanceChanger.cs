/*
 * Melee hero with two stances, Combat and Mental, whose visuals live on a StanceChangerModel
 * component. SetStance is the one path for switching: it stores the stance, forwards it to the
 * model, fires the OnHeroChangeStance trigger and refreshes the run and attack animations, and
 * Initialize starts in Combat. Hits can be critical: SetCritical sets a chance and a multiplier,
 * TryCritical rolls a per-side PRNG scope, and a critical hit is scaled up and also carries stun
 * and slow.
 */
using UnityEngine;

public class StanceChanger : BaseHero
{
	public enum STANCE
	{
		Combat = 0,
		Mental,
	}

	/// <summary>
	/// Both are zero by default, so no hit is critical until SetCritical runs; CancelCritical sets
	/// them back to zero.
	/// </summary>
	protected float m_fCriticalChance = 0.0f;
	protected float m_fCriticalDamage = 0.0f;

	protected STANCE m_eStance;

	[SerializeField]
	protected StanceChangerModel m_pModel;

	public StanceChanger()
	{
	}

	public override void Initialize()
	{
		base.Initialize();

        SetStance(STANCE.Combat);
	}

	public override void CreateFXPools()
	{
		base.CreateFXPools();

		if (m_pNormalShootEffectPool == null)
		{
			GameObject _Prefab = ResourceDefs.GetParticlesPrefab("FX_StandardHit");
			m_pNormalShootEffectPool = SpawnPool.Create(_Prefab, "FX_StandardHitPool", true, 2, 0);
			m_pNormalShootEffectPool.gameObject.transform.parent = UnitsInitializer.GetParticlesPool().transform;
		}
	}

	public override void OnAnimAttackTriggered()
	{
		if (TargetUnity != null && IsInAttackRange(TargetUnity))
		{
			base.OnAnimAttackTriggered();
			PlaySound(ENEMIES_SOUND_LIST.MELEEATTACK);
			if (GetCurrentMuzzlePool() != null)
			{
				GetCurrentMuzzlePool().Spawn<ParticlePoolObject>(Target.GetPosition(), Quaternion.Euler(90f, 270f, 0f), null);
			}

			float _dmg = GetCurrentAttackDamage();
			DamageType _dmgType = DamageType.NORMAL;
			if (TryCritical())
			{
				// Mathf.Max keeps a critical hit from lowering damage: 100 with a multiplier of
				// 1.5 gives 150, while 0.5 leaves it at 100.
				_dmg = Mathf.Max(_dmg, _dmg * m_fCriticalDamage);
				// A critical hit carries the stun and slow flags on top of normal damage.
				_dmgType = DamageType.NORMAL | DamageType.STUN | DamageType.SLOW;
			}

			ApplyDamage(TargetUnity, -_dmg, Target.GetPosition(), _dmgType, ATTACK_TYPE.BASIC_ATTACK);
		}
	}

	public override SpawnPool GetNormalMuzzlePool()
	{
		if (m_pNormalShootEffectPool == null)
		{
			m_pNormalShootEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_StandardHitPool");
		}

		return m_pNormalShootEffectPool;
	}

	public override string GetIdleAnim()
	{
		string _anim = m_pModel.GetAnimationIdle();
		return _anim;
	}

	public override string GetAttackAnimationPrefix()
	{
		// The model's prefix is put in front of the base attack prefix.
		string _attackPrefix = m_pModel.GetAnimationPrefix() + base.GetAttackAnimationPrefix();
		return _attackPrefix;
	}

	public override void ScanModel()
	{
		base.ScanModel();

		StanceChangerModel _model = GetModel();
		if (_model != null)
		{
			_model.ScanModel();
		}
	}

	public override void SetUnityRender(bool bActive)
	{
		base.SetUnityRender(bActive);

		// Showing or hiding the unit also applies to the model component's renderers.
		if (m_pModel != null)
		{
			m_pModel.SetUnityRender(bActive);
		}
	}

	public override SkinnedMeshRenderer GetUnityMesh()
	{
		// The model's mesh is preferred; the base mesh is used when there is no model or the model
		// has no mesh.
		if (m_pModel != null && m_pModel.GetUnityMesh() != null)
		{
			return m_pModel.GetUnityMesh();
		}
		else
		{
			return base.GetUnityMesh();
		}
	}

	public StanceChangerModel GetModel()
	{
		if (m_pModel == null)
		{
			m_pModel = GetComponent<StanceChangerModel>();
		}

		return m_pModel;
	}

	public STANCE GetStance()
	{
		return m_eStance;
	}

	public void SetStance(STANCE eStance)
	{
		m_eStance = eStance;

		StanceChangerModel _model = GetModel();
		if (_model != null)
		{
			_model.SetStance(eStance);
		}

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnHeroChangeStance, this);

		// Run animation comes from the model, so it is only set when a model component exists.
		if (_model != null)
		{
			SetCurrentRunAnimation(_model.GetAnimationRun());
		}
		// The cached attack animations are cleared because the attack prefix is built from the
		// model's prefix.
		m_vAttackAnimations = null;
	}

	public void ToggleStance()
	{
		// The Mental default applies only if the stored stance matches neither case.
		STANCE eStance = STANCE.Mental;
		switch (m_eStance)
		{
			case STANCE.Combat: eStance = STANCE.Mental; break;
			case STANCE.Mental: eStance = STANCE.Combat; break;
		}
		SetStance(eStance);
	}

	public Transform GetHand()
	{
		// Hand, head and blast-wave point all fall back to the hero's own transform when no model
		// is assigned.
		if (m_pModel != null)
		{
			return m_pModel.GetHand();
		}
		else
		{
			return GetTransform();
		}
	}

	public Transform GetHead()
	{
		if (m_pModel != null)
		{
			return m_pModel.GetHead();
		}
		else
		{
			return GetTransform();
		}
	}

	public Transform GetBlastWavePoint()
	{
		if (m_pModel != null)
		{
			return m_pModel.GetBlastWavePoint();
		}
		else
		{
			return GetTransform();
		}
	}

	public void SetCritical(float fChance, float fDamage)
	{
		m_fCriticalChance = fChance;
		m_fCriticalDamage = fDamage;
	}

	public void CancelCritical()
	{
		SetCritical(0.0f, 0.0f);
	}

	public float GetCriticalMultiplier()
	{
		return m_fCriticalDamage;
	}

	public bool TryCritical()
	{
		float rn = 0;
		// Defenders and attackers draw their rolls from separate named PRNG scopes.
		if (m_IsDefender)
		{
			rn = (float)PRNGOrganizer.Instance.GetRNGScope("Defender-Critical").NextDouble();
		}
		else 
		{
			rn = (float)PRNGOrganizer.Instance.GetRNGScope("Attacker-Critical").NextDouble();
		}

		// The roll succeeds when it falls below the chance: with a chance of 0.25, a roll of 0.1
		// is critical and 0.3 is not.
		return (rn < m_fCriticalChance);
	}
}
