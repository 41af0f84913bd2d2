/*
 * A consumable skill whose type is set in the inspector and which bundles other skills. On its
 * first Initialize it creates a child skill for each skill type listed in its data, gives each the
 * wrapper's level and owner, and parents it under itself. Later Initialize calls re-initialize
 * those children instead. Cooldown factors are passed on to the children, and destroying the
 * wrapper destroys their GameObjects.
 */
using UnityEngine;


public class SkillWrapperBase : ConsumableSkill
{
    #region Fields
    [SerializeField]
    protected SkillType m_eSkillType = SkillType.BASE_ATTACK;

    protected ConsumableSkill[] m_vSkills = null;
    #endregion

    #region Methods

    #region Base overriden Methods
    protected override void OnDestroy()
    {
        if (m_vSkills != null)
        {
            for (int i = 0; i < m_vSkills.Length; i++)
            {
                if (m_vSkills[i] != null)
                {
                    Destroy(m_vSkills[i].gameObject);
                }
            }
        }

        base.OnDestroy();
    }
    protected override void Update()
    {
        base.Update();
    }

    public override void Initialize(BaseUnity pOwner)
    {
        // Holds the flag as it was before base.Initialize, so it is false only on the first call.
        bool bFirstInit = m_bHasInitialized;

        base.Initialize(pOwner);

        LoadAttributes(GetSkillType());

		if (!bFirstInit)
        {
            if (m_pData != null)
            {
                SkillType[] vReferences = m_pData.Value.GetReferencesSkillType();

                if (vReferences != null)
                {
                    // Sized to the references so indices match; skipped entries stay null, which
                    // is why every loop over the array checks for null.
                    m_vSkills = new ConsumableSkill[vReferences.Length];
                    for (int iSkill = 0; iSkill < vReferences.Length; iSkill++)
                    {
                        SkillType eSkillType = vReferences[iSkill];

                        // BASE_ATTACK is the serialized default and counts as unset here, so the
                        // entry is logged and left empty.
                        if (eSkillType == SkillType.BASE_ATTACK)
						{
							Debug.Log (this.name+": Please define a valid skill to wrap! index: "+iSkill+", Level: "+GetLevel()+". Refs: \""+m_pData.Value.GetReferences()+"\"");
                            continue;
                        }

                        if (eSkillType != GetSkillType())
                        {
                            GameObject pSkillGO = Instantiate(Resources.Load(ResourceDefs.GetSkillPrefab(eSkillType))) as GameObject;
                            ConsumableSkill pSkill = pSkillGO.GetComponent<ConsumableSkill>();

                            if (pSkill != null)
                            {
                                m_vSkills[iSkill] = pSkill;

                                // The level is set before Initialize, which in the shown skills
                                // loads level data, so the child matches the wrapper's level.
                                pSkill.SetLevel(GetLevel());

                                pSkill.Initialize(GetOwner());

                                pSkill.GetTransform().parent = GetTransform();
                            }
                        }
                        else
                        {
                            // A reference to the wrapper's own type is refused and left empty.
                            Debug.LogError(GetSkillType() + ": Can't Wrap skill himself!", gameObject);
                        }
                    }
                }
            }
        }
        else if (m_vSkills != null)
        {
            for (int iSkill = 0; iSkill < m_vSkills.Length; iSkill++) {
                if (m_vSkills [iSkill] != null) {
                    m_vSkills[iSkill].Initialize (GetOwner ());
                }
            }
        }
    }

    public override SkillType GetSkillType()
    {
        return m_eSkillType;
    }

    #endregion

   
    /// <summary>
    /// The factor is applied to the wrapper and then to each child, so they scale together.
    /// </summary>
    public override void SetCooldownFactor(float fFactor)
    {
        base.SetCooldownFactor(fFactor);

        if (m_vSkills != null)
        {
            for (int i = 0; i < m_vSkills.Length; i++)
            {
                if (m_vSkills[i] != null)
                {
                    m_vSkills[i].SetCooldownFactor(fFactor);            
                }
            }
        }
    }

    public ConsumableSkill[] GetSkills()
    {
        return m_vSkills;
    }
	#endregion
}
