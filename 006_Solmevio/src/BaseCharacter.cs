/*
 * Character layer on top of path-following AI. SetState maps each UnityState to an animation,
 * while lock flags can freeze state, animation or movement. Initialize clears the locks, enters
 * WAITING and builds team layer masks, and SetCurrentTeam rebuilds them. Targets are read through
 * the TargetSeeker, and optional particle effects mark the character as alive or dying.
 */
using System;
using UnityEngine;

public class BaseCharacter : BaseAIPath
{
	[Header("BaseCharacter")]
	
	public TargetSeeker m_TargetSeeker;
	protected BaseController m_baseController;
	protected BaseCamera m_characterCamera;

	public float m_GroundDistance;

	public delegate void OnTargetReachedDelegate();
	protected bool m_bIsSelected;
	protected bool m_bLockAnimation;
	protected bool m_bLockState;
	protected bool m_bLockMovement;

	/// <summary>
	/// Callbacks are added with +=; ExecuteOnTargetReached runs them all once and then clears the
	/// list.
	/// </summary>
	public OnTargetReachedDelegate m_pOnTargetReachedCallBack;

	[SerializeField]
	public string m_sDeathEffect;
	[SerializeField]
	public ParticleSystem m_pAlivingParticle;

	public BaseUnity m_AttackTarget;
	// Attack target for anti air enemies
	public bool m_AttackFlyer = false;
	private int m_iRaycastLayers;
	protected int m_iAlliesLayers;
	protected int m_iObstaclesLayers;

	public GameObject m_SeekingDebugObj;

	public override void Initialize()
	{
		base.Initialize();

		m_bLockAnimation = false;
		m_bLockState = false;
		m_bLockMovement = false;

		SetCanUseSpecial(true);
		SetState(UnityState.WAITING);

		DefineLayers();
	}

	public override void Start()
	{
		base.Start();

		UpdateAttackSpeed();
		UpdateMovementSpeed();

		// The alive particle is stopped and cleared first, then PlayAliveParticle is handed to
		// Scheduler.Execute.
		if (m_pAlivingParticle != null)
		{
			StopAliveParticle(true);
			Scheduler.Execute(PlayAliveParticle, null);
		}
	}

	/// <summary>
	/// Builds a bitmask of layers Team1 to Team4; the &amp; 31 keeps each shift between 0 and 31,
	/// so an unknown name (-1) becomes bit 31. With teams on layers 8 to 11 the mask is 3840, and
	/// an owner on layer 9 gets an enemy mask of 3840 - 512 = 3328. The subtraction removes only
	/// the owner's bit when the owner is on one of those four layers.
	/// </summary>
	protected void DefineLayers()
	{
		int iOwnerLayer = 1 << this.gameObject.layer;

		m_iRaycastLayers = 0;
		m_iRaycastLayers += 1 << (LayerMask.NameToLayer("Team1") & 31);
		m_iRaycastLayers += 1 << (LayerMask.NameToLayer("Team2") & 31);
		m_iRaycastLayers += 1 << (LayerMask.NameToLayer("Team3") & 31);
		m_iRaycastLayers += 1 << (LayerMask.NameToLayer("Team4") & 31);

		// CAMP ONLY! Obstacles is everything, except some own team and neutral stuff
		m_iObstaclesLayers = m_iRaycastLayers;

		// IF character is an enemy in return to camp
		if (GameModeChanger.IsFighting())
		{
			if (iOwnerLayer != (1 << LayerMask.NameToLayer("Team2")))
			{
				m_iObstaclesLayers = m_iRaycastLayers - iOwnerLayer;
			}
		}

		m_iEnemiesLayer = m_iRaycastLayers - iOwnerLayer;
		m_iAlliesLayers = iOwnerLayer;
	}

	public override void SetCurrentTeam(TeamType eTeam)
	{
		base.SetCurrentTeam(eTeam);
		this.DefineLayers();
	}

	public int GetAlliesLayer()
	{
		return this.m_iAlliesLayers;
	}

  public int GetObstaclesLayers()
  {
    return this.m_iObstaclesLayers;
  }

	/// <summary>
	/// While the state is locked the call is ignored fully, callback included. DYING locks the
	/// state, so it stays until SetToIdleState clears the locks.
	/// </summary>
	public override void SetState(UnityState pState)
	{
		if (m_bLockState)
			return;

		m_pCurrentUnityState = pState;
		switch (pState)
		{
			case UnityState.WAITING: OnWaiting(); break;
			case UnityState.IDLE: OnIdle(); break;
			case UnityState.RUNNING: OnRunning(); break;
			case UnityState.STUNNED: OnStun(); break;
			case UnityState.ATTACKING: OnAttack(); break;
			case UnityState.DYING: OnDeath(); break;
		}

		if (m_pOnChangedStateCallBack != null)
		{
			m_pOnChangedStateCallBack(pState);
		}
	}

