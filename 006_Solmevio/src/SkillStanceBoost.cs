/*
 * Gives a stance-changing hero a passive buff that depends on its stance. In Combat stance it sets
 * a critical chance and multiplier on the hero and attaches a glow FX; in Mental stance it adds
 * armor to nearby units of the same team. Update counts down the cooldown, and once the skill is
 * available it registers for kill and stance-change events and applies the buff for the current
 * stance. UpdateBuffState always cancels both buffs before applying one. Armor is handed out
 * either by a trigger capsule, when the duration is 0 or less, or by a coroutine that scans,
 * buffs, waits and strips in cycles. m_lAffectedUnits and m_dEffectsDictionary track who holds the
 * bonus and which FX, so that each bonus is taken off exactly once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stance boost skill
/// Boosts hero unity stats with a fixed range area arount its position:
///   - Combat mode: It has a fixed time and a cool down, after activating the presence of the hero alerts the soldiers and increase critical chance and do more harm during that period.
///   - Mental mode: It boosts the armor of allied units around the hero
/// </summary>
public class SkillStanceBoost : BaseSkill
{
    //Combat (toggled)
    protected EncodedFloat   m_fCritcalChance;
    protected EncodedFloat   m_fCritcalDamage;

    //Mental 
    protected EncodedFloat   m_fArmorBonus;

    public const string FX_BOOST_HERO = "Hero06/FX_Hero_06_Skill_04_Hero_Illumination";
    public const string FX_ARMOR_BUFF = "Hero06/FX_Hero_06_Skill_04_Minion";

    /// <summary>
    /// Set only when the owner is a StanceChanger; without it Update does nothing and no buff is
    /// ever applied.
    /// </summary>
    protected StanceChanger m_pStanceChager;

    /// <summary>
    /// Controls if stance changer can activate his boost
    /// </summary>
    protected bool m_bEnabled;

    protected Collider m_pArmorAuraCollider;
    /// <summary>
    /// Units that currently carry the armor bonus; the list makes both the add and the removal
    /// happen at most once per unit.
    /// </summary>
    protected readonly List<BaseUnity> m_lAffectedUnits = new List<BaseUnity>(15);
    /// <summary>
    /// FX spawned on each buffed unit, looked up when the bonus is removed so that FX can be
    /// despawned.
    /// </summary>
    private readonly Dictionary<BaseUnity, ParticlePoolObject> m_dEffectsDictionary = new Dictionary<BaseUnity, ParticlePoolObject>();
    /// <summary>
    /// Handle of the running scan coroutine; null means no scan is running.
    /// </summary>
    protected UnityEngine.Coroutine m_pCoroutineArmor;

    private SpawnPool m_pAuraEffectPool;

    protected ParticlePoolObject m_pParticleHero;

    protected virtual void Update()
    {
        // The owner's data must be loaded and the owner a living StanceChanger.
        if (m_pData.HasValue && m_pStanceChager != null && m_pStanceChager.IsAlive())
        {
            if (!m_bIsAvailable)
            {
                ProgressCooldown(Time.deltaTime);
            }
            else if(!m_bEnabled)
            {
                m_bEnabled = true;

                // Each event is removed before it is added, so the handler is never registered
                // twice.
                RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnEnemyKilled, OnEnemyKilled);
                RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyKilled, OnEnemyKilled);

                RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnHeroChangeStance, OnHeroChangeStance);
                RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroChangeStance, OnHeroChangeStance);

                // Applies the buff for whatever stance the hero holds at the moment the skill
                // becomes available.
                UpdateBuffState();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the critical values, the hero FX and every ally's armor bonus when the component
        // is destroyed.
        CancelBuffs();
    }

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);
        ResetCooldown();
        m_bEnabled = false;

        if (m_pData.HasValue)
        {
            if (pOwner is StanceChanger)
            {
                m_pStanceChager = (StanceChanger)pOwner;
            }

            if (IsUseCollider())
            {
                CreateCollider();
            }
        }
    }

    public override SkillType GetSkillType()
    {
        return SkillType.StanceBoost;
    }
    
    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);

        if (m_pData.HasValue)
        {
            UnitData pUnitData      = m_pData.Value;
            // Bonus 01 is a percentage: 25 gives a 0.25 critical chance.
            m_fCritcalChance        = (float)pUnitData.GetAttributeBonus01()*0.01f;
            m_fCritcalDamage        = (float)pUnitData.GetAttributeBonus02();
            // The flat armor added to each buffed ally comes from the skill's own armor value.
            m_fArmorBonus           = (float)pUnitData.GetArmor();
        }
    }

    //----------------------------------------------
    //      Auxiliar logic
    //----------------------------------------------

    protected void UpdateBuffState()
    {
        if (m_pStanceChager != null)
        {
            StanceChanger.STANCE eNewState = m_pStanceChager.GetStance();

            //Cancel previous values as soon as possible!
            CancelBuffs();

            // Stances other than Combat and Mental get no buff, only the cancel above.
            if (eNewState == StanceChanger.STANCE.Combat)
            {
                ApplyBuffCombat();
            }else if (eNewState == StanceChanger.STANCE.Mental)
            {
                ApplyBuffMental();
            }
        }
    }

    /// <summary>
    /// Stops every buff and cancels all effects
    /// </summary>
    public void CancelBuffs()
    {
        // Clears both stances' effects, so it is safe to call whichever stance was active.
        DespawnFXBoostCombat();

        if (m_pStanceChager != null)
        {
            m_pStanceChager.CancelCritical();
        }

        // Turning the aura off also strips the armor from every affected ally.
        SetColliderEnabled(false);
    }

    protected void ApplyBuffCombat()
    {
        SpawnFXBoostCombat();
        m_pStanceChager.SetCritical((float)m_fCritcalChance, (float)m_fCritcalDamage);
    }

    protected void ApplyBuffMental()
    {
        // Mental stance only switches on the aura, by collider or by scan; the armor itself is
        // given per unit in SetArmorBuff.
        SetColliderEnabled(true);
    }

    //----------------------------------------------
    //      RENRENOR Events
    //----------------------------------------------

    protected void OnHeroChangeStance(RenrenorTriggerEvent pEvent)
    {
        UpdateBuffState();
    }

    protected void OnEnemyKilled(RenrenorTriggerEvent pEvent)
    {
        BaseUnity pEnemy = pEvent.GetParam<BaseUnity>(0);
        if (pEnemy != null)
        {
            
            // The owner's death cancels every buff and unregisters all of this component's events.
            if (pEnemy == m_pStanceChager)
            {
                CancelBuffs();
                RenrenorTriggerManager.RemoveEvent(this);
            }else
            {
                // Any other killed unit loses its bonus so that it does not stay in the affected
                // list.
                SetArmorBuff(pEnemy, false);
            }
        }
    }

    //----------------------------------------------
    //      Combat logic
    //----------------------------------------------

    public void SpawnFXBoostCombat()
    {
        // Only one hero FX exists at a time; calling this again while it is shown does nothing.
        if (m_pParticleHero == null)
        {
            SpawnPool pool = DorvenexPools.GetPoolParticle(FX_BOOST_HERO);
            if (pool != null)
            {
                m_pParticleHero = pool.Spawn<ParticlePoolObject>();
                if (m_pParticleHero != null)
                {
                    m_pParticleHero.GetTransform().parent = GetOwnerTransform();

                    Vector3 vPos = Vector3.zero;
                    Transform pHeroHead = m_pStanceChager.GetHead();
                    // Without a head transform the FX sits at half the hero's height.
                    if (pHeroHead == null)
                    {
                        pHeroHead = GetHero().GetTransform();
                        vPos.y = GetHero().GetHeightAsVector3().y * 0.5f;
                    }
                    else
                    {
                        m_pParticleHero.GetTransform().parent = pHeroHead;

                        // Dividing by the head's world x scale makes up for a scaled head bone: at
                        // a scale of 0.5 the local offset becomes 2.
                        float fParticleScaleCorrection = pHeroHead.lossyScale.x;
                        vPos += pHeroHead.up * (1f / fParticleScaleCorrection);
                    }

                    m_pParticleHero.GetTransform().localScale = Vector3.one;
                    m_pParticleHero.GetTransform().localPosition = vPos;
                }
            }
        }
    }

    public void DespawnFXBoostCombat()
    {
        if (m_pParticleHero != null)
        {
            m_pParticleHero.Despawn();
            m_pParticleHero = null;
        }
    }

    //----------------------------------------------
    //     Mental
    //----------------------------------------------

    public void SetColliderEnabled(bool bEnabled)
    {
        if (m_pArmorAuraCollider != null)
        {
            // The collider exists only in collider mode, so in scan mode this step is skipped.
            m_pArmorAuraCollider.enabled = bEnabled;
        }

        if (bEnabled)
        {
            // In scan mode the born-event handler and the coroutine take the collider's place.
            if (!IsUseCollider())
            {
                SetTriggersEnabled(true);
            }
        }else
        {
            if (!IsUseCollider())
            {
                SetTriggersEnabled(false);
            }
            // Whichever mode is active, switching off removes the bonus from every unit currently
            // buffed.
            CancelAllyBuffs();
        }
    }

    protected void CancelAllyBuffs()
    {
        // Walks backwards because SetArmorBuff removes each unit from this list while the loop
        // runs.
        for (int i = m_lAffectedUnits.Count - 1; i >= 0; i--)
        {
            BaseUnity pFriend = m_lAffectedUnits[i];
            if (pFriend != null)
            {
                SetArmorBuff(pFriend, false);
            }
        }
    }

    /// <summary>
    /// Applies or removes armor buff for this unit, if necesary
    /// </summary>
    protected void SetArmorBuff(BaseUnity pUnity, bool bEnabled)
    {
        if (m_pOwner == null || pUnity == null)
        {
            return;
        }

        // Units of other teams, and the owner itself, are never buffed.
        if (!pUnity.IsSameTeam(m_pOwner.GetUnityTeam()))
        {
            return;
        }

        if (pUnity == m_pOwner)
        {
            return;
        }

        bool bUpdateVisuals = true;

        // Barriers and indestructible buildings get no FX; any bonus they hold is still tracked
        // through the list.
        if (pUnity.GetUnityType() == UnityType.Barrier) 
        {
            bUpdateVisuals = false;
        }

        if (pUnity is IIndestructibleBuilding) //Can't change indestructible buildings
        {
            bUpdateVisuals = false;
        }
        
        float fArmorBonus = (float)m_fArmorBonus;
        if (bEnabled)
        {
            // The Contains check stops a unit found by repeated scans or trigger entries from
            // stacking the bonus: armor 20 with a bonus of 5 becomes 25 only once.
            if (!m_lAffectedUnits.Contains(pUnity))
            {
                m_lAffectedUnits.Add(pUnity);
                float fNewArmor = pUnity.GetArmor() + fArmorBonus;
                pUnity.SetArmor(fNewArmor);
                
                if (bUpdateVisuals)
                {
                    SpawnPool pool = GetAuraEffectPool();
                    ParticlePoolObject pParticle = null;

                    if (pool != null)
                    {
                        pParticle = pool.Spawn<ParticlePoolObject>();
                    }

                    if (pParticle != null)
                    {
                        Vector3 vPosition = pUnity.GetTransform().position;
                        Vector3 vHeight = pUnity.GetHeightAsVector3();
                        pParticle.GetTransform().parent = pUnity.GetTransform();
                        vPosition.y += vHeight.y * 0.5f; //Minion FX

                        // Buildings get an FX sized to half their height.
                        if (pUnity is BaseBuilding)
                        {
                            pParticle.SetSize(vHeight.y*0.5f);
                        }

                        //Spawn FX
                        pParticle.GetTransform().position = vPosition;
                        m_dEffectsDictionary.Add(pUnity, pParticle);
                    }
                }
            }
        }else
        {
            // Subtracts only if the unit was buffed, taking off the same bonus it was given, so 25
            // returns to 20.
            if (m_lAffectedUnits.Remove(pUnity))
            {
                pUnity.SetArmor(pUnity.GetArmor() - fArmorBonus);

                ParticlePoolObject pParticle;
                // The dictionary entry is removed only after a non-null FX is despawned.
                if (bUpdateVisuals && m_dEffectsDictionary.TryGetValue(pUnity, out pParticle))
                {
                    if (pParticle != null)
                    {
                        pParticle.Despawn();
                        m_dEffectsDictionary.Remove(pUnity);
                    }
                }
            }
        }
    }

    public void CreateCollider()
    {
        if (m_pArmorAuraCollider == null)
        {
            // A capsule centred on the hero with the skill range as its radius marks the aura
            // area.
            CapsuleCollider pBoxCollider = GetGameObject().AddComponent<CapsuleCollider>();

            pBoxCollider.isTrigger = true;
            // The very tall capsule means a unit's height does not affect whether it is inside.
            pBoxCollider.height = 9999; //infinite height
            pBoxCollider.radius = m_fSkillRange;
            m_pArmorAuraCollider = pBoxCollider;
            // The aura starts switched off; Mental stance turns it on through ApplyBuffMental.
            SetColliderEnabled(false);
        }
    }

    protected void OnTriggerEnter(Collider pOther)
    {
        BaseUnity pTarget = pOther.GetComponent<BaseUnity>();
        if (pTarget != null)
        {
            if (m_pOwner != null)
            {
                // Team and owner checks happen in SetArmorBuff; this step only excludes
                // indestructible buildings.
                if (IsTargetValid(pTarget))
                {
                    SetArmorBuff(pTarget, true);
                }
            }
        }
    }

    protected void OnTriggerExit(Collider pOther)
    {
        BaseUnity pTarget = pOther.GetComponent<BaseUnity>();
        if (pTarget != null)
        {
            if (m_pOwner != null)
            {
                if (IsTargetValid(pTarget))
                {
                    SetArmorBuff(pTarget, false);
                }
            }
        }
    }

    /// <summary>
    /// Indestructible buildings can't receive the buff
    /// </summary>
    protected bool IsTargetValid(BaseUnity pTarget)
    {
        bool bIsValid = true;
        
        if (pTarget is IIndestructibleBuilding)//Can't change indestructible buildings
        {
            bIsValid = false;
        }

        return bIsValid;
    }

    //----------------------------------------------
    //         Auxiliar methods
    //----------------------------------------------

    public SpawnPool GetAuraEffectPool()
    {
        if (m_pAuraEffectPool == null)
        {
            // The pool is fetched once and cached for all later FX spawns.
            m_pAuraEffectPool = DorvenexPools.GetPoolParticle(FX_ARMOR_BUFF, 15, 30);
        }

        return m_pAuraEffectPool;
    }

    /// <summary>
    /// Controls incomming events
    /// </summary>
    protected void SetTriggersEnabled(bool bEnabled)
    {
        // Always unregistered first, so enabling twice cannot add a second handler.
        RenrenorTriggerManager.RemoveEvent(RenrenorTriggerManager.EVENT.OnEnemyBorn, OnEnemyBorn);
        if (bEnabled)
        {
            RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyBorn, OnEnemyBorn);
            // The scan coroutine starts only if one is not already running.
            if (m_pCoroutineArmor == null)
                m_pCoroutineArmor = StartCoroutine(CheckAlliesInRange());
        
            
        }
        else
        {
            if (m_pCoroutineArmor != null)
            {
                StopCoroutine(m_pCoroutineArmor);
            }
            m_pCoroutineArmor = null;
        }

    }


    protected void OnEnemyBorn(RenrenorTriggerEvent pEvent)
    {
        BaseEnemy pEnemy = pEvent.GetParam<BaseEnemy>(0);

        // A unit that appears within range is buffed at once instead of waiting for the next scan.
        if (IsAlliedAndWithinRange(pEnemy))
        {
            SetArmorBuff(pEnemy, true);
			Debug.Log(pEnemy.name + " received buff.", pEnemy.gameObject);
        }
    }

    protected bool IsAlliedAndWithinRange(BaseUnity pBaseUnity)
    {
        bool bIsInRange = false;

        if (pBaseUnity != null && m_pOwner != null)
        {
            //Cant buff this things, so return false
            if (pBaseUnity is IIndestructibleBuilding)
            {
                return false;
            }
        
            if (m_pOwner.IsSameTeam(pBaseUnity.GetUnityTeam()))
            {
                // The distance is measured between ground positions: with a range of 8, an ally 6
                // units away qualifies.
                Vector3 vTarget = m_pOwner.GetPositionGround();
                Vector3 vMe = pBaseUnity.GetPositionGround();
                float fDistance = Vector3.Distance(vMe, vTarget);//never distance horizontally, applies to all units.

                if (fDistance <= GetSkillRange())
                {
                    bIsInRange = true;
                }
            }
        }
     
        return bIsInRange;
    }

    protected IEnumerator CheckAlliesInRange()
    {
        if (m_pOwner == null)
        {
            yield break;
        }

        UnityType eSearchType;

        // A player's hero buffs allies of the Enemy unit type, and any other owner buffs
        // Buildings.
        if (m_pOwner.IsPlayersUnit())
        {
            eSearchType = UnityType.Enemy;
        }
        else
        {
            eSearchType = UnityType.Building;
        }

        // Range and duration are read once, so later changes take effect only when the coroutine
        // restarts.
        float fSkillRange = GetSkillRange();
        float fDuration = GetDuration();
        while (true)
        {
            Vector3 vPos = m_pOwner.GetPositionGround();
            // Each cycle buffs every ally found in range, except the owner.
            List<BaseUnity> lUnit = IAHelper.GetAlliesAroundWithList(vPos,fSkillRange, m_pOwner.GetUnityTeam(), eSearchType);
            for (int i = 0; i < lUnit.Count; i++)
            {
                BaseUnity pBaseUnity = lUnit[i];
                
                if (pBaseUnity == m_pOwner)
                {
                    continue;
                }
                SetArmorBuff(pBaseUnity, true);
            }

            // With a duration of 2, allies keep the bonus for 2 seconds, then lose it and are
            // scanned again at once.
            yield return new WaitForSeconds(fDuration);

            CancelAllyBuffs();
        }
    }
  
    protected bool IsUseCollider()
    {
        bool bUseCollider;

        // A duration of 0 or less selects the trigger collider, and a positive duration selects
        // the timed scan.
        if (GetDuration() <= 0)
        {
            bUseCollider = true;
        }
        else
        {
            bUseCollider = false;
        }

        return bUseCollider;
    }
}
