/*
 * Implements a hero skill that fires a forward blast whose width, depth and damage grow with the
 * number of enemies around the owner. Use plays the animation. For the player's unit, Use also
 * runs a hit probe and, if that finds nothing, turns the hero toward a target. The animation event
 * OnAnimationBlastWave then computes the factor, and Explode spawns the effect, resizes the box
 * and probes again to deal the damage. Every probe runs through WaitColliderAndDoSomething: it
 * enables the trigger box, lets OnTriggerEnter fill the shared m_lGambHitEnemy list over two fixed
 * steps, then disables the box and calls back. m_pParticle is shared between Explode, the damage
 * coroutine and OnPlayerDie.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class SkillBlastWave : ConsumableSkill
{
    /// <summary>
    /// The "&lt;Level&gt;" token is replaced in Explode with the value of GetLevelForDepth, 1 to 3.
    /// </summary>
    public const string FX_EXPLOSION     = "Hero06/FX_Hero_06_Skill_03_Hadouken_lvl<Level>";  
	public const string AUDIO_ACTIVATION = "stancechanger-hero-blastwave";

	protected EncodedFloat m_fRangeDepth;
	protected EncodedFloat m_fRangeWidth;
	protected EncodedInt m_iUnitGroupAmount;
	protected EncodedFloat m_fUnitsSearchRange;
	protected EncodedFloat m_fBonusPerGroup;
	protected EncodedFloat m_fMaxBonus;

	protected ParticlePoolObject m_pParticle;

	/// <summary>
	/// Trigger box added to this object once, then kept disabled except during a probe.
	/// </summary>
	protected BoxCollider m_pGambColliderHitArea;
	protected bool m_bGambColliderIgnoreBarriers;
	/// <summary>
	/// Filled by OnTriggerEnter and cleared at the start of each probe, so a probe callback sees
	/// only the units gathered since the latest probe began.
	/// </summary>
	protected readonly List<BaseUnity> m_lGambHitEnemy = new List<BaseUnity>(16);  // Size 16 ya que es el máximo que podemos atacar

	protected bool m_bLookAtTarget;

    public SkillBlastWave()
    {
    }

	/// <summary>
	/// For non-player heroes, Use sets m_bLookAtTarget, and the hero keeps facing its target every
	/// frame until the animation event clears the flag.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if (m_bLookAtTarget && GetHero() != null)
		{
			// actualizar la dirección del personaje con respecto a la posición del objetivo
			BaseUnity pTarget = GetHero().TargetUnity;
			if (pTarget != null)
			{
				GetHero().LookAtPoint(pTarget.GetPosition());
			}
		}
	}

    public override SkillType GetSkillType()
    {
        return SkillType.BlastWave;
    }

    /// <summary>
    /// The collider and rigidbody setup runs only when no box exists yet, so calling Initialize
    /// again keeps the same components.
    /// </summary>
    public override void Initialize(BaseUnity pOwner)
	{
        base.Initialize(pOwner);
        SetUseMode(SkillUseMode.Activation);

        // Solo la primera vez
		if (m_pGambColliderHitArea == null)
		{
	        m_pGambColliderHitArea = gameObject.AddComponent<BoxCollider>();
	        m_pGambColliderHitArea.isTrigger = true;

	        // Hay que ponerle uno sólido, dependiendo del tipo de hitbox que queramos,
	        // sino los triggers no detectan nada
	        if (rigidbody == null)
	        {
	            Rigidbody pRigidBody = gameObject.AddComponent<Rigidbody>();
	            pRigidBody.useGravity = false;
	            pRigidBody.isKinematic = true;
	        }

	        m_pGambColliderHitArea.enabled = false;
	        // Moves this object onto the owner, because the box's local origin is the start of the
	        // blast area.
	        GetTransform().position = m_pOwner.GetTransform().position;
		}

        // Non-player heroes get a base-sized box here, while the player's box is sized in
        // CheckHitTarget before each probe.
        if (!GetHero().IsPlayersUnit())
        {
            SetColliderSize(m_fRangeWidth, m_fRangeDepth);
        }

		if (m_pData.HasValue)
		{
	        LoadSounds(new string[]
	        {
	            AUDIO_ACTIVATION,
	        });
		}
    }

    public override void LoadAttributes(SkillType pType)
	{
        base.LoadAttributes(pType);

        if (m_pData.HasValue)
		{
	        var pData = m_pData.Value;
	        // Depth reuses the skill range, while width and search range take their bonus values
	        // times 5, so a bonus of 4 gives 20 units. Bonuses 04 and 05 are percentages, so 10
	        // becomes 0.1.
	        m_fRangeDepth = m_fSkillRange;
	        m_fRangeWidth = pData.GetAttributeBonus01() * 2f * 2.5f;
	        m_iUnitGroupAmount = Mathf.RoundToInt(pData.GetAttributeBonus02());
	        m_fUnitsSearchRange = pData.GetAttributeBonus03() * 2f * 2.5f;
	        m_fBonusPerGroup = pData.GetAttributeBonus04() * 0.01f;
	        m_fMaxBonus = pData.GetAttributeBonus05() * 0.01f;
		}
    }

    public override bool Use()
	{
		// For the player's unit, the probe below is started right after the animation, before the
		// blast event fires.
		GetHero().USESKILLAction(GetAnimationName());
		GetHero().SetAnimation(GetAnimationName(), false, true, false);
		PlaySound(AUDIO_ACTIVATION, 0.2f);

		// solo el player debe chequear los enemigos, y solo la primera vez
		if (GetHero().IsPlayersUnit())
		{
			CheckHitTarget();
		}
		else
		if (GetHero().TargetUnity != null)
		{
			m_bLookAtTarget = true;
		}

		// Clears the previous effect reference, and the die delegate despawns any effect spawned
		// later if the owner dies.
		m_pParticle = null;
		GetOwner().SetDieDelegate(OnPlayerDie);
        return base.Use();
    }

    /// <summary>
    /// For a StanceChanger in the Mental stance, a probe runs with the box's current size, and the
    /// skill is used only if at least one enemy was inside.
    /// </summary>
    protected override void OnCheckDefenderSkill()
    {
        base.OnCheckDefenderSkill();

        if (GetHero() is StanceChanger)
        {
            var pStanceChanger = (StanceChanger)GetHero();
            if (pStanceChanger.GetStance() == StanceChanger.STANCE.Mental)
            {
                StartCoroutine(WaitColliderAndDoSomething(() =>
                {
                    if (m_lGambHitEnemy.Count > 0)
                    {
                        Use();
                    }
                }));
            }
        }
    }

	public float GetBaseWidth() { return m_fRangeWidth; }
	public float GetBaseDepth() { return m_fRangeDepth; }

    protected virtual string GetAnimationName() { return "Skill_BlastWave"; }

    // EVENTO

	public void OnAnimationBlastWave()
	{
        ResetCooldown();
        m_bLookAtTarget = false;

        var fFactor = CalculateFactor();
        Explode( fFactor );
    }

	// las unidades se multiplican por 2 para que se vea como si fueran 2.5 como en iOS
	public float CalculateFactor()
    {
		float fFactor = 1f;

	    if (m_pOwner != null)
	    {
			float fAttackRange = m_fUnitsSearchRange;
			if (!GetHero().IsPlayersUnit())
			{
		        fAttackRange *= 2f;
		    }

	        var pEnemies = IAHelper.GetEnemiesAround(m_pOwner.GetPosition(), fAttackRange, m_pOwner.GetUnityTeam(), GetHero().GetAlliesLayer());
	        int iUnitsAround = pEnemies.Count - 1;

	        // El CPU es el doble de fuerte que el player, de manera que entonces el CPU entonces
	        // necesita la misma cantidad de unidades que el player, pero con el doble de fuerza
	        if (!GetHero().IsPlayersUnit())
	        {
	            iUnitsAround *= 2;
	        }

	        // en el juego real no se redondea hacia arriba
	        int iBonusIndex = Mathf.FloorToInt(iUnitsAround / m_iUnitGroupAmount);
	        float fBonus = iBonusIndex * m_fBonusPerGroup;
	        // Caps the bonus so the factor never exceeds 1 plus m_fMaxBonus.
	        fBonus = Mathf.Min(fBonus, m_fMaxBonus);
	        fFactor += fBonus;
		}

		return fFactor;
    }

    /// <summary>
    /// Scales width, depth and damage by the same factor, so a factor of 1.2 makes the area and the
    /// damage 20% larger.
    /// </summary>
    protected void Explode(float fFactor)
    {
    	if (m_pOwner == null)
	    	return;

		float fBlastWidth = m_fRangeWidth * fFactor;
		float fBlastDepth = m_fRangeDepth * fFactor;
		float fDamage	  = m_fSkillDamage * fFactor;

		int iLevel = GetLevelForDepth(fBlastDepth);

		// FX
		var sParticleName = FX_EXPLOSION.Replace("<Level>", iLevel.ToString());
		var pParticlePool = DorvenexPools.GetPoolParticle(sParticleName);
		if (pParticlePool != null)
		{
			var pParticle = pParticlePool.Spawn<ParticlePoolObject>();
			pParticle.SetSize(fFactor);

			var vParticlePos = m_pOwner.GetPosition();
			var vParticleRot = GetHero().GetTransform().rotation;

			if (GetHero() is StanceChanger)
			{
				var pStanceChanger = (StanceChanger)GetHero();
				// A StanceChanger emits the effect from its own blast point instead of the owner's
				// position.
				vParticlePos = pStanceChanger.GetBlastWavePoint().position;
			}

			vParticleRot = GetHero().GetTransform().rotation;

			pParticle.GetTransform().position = vParticlePos;
			pParticle.GetTransform().rotation = vParticleRot;

			// An instant hit has no duration to drive the effect, so an effect without a positive
			// lifetime gets 1 second.
			if (IsInstantHit() && pParticle.m_lifeTime <= 0f)
			{
				pParticle.SetLifeTime(1f);
			}

			m_pParticle = pParticle;
		}

		if (m_pGambColliderHitArea != null)
		{
			// The damage box must match the scaled blast, so it is resized before the probe that
			// selects the victims.
			SetColliderSize(fBlastWidth, fBlastDepth);
			WaitColliderAndDealDamage(fDamage);
		}
    }

    /// <summary>
    /// A duration of zero or less counts as instant. Anything longer is dealt over time by
    /// DealDamageOverTime.
    /// </summary>
    public bool IsInstantHit()
    {
    	var fDuration = m_fSkillDuration;
    	if (fDuration < 0f || Mathf.Approximately(fDuration, 0f))
    	{
    		return true;
    	}

    	return false;
    }

	protected void MoveParticle(ParticlePoolObject pParticle, float fDepth)
	{
	    var vPos = GetTransform().position;
	    var vPosFinal = vPos;

	    pParticle.GetTransform().position = vPos;
		pParticle.GetTransform().rotation = GetTransform().rotation;

		vPosFinal += pParticle.GetTransform().forward * fDepth;

		var fTime = m_fSkillDuration;

		pParticle.SetLifeTime(fTime);

		AnimatePosition.Do(pParticle.gameObject,
			                    EZAnimation.ANIM_MODE.To,
			                    vPosFinal,
			                    EZAnimation.linear,
			                    m_fSkillDuration,
			                    0f);
	}

	protected void SetColliderSize(float fWidth, float fDepth)
	{
	    if (m_pGambColliderHitArea != null)
	    {
	        // este area debe ser gigante en la dirección Y sino la caja no detectará nada
	        m_pGambColliderHitArea.size = new Vector3(fWidth, 50f, fDepth);
	        m_pGambColliderHitArea.center = new Vector3(0f, 0f, fDepth * 0.5f);
	    }
	}

	/// <summary>
	/// The callback runs after two fixed steps, once triggers have reported.
	/// m_bGambColliderIgnoreBarriers applies only during this window and is reset before the
	/// callback.
	/// </summary>
	protected IEnumerator WaitColliderAndDoSomething( System.Action del, bool bIgnoreBarriers = false)
	{
		m_pGambColliderHitArea.enabled = true;
		m_lGambHitEnemy.Clear();

		// @note esto es necesario incluso si hacemos un FixedUpdate manualmente,
		// la caja muestra cierto movimiento aun cuando queremos que se actualice instantaneamente, por eso movemos
		// la posición un poco renderizándola, y luego colocándola de nuevo
		Vector3 vGambPositionMove = new Vector3 (0f, 9999f, 0f);
		m_bGambColliderIgnoreBarriers = bIgnoreBarriers;

		// Moving the object away and back forces the physics step to register a fresh overlap, so
		// OnTriggerEnter fires for units already inside the box.
		GetTransform().Translate(vGambPositionMove);  			yield return new WaitForFixedUpdate();
		GetTransform().Translate(vGambPositionMove* -1f); // el movimiento forzado a la caja.

		yield return new WaitForFixedUpdate(); // para que la caja detecte la posición del BoxCollider

		m_pGambColliderHitArea.enabled = false;
		m_bGambColliderIgnoreBarriers = false;
		del();
	}

	/// <summary>
	/// The enemies list is copied for the over-time case, so later probes that clear
	/// m_lGambHitEnemy do not affect the running damage.
	/// </summary>
	protected void WaitColliderAndDealDamage(float fTotalDamage)
	{
		StartCoroutine(WaitColliderAndDoSomething(() =>
        {
            if (IsInstantHit())
            {
                for (int i = 0; i < m_lGambHitEnemy.Count; ++i)
                {
                    ApplyDamage(m_lGambHitEnemy[i], fTotalDamage);
                }
            }
            else
            {
                StartCoroutine(DealDamageOverTime(fTotalDamage, m_lGambHitEnemy.ToArray()));
            }
        }));
	}

	protected IEnumerator DealDamageByTime(float fDamage, BaseUnity[] vEnemies)
	{
		int iHitCount = 0;
		float fTolerance = m_fRangeWidth;  // para que la onda cubra lo que cubre la caja
		float fLatestDistance = -1f;

		var vInitialPos = GetPosition();

		while (iHitCount < vEnemies.Length && m_pParticle != null && m_pParticle.IsAlive())
		{
			float fWalkedDistance = Vector3.Distance(m_pParticle.GetPosition(), vInitialPos);
			fWalkedDistance += fTolerance;

			if (Mathf.Approximately(fLatestDistance, fWalkedDistance))
			{
				break;
			}

			fLatestDistance = fWalkedDistance;

			for (int i = 0; i < vEnemies.Length; ++i)
			{
				BaseUnity pTarget = vEnemies[i];
				if (pTarget != null)
				{
					float fDistance = Vector3.Distance(pTarget.GetPosition(), vInitialPos);
					if (fDistance <= fWalkedDistance)
					{
						ApplyDamage(pTarget, fDamage);
						vEnemies[i] = null;
						iHitCount++;
					}
				}
			}

			yield return null;
		}

		// si llegamos aqui es porque la particula ya no existe o el tiempo termino y no detecto alguna colision o bien ya todos fueron destruidos,
		// de todos modos, todos los que quedaron sin efecto... los destruimos.
		for (int i = 0; i < vEnemies.Length; ++i)
		{
			ApplyDamage(vEnemies[i], fDamage);
		}

		yield break;
	}

	/// <summary>
	/// Each tick deals fDamage times the elapsed fraction of the duration, capped by what remains,
	/// and stops when the total reaches fDamage. For example, 100 damage over 2 seconds at
	/// 0.1-second ticks gives about 5 per tick for about 20 ticks. Every living enemy in the array
	/// takes each tick, so each one receives up to the full amount.
	/// </summary>
	protected IEnumerator DealDamageOverTime(float fDamage, BaseUnity[] vEnemies)
	{
		float fTotalDuration = m_fSkillDuration;
		float fDamageInterval = 0.1f; // 10 hits por segundo
		float fRemainingDamage = fDamage;

		var pAttacker = GetHero();
		var fLastestAttackTime = Time.time;
		DamageType eDamageType = DamageType.BACKUP_07 | DamageType.GEOMETRIC_ATTACK | DamageType.TRUE_DAMAGE;

		// Waits one frame first, so the first tick measures its elapsed time from the frame the
		// coroutine started.
		yield return null;

		do
		{
			// @note Durante este CD, cada 0.1 segundos el héroe dará daño a cada enemigo de rango.
			// 		Lo que queremos es que el daño incremente con el tiempo... es decir...
			// 		daño = (fDamage/fTotalDuration) * tiempo

			// hit damage
			var fElapsed = Time.time - fLastestAttackTime;
			var fRatio = fElapsed / fTotalDuration;
			var fAmountToDamage = Mathf.Lerp(0f , fDamage, fRatio);
			fAmountToDamage = Mathf.Min(fAmountToDamage, fRemainingDamage);
			fRemainingDamage -= fAmountToDamage;

			if (vEnemies != null && vEnemies.Length > 0)
			{
				for (int i = 0; i < vEnemies.Length; ++i)
				{
					BaseUnity pTarget = vEnemies[i];
					if (pTarget != null && pTarget.IsAlive())
					{
						pTarget.TakeDamage(-fAmountToDamage, pAttacker.GetTransform().position, eDamageType, ATTACK_TYPE.SKILL_ATTACK, pAttacker);
					}
				}
			}

			fLastestAttackTime = Time.time;

			yield return new WaitForSeconds(fDamageInterval);
		}
		while (fRemainingDamage > 0f);

		// Ends the visual and removes the die delegate once all damage is dealt, so both have the
		// same lifetime as the effect.
		if (m_pParticle != null)
		{
			m_pParticle.Despawn(false);
			m_pParticle = null;
		}

		GetOwner().RemoveDieDelegate(OnPlayerDie);
	}

	/// <summary>
	/// Dead or missing targets are ignored, so calling this again for a target that already died
	/// has no effect.
	/// </summary>
	protected void ApplyDamage(BaseUnity pTarget, float fDamage)
	{
		if (m_pOwner != null && pTarget != null && pTarget.IsAlive())
		{
			var eDamageType = DamageType.GEOMETRIC_ATTACK | DamageType.TRUE_DAMAGE;
			m_pOwner.ApplyDamage(pTarget, -fDamage, m_pOwner.GetPosition(), eDamageType, ATTACK_TYPE.SKILL_ATTACK);
		}
	}

    /// <summary>
    /// Only living units from other teams are gathered, indestructible buildings are never
    /// gathered, and barriers are skipped only while the probe asks for that.
    /// </summary>
    protected void OnTriggerEnter(Collider pOther)
    {
    	if (pOther != null)
    	{
    		var pUnit = pOther.GetComponent<BaseUnity>();
    		if (pUnit != null && pUnit.IsAlive() && !pUnit.IsSameTeam(m_pOwner.GetUnityTeam()))
    		{
    			if (!(pUnit is IIndestructibleBuilding))
    			{
    				// en caso de necesitar solo unidades en el area
    				if (m_bGambColliderIgnoreBarriers)
    				{
    					if (pUnit.GetUnityType() != UnityType.Barrier)
    					{
    						m_lGambHitEnemy.Add(pUnit);
    					}
    				}
    				else
    				{
    					m_lGambHitEnemy.Add(pUnit);
    				}
				}
			}
		}
    }

	/// <summary>
	/// The player's probe ignores barriers. If no unit is inside the box, the hero turns toward the
	/// target unit when it is not a barrier. Otherwise it turns toward the main hall, then the boss
	/// main hall, then the nearest building. If none of these exist, it looks at the world origin.
	/// </summary>
	protected void CheckHitTarget()
	{
		SetColliderSize(m_fRangeWidth, m_fRangeDepth);
		bool bIgnoreBarriers = true;

		StartCoroutine(WaitColliderAndDoSomething(() =>
        {
            if (m_lGambHitEnemy.Count == 0)
            {
                var vDirection = Vector3.zero;
                var pTarget = GetHero().TargetUnity;

                if (pTarget != null && pTarget.GetUnityType() != UnityType.Barrier)
                {
                    vDirection = GetHero().GetTargetPosition().Value;
                }
                else
                {
                    Transform pTransformTarget = null;
                    var pTargetBuilding = BuildingsInfoManager.GetInstance().GetActiveBuildingFirst(BUILDING_TYPE.MainHall);
                    if (pTargetBuilding != null)
                    {
                        pTransformTarget = pTargetBuilding.GetTransform();
                    }
                    else
                    {
                        pTargetBuilding = BuildingsInfoManager.GetInstance().GetActiveBuildingFirst(BUILDING_TYPE.MainHallBoss);
                        if (pTargetBuilding != null)
                        {
                            pTransformTarget = pTargetBuilding.GetTransform();
                        }
                        else
                        {
                            var pUnitTarget = GetNearestUnit();
                            if (pUnitTarget != null)
                            {
                                pTransformTarget = pUnitTarget.GetTransform();
                            }
                        }
                    }

                    if (pTransformTarget != null)
                    {
                        vDirection = pTransformTarget.position;
                    }
                }
                m_pOwner.LookAtPoint(vDirection);
            }
        }, bIgnoreBarriers));
	}

	/// <summary>
	/// Returns the nearest living building that is not a barrier, an indestructible building or a
	/// fake drop area, or null if none qualifies. The first valid building seeds the minimum
	/// distance.
	/// </summary>
	protected BaseUnity GetNearestUnit()
	{
		BaseUnity pTarget = null;
		var pUnits = GameWorld.GetUnitsManager().GetBuildingsArray();
		if (pUnits != null)
		{
			float fMinDistance = 0f;
			BaseBuilding pMinUnit = null;
			var vHeroPos = GetHero().GetPosition();
			for (int i = 0; i < pUnits.Length; ++i)
			{
				var pUnit = pUnits[i];
				if (pUnit != null && pUnit.IsAlive())
				{
					if (pUnit.IsBarrier() ||
						pUnit is IIndestructibleBuilding)
					{
						continue;
					}

					if (pUnit.IsFakeDropArea())
					{
						continue;
					}

					bool bFound = false;
					float fDistance = Vector3.Distance(vHeroPos, pUnit.GetTransform().position);
					if (pMinUnit == null)
					{
						bFound = true;
					}
					else
					if (fDistance < fMinDistance)
					{
						bFound = true;
					}

					if (bFound)
					{
						fMinDistance = fDistance;
						pMinUnit = pUnit;
				  }
				}
			}

			pTarget = pMinUnit;
		}

		return pTarget;
	}

	/// <summary>
	/// Finds the highest threshold that fDepth reaches and adds 1. For example, 40 gives 1, 55
	/// gives 2 and 70 gives 3.
	/// </summary>
	public static int GetLevelForDepth(float fDepth)
	{
		var vDepths = new float[]{50f, 60f};

		int iLevel = 0;
		for (int i = vDepths.Length -1; i >= 0; i--)
		{
			if (fDepth >= vDepths[i])
			{
				iLevel = i + 1;
				break;
			}
		}
		iLevel += 1;
		return iLevel;
	}

    /// <summary>
    /// Registered as the owner's die delegate in Use, so an effect spawned in Explode is despawned
    /// if the owner dies.
    /// </summary>
    void OnPlayerDie (BaseUnity pUnity)
    {
    	if (m_pParticle != null)
    	{
			m_pParticle.Despawn(false);
			m_pParticle = null;
		}
    }
}