	/// <summary>
	/// Returns early if animation is locked, there is no Animation, or the clip is missing.
	/// Playback restarts only when the name changes. Any pending completion invoke is cancelled, so
	/// only the latest call reports. Its delay is clip length divided by speed, so a 2 s clip at
	/// speed 0.5 reports after 4 s.
	/// </summary>
	public override void SetAnimation(string pName, bool bInvokeOnComplete = false, bool bSmooth = true, bool bRandomTime = false)
	{
		if (m_bLockAnimation || GetAnimation() == null || !GetAnimation().GetClip(pName))
			return;

		base.SetAnimation(pName, bInvokeOnComplete, bSmooth, bRandomTime);
		if (pName != m_sCurrentAnimationName)
		{
			m_sCurrentAnimationName = pName;

			if (bRandomTime)
			{
				GetAnimation()[pName].time = UnityEngine.Random.Range(0f, GetAnimation()[pName].length);
			}

			if (bSmooth) GetAnimation().CrossFade(pName);
			else GetAnimation().Play(pName);
		}

		CancelInvoke("OnCompleteAnimation");
		if (bInvokeOnComplete)
		{
			Invoke("OnCompleteAnimation", GetAnimation().GetClip(pName).length / GetAnimation()[pName].speed);
		}
	}

	public virtual void OnWaiting()
	{
		SetAnimation("Waiting", false, true, false);

		ChangeStateDebugColor();
	}

	public virtual void OnIdle()
	{
		SetAnimation(GetIdleAnim(), false, false, false);
		ChangeStateDebugColor();
	}

	public virtual void OnRunning()
	{
		SetAnimation("Run", false, true, false);
		ChangeStateDebugColor();
	}

	public virtual void OnStun()
	{
		SetAnimation("Stunned", false, true);
	}

	public virtual void OnAttack()
	{
		// Random.Range with ints leaves out the upper bound, so this picks "Attack01" or
		// "Attack02".
		int iAtack = UnityEngine.Random.Range(1, 3);
		SetAnimation("Attack0" + iAtack.ToString(), true, true, false);
		ChangeStateDebugColor();
	}

	/// <summary>
	/// The animation is set before the locks go on, because a locked animation would stop "Dying"
	/// from playing.
	/// </summary>
	public virtual void OnDeath()
	{
		m_pOnCompleteAnimationCallback = null;
		SetAnimation("Dying", true, true);
		LockAnimation(true);
		LockState(true);
		ChangeStateDebugColor();
	}

	public virtual void ChangeStateDebugColor()
	{
		if (m_SeekingDebugObj)
		{
			switch (GetCurrentUnityState())
			{
				case UnityState.ATTACKING:

					m_SeekingDebugObj.renderer.material.color = Color.red;
					break;
				case UnityState.DYING:

					m_SeekingDebugObj.renderer.material.color = Color.green;
					break;
				case UnityState.IDLE:

					m_SeekingDebugObj.renderer.material.color = Color.yellow;
					break;
				case UnityState.RUNNING:

					if (m_IsInFreeMove)
					{
						m_SeekingDebugObj.renderer.material.color = Color.green;
					}
					else
						m_SeekingDebugObj.renderer.material.color = Color.blue;

					break;
				case UnityState.WAITING:

					m_SeekingDebugObj.renderer.material.color = Color.white;
					break;
			}
		}
	}

	/// <summary>
	/// Ignores iMask and always checks against the enemy layers.
	/// </summary>
	public override bool CanSeeTarget(Vector3 pOrigin, Vector3 pDestination, int iMask = 0)
	{
		return base.CanSeeTarget(pOrigin, pDestination, GetEnemyLayer());
	}

