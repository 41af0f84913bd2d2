/*
 * Passive aura that lowers the armor of enemy buildings within the skill range of its owner and
 * shows an effect on them. A sphere trigger sized to m_fSkillRange feeds OnTriggerEnter and
 * OnTriggerExit, SearchAround catches buildings already inside at initialization, and all of them
 * go through SetBuildingAffected. That method subtracts the loaded boost from a building's armor
 * once on entry and adds it back on exit, destruction or OnDisable. It keeps affected buildings in
 * a list and their effects in a dictionary, so each change can be undone.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillImproveDamage : BaseSkill
{
    private EncodedFloat m_fSkillDamageBoost;

    private SphereCollider m_pTrigger;
    private SpawnPool m_pAuraEffectPool;

    /// <summary>
    /// Buildings whose armor currently carries the reduction; being listed is what keeps a building
    /// from being reduced twice or restored without a prior reduction.
    /// </summary>
    private readonly List<BaseUnity> m_lAffectedBuildings = new List<BaseUnity>();
    /// <summary>
    /// Aura effect per building, present only for buildings that received a visual.
    /// </summary>
    private readonly Dictionary<BaseUnity, GameObject> m_dEffectsDictionary = new Dictionary<BaseUnity, GameObject>();

    #region implemented abstract members of BaseSkill

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);
        this.SetUseMode(SkillUseMode.Passive);
        if (!m_createdFXPool)
        {
            CreateFXPools();
        }

        if (GameWorld.HasInstance() && GameWorld.GetUnitsManager() != null)
        {
            int count = GameWorld.GetUnitsManager().GetBuildingsArray().Length;
            // The list is pre-sized to half the building count, e.g. 10 buildings give a capacity
            // of 5.
            m_lAffectedBuildings.Capacity = count / 2;
        }

        // Effects left from an earlier initialization go back to the pool before the trigger and
        // the scan run again.
        if (m_dEffectsDictionary.Count > 0)
        {
            foreach (GameObject pEffect in m_dEffectsDictionary.Values)
            {
                GetAuraEffectPool().Despawn(pEffect);
            }

            m_dEffectsDictionary.Clear();
        }

        InitializeTrigger();
        OnHeroSpawn();
        SearchAround();
    }

    /// <summary>
    /// Gets the type of the skill.
    /// </summary>
    /// <returns>The skill type.</returns>
    public override SkillType GetSkillType()
    {
        return SkillType.DAMAGE_BOOST;
    }

    public void OnDisable()
    {
        for (int i = 0; i < m_lAffectedBuildings.Count; i++)
        {
            // The armour taken from every building still in the list is given back.
            m_lAffectedBuildings[i].SetArmor(m_lAffectedBuildings[i].GetArmor() + (float)m_fSkillDamageBoost);
        }

        if (GetAuraEffectPool() != null)
        {
            GetAuraEffectPool().DespawnAll();
        }

        m_lAffectedBuildings.Clear();
        m_dEffectsDictionary.Clear();
    }

    #endregion

    public override void CreateFXPools()
    {
        m_createdFXPool = true;
        base.CreateFXPools();

        GameObject oParticlePrefab = ResourceDefs.GetParticlesPrefab("Hero04/FX_Hero04_AuraDamage");

        if (oParticlePrefab != null)
        {
            // The pool's preload count is taken from the affected list's capacity as it stands at
            // this call.
            m_pAuraEffectPool = SpawnPool.Create(oParticlePrefab, "FX_Hero04_AuraDamagePool", true, m_lAffectedBuildings.Capacity, 0);
            AttachInParent(m_pAuraEffectPool.gameObject);
        }
    }

    private void InitializeTrigger()
    {
        m_pTrigger = GetGameObject().GetComponent<SphereCollider>();

        if (m_pTrigger == null)
        {
            m_pTrigger = GetGameObject().AddComponent<SphereCollider>();
        }

        m_pTrigger.isTrigger = true;
        // Same radius as the overlap query in SearchAround, so the scan and the trigger cover one
        // area.
        m_pTrigger.radius = m_fSkillRange;
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);
        if (m_pData != null)
        {
            m_fSkillDamageBoost = (EncodedFloat)m_pData.Value.GetAttributeBonus01();
        }
    }

    private void SearchAround()
    {
        // A negative level means the aura applies nothing; OnTriggerEnter uses the same check,
        // while OnTriggerExit does not, so removal still works.
        if (GetLevel() < 0)
        {
            return;
        }

        List<BaseUnity> oOverLappingObjects = IAHelper.OverlapUnities(GetOwnerTransform().position, m_fSkillRange, GetEnemyLayer());

        for (int i = 0; i < oOverLappingObjects.Count; i++)
        {
            // Only buildings, as OnTriggerEnter and OnTriggerExit take.
            if (oOverLappingObjects[i] is BaseBuilding)
            {
                SetBuildingAffected(oOverLappingObjects[i], true);
            }
        }
    }

    public void OnHeroSpawn()
    {

    }

    /// <summary>
    /// Registered as the die delegate of buildings that received an aura effect, so a destroyed
    /// building gets its armor back and leaves the list.
    /// </summary>
    public void OnBuildingDestroyed(BaseUnity pUnity)
    {
        BaseBuilding pBuilding = pUnity.GetComponent<BaseBuilding>();

        if (pBuilding != null)
        {
            SetBuildingAffected(pBuilding, false);
        }
    }

    private void OnTriggerEnter(Collider pOther)
    {
        if (GetLevel() < 0)
        {
            return;
        }

        BaseBuilding pBuilding = pOther.GetComponent<BaseBuilding>();

        if (pBuilding != null)
        {
            SetBuildingAffected(pBuilding, true);
        }
    }

    private void OnTriggerExit(Collider pOther)
    {
        BaseBuilding pBuilding = pOther.GetComponent<BaseBuilding>();

        if (pBuilding != null)
        {
            SetBuildingAffected(pBuilding, false);
        }
    }

    public SpawnPool GetAuraEffectPool()
    {
        if (m_pAuraEffectPool == null)
        {
            m_pAuraEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("FX_Hero04_AuraDamagePool");
        }

        return m_pAuraEffectPool;
    }

    protected void SetBuildingAffected(BaseUnity pUnity, bool bAffected)
    {
        // Allied units are ignored, so the aura only weakens the other team's buildings.
        if (m_pOwner == null || pUnity == null)
        {
            return;
        }

        if(pUnity.IsSameTeam(m_pOwner.GetUnityTeam()))
        {
            return;
        }

        // Barriers and indestructible buildings still lose armor but get no visual and no die
        // delegate.
        bool mayApplyEffect = true;

		if( pUnity.GetUnityType() == UnityType.Barrier || pUnity is IIndestructibleBuilding ) //Skips every indestructible building
		{
            mayApplyEffect = false;
		}

        if (bAffected)
        {
            if (!m_lAffectedBuildings.Contains(pUnity))
            {
                m_lAffectedBuildings.Add(pUnity);

                // For example armor 20 with a boost of 5 becomes 15, and leaving the aura restores
                // 20.
                float fArmor = pUnity.GetArmor() - (float)m_fSkillDamageBoost;
                pUnity.SetArmor(fArmor);

                if (mayApplyEffect)
                {
                    ParticlePoolObject pAuraEffect = GetAuraEffectPool().Spawn<ParticlePoolObject>();
                    if (pAuraEffect != null)
                    {
                        pUnity.SetDieDelegate(OnBuildingDestroyed);

                        Vector3 vUnityPosition = pUnity.GetTransform().position;
                        Vector3 vBuildingHeight = pUnity.GetHeightAsVector3();

                        // The effect sits at half the building's height and is sized to match,
                        // e.g. height 8 gives y 4 and size 4.
                        vUnityPosition.y = vBuildingHeight.y * 0.5f;
                        pAuraEffect.SetSize(vBuildingHeight.y * 0.5f);
                        pAuraEffect.GetTransform().position = vUnityPosition;

                        m_dEffectsDictionary.Add(pUnity, pAuraEffect.gameObject);
                    }
                }
            }
        }
        else
        {
            // Remove returns false for a building that was never reduced, so its armor is left
            // alone.
            if (m_lAffectedBuildings.Remove(pUnity))
            {
                pUnity.SetArmor(pUnity.GetArmor() + (float)m_fSkillDamageBoost);
                pUnity.RemoveDieDelegate(OnBuildingDestroyed);

                GameObject pParticle;
                if (mayApplyEffect && m_dEffectsDictionary.TryGetValue(pUnity, out pParticle) && pParticle != null)
                {
                    GetAuraEffectPool().Despawn(pParticle);
                    m_dEffectsDictionary.Remove(pUnity);
                }
            }
        }
    }
}