	/// <summary>
	/// Both ends are raised by 2 units; the target counts as visible only if no enemy-layer
	/// collider lies on the line.
	/// </summary>
	public bool CanSeeTarget(Vector3 pOrigin, Vector3 pDestination, out RaycastHit pHit)
	{
		pDestination += new Vector3(0, 2, 0);
		pOrigin += new Vector3(0, 2, 0);

		if (Physics.Linecast(pOrigin, pDestination, out pHit, GetEnemyLayer()))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Clears all three locks before SetState, since a locked state would ignore the change to
	/// WAITING.
	/// </summary>
	public void SetToIdleState()
	{
		m_bLockState = false;
		m_bLockAnimation = false;
		m_bLockMovement = false;
		SetState(UnityState.WAITING);
	}

	public virtual void ApplyDamage()
	{
		if (Target != null)
		{
			// The attack damage is passed as a negative value.
			ApplyDamage(Target.GetUnity(), -CalculateCurrentAttackDamage(), Target.GetPosition(), DamageType.NONE, ATTACK_TYPE.BASIC_ATTACK);
		}
	}

	public void SetTargetReachedDelegate(OnTargetReachedDelegate callBack)
	{
		m_pOnTargetReachedCallBack += callBack;
	}

	public float GetCurrentAnimationLenght()
	{
		return GetAnimation().GetClip(m_sCurrentAnimationName).length;
	}

	/// <summary>
	/// Returns 0 for a missing clip, where GetCurrentAnimationLenght does no such check.
	/// </summary>
	public float GetAnimationLenght(string pName)
	{
		AnimationClip pClip = GetAnimation().GetClip(pName);
		if (pClip != null)
		{
			return pClip.length;
		}
		return 0;
	}

	public void ExecuteOnTargetReached()
	{
		if (m_pOnTargetReachedCallBack != null)
		{
			m_pOnTargetReachedCallBack();
		}

		m_pOnTargetReachedCallBack = null;
	}

	public SeekUnityInfo Goal { get { return m_TargetSeeker.Goal; } }
	public SeekUnityInfo Target { get { return m_TargetSeeker.Target; } }
	/// <summary>
	/// Null when there is no target or the target has no unit.
	/// </summary>
	public BaseUnity TargetUnity { get { if(m_TargetSeeker.Target != null && m_TargetSeeker.Target.GetUnity() != null) return m_TargetSeeker.Target.GetUnity(); return null; } }

	public override BaseUnity GetTarget()
	{
		return TargetUnity;
	}

	public TargetSeeker Seeker { get { return m_TargetSeeker; } }

	public virtual void AddStun(float fStunTime)
	{

	}

	public virtual void RemoveStun()
	{

	}

	// Update is called once per frame
	public virtual void Update()
	{
	
	}

	/// <summary>
	/// ATTACKING plays an attack clip with a completion invoke, and SetToIdleState is registered
	/// through SetAnimationDelegate to clear the locks and go back to WAITING.
	/// </summary>
	public override void BasicAttack()
	{
		if (IsDead())
		{
			return;
		}

		// After animation ends, attack again
		SetState(UnityState.ATTACKING);

		if (Target != null)
		{
			LookAtPoint(Target.GetPosition(), false);
		}

		SetAnimationDelegate(SetToIdleState);
	}

	/// <summary>
	/// Run speed is current speed over default speed over model scale, so 6 / 4 / 1.5 gives 1.0.
	/// </summary>
	public virtual void UpdateMovementSpeed()
	{
		if (!GetGameObject() || !GetAnimation())
		{
			return;
		}

		if (GetAnimation()["Run"] != null)
		{
			GetAnimation()["Run"].speed = m_fCurrentMovementSpeed / m_DefaultMovementSpeed / m_fModelScale;
		}
	}

	public virtual void UpdateAttackSpeed()
	{
	}

	public override void OnUnityAttrUpdated()
	{
		UpdateAttackSpeed();
		UpdateMovementSpeed();
	}

	public void LockAnimation(bool bState)
	{
		m_bLockAnimation = bState;
	}

	public void LockState(bool bState)
	{
		m_bLockState = bState;
	}

	public void LockMovement(bool bState)
	{
		m_bLockMovement = bState;
	}

	protected void PlayDeathParticle()
	{
		SpawnPool deathEffect = GetDeathParticle();
		if (deathEffect != null)
		{
			deathEffect.Spawn(GetTransform().position);
		}

		StopAliveParticle(false);
	}

	/// <summary>
	/// The pool is named after the effect plus "Pool" and is made on first use. A missing prefab
	/// empties m_sDeathEffect, so later calls return null at once.
	/// </summary>
	protected SpawnPool GetDeathParticle()
	{
		if (String.IsNullOrEmpty(m_sDeathEffect))
			return null;

		string sPoolName = m_sDeathEffect + "Pool";
		SpawnPool pPool = PoolManager.Pools.GetPool<SpawnPool>(sPoolName);

		if (pPool == null)
		{
			GameObject pPrefab = ResourceDefs.GetParticlesPrefab(m_sDeathEffect);
			if (pPrefab != null)
			{
				pPool = SpawnPool.Create(pPrefab, 5);
				pPool.Start();
			}
			else
			{
				m_sDeathEffect = String.Empty;
			}
		}
		return pPool;
	}

	protected void StopAliveParticle(bool bClear)
	{
		if (m_pAlivingParticle != null)
		{
			m_pAlivingParticle.Stop(false);
			m_pAlivingParticle.enableEmission = false;
			if (bClear)
			{
				m_pAlivingParticle.Clear(false);
			}
		}
	}

	protected void PlayAliveParticle()
	{
		if (m_pAlivingParticle != null)
		{
			m_pAlivingParticle.Play(false);
			m_pAlivingParticle.enableEmission = true;
		}
	}

	// Anti air caller
	public override bool CanAttackUnity(BaseUnity pUnity)
	{
		if (!base.CanAttackUnity(pUnity) || (!m_AttackFlyer && pUnity.IsFlying()))
		{
			return false;
		}

		return true;
	}

	// Called before attack is executed, just in controller
	public virtual void OnAttackOutOfRange()
	{

	}

	/// <summary>
	/// Looks up the first Animation in the children once and caches it.
	/// </summary>
	public override Animation GetAnimation()
	{
		if (m_pAnimation == null)
		{
			m_pAnimation = this.gameObject.GetComponentInChildren<Animation>();
		}

		return m_pAnimation;
	}

	public BaseCamera GetCurrentCamera()
	{
		if (m_characterCamera == null)
		{
			m_characterCamera = GameWorld.GetInstance().GetMainCamera();
		}

		return m_characterCamera;
	}

	public virtual void SetIsSelected(bool state)
	{
		m_bIsSelected = state;
	}

	public void SelectTarget(GameObject pUnity, float fDelay = 0)
	{}
}
