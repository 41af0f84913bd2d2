/*
 * Gives a timed buff to every unit on the owner's team. Use only starts the animation; FireUp
 * plays the sound, restarts the cooldown and schedules SkillEffectLoop. SkillEffectLoop gathers
 * the team through CollectAlliesInRange and gives each unit two effects and an FX. It then checks
 * every half second, dropping dead units, and removes everyone left when the duration ends or the
 * owner dies. DespawnHelper and a dictionary keyed by unit tie each unit to what must be removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class SkillCallToWar : ConsumableSkill
{
    const string FX_ACTIVATION = "FX_Hero_05_Skill2_Activation";
    const string FX_BUFF_LOOP = "FX_Hero_05_Skill2_Loop";
    const string ACTIVATION_SOUND = "sticks-hero-callToWar";

    /// <summary>
    /// Height above a unit's root where its buff FX is placed, so the FX shows above the unit.
    /// </summary>
    static readonly Vector3 m_VertOffset = new Vector3(0, 2.5f, 0);

    /// <summary>
    /// Fractions set in LoadAttributes, so an attribute of 30 becomes 0.3. SkillEffectLoop passes
    /// both, negated, to the effects on each ally.
    /// </summary>
    EncodedFloat m_AttackSpeed;
    EncodedFloat m_MoveSpeed;

    private GameObject m_SoundWaveFXPrefab;
    private GameObject m_CureFXPrefab;

    private SpawnPool m_SoundWaveFXPool;
    private SpawnPool m_CureFXPool;

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);

        CreateFXPools();
        LoadSound();

        SetUseMode(SkillUseMode.Activation);
    }


    public override SkillType GetSkillType()
    {
        return SkillType.CALL_TO_WAR;
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);

        if(m_pData != null)
        {
            m_AttackSpeed = (m_pData.Value.GetAttributeBonus01() / 100.0f);
            m_MoveSpeed = (m_pData.Value.GetAttributeBonus02() / 100.0f);
        }
    }

    public override bool Use()
    {
        GetHero().USESKILLAction("Skill_CallToWar");
        GetHero().SetAnimation("Skill_CallToWar", false, true, false);

        return base.Use();
    }

    /// <summary>
    /// Use only plays the animation; the actual effect begins here: the sound, a cooldown restart
    /// and the effect coroutine run by the Scheduler.
    /// </summary>
    public void FireUp()
    {
        PlaySound(ACTIVATION_SOUND);
        ResetCooldown();
        Scheduler.Execute(SkillEffectLoop());
    }

    /// <summary>
    /// The owner counts as a defender when it isn't the player's unit. This choice decides which
    /// unit list CollectAlliesInRange scans.
    /// </summary>
    public bool IamDefender()
    {
        return !GetOwner().IsPlayersUnit();
    }

    protected override void OnCheckDefenderSkill()
    {
        base.OnCheckDefenderSkill();

        // The skill is used only while the defensor list holds at least one unit.
        if(GameWorld.GetUnitsManager().GetDefensors().Count > 0)
        {
            Use();
        }
    }

    private IEnumerator SkillEffectLoop()
    {
        // map ties each ally to its FX and effects so they can be removed together. The callback
        // fills it during collection, so a unit listed twice would make Add throw.
        Dictionary<BaseUnity, DespawnHelper> map = new Dictionary<BaseUnity, DespawnHelper>();
        WaitForSeconds busyWaitTime = new WaitForSeconds(0.5f);
        LinkedList<BaseUnity> allies = new LinkedList<BaseUnity>(CollectAlliesInRange(delegate(BaseUnity ally)
        {
            SlowEffect slow = new SlowEffect(ally, -m_MoveSpeed, m_fSkillDuration, GetOwner());
            SlowAttack slowAttack = new SlowAttack(ally, -m_AttackSpeed, m_fSkillDuration, GetOwner());
            map.Add(ally, new DespawnHelper(SpawnTargetFX(ally), slow, slowAttack));
        }));

        ParticlePoolObject soundWave = SpawnSoundWaveFX();

        float timeSkillStarted = Time.time;
        // The first check comes only after the first half-second wait, so a duration shorter than
        // 0.5 s still runs one pass.
        do
        {
            yield return busyWaitTime;
            // If the owner dies, the sound wave is despawned and the loop ends early, falling
            // through to the final sweep.
            if(!GetOwner().IsAlive())
            {
                soundWave.Despawn();
                break;
            }
            CheckDespawnItens(allies, map, delegate(BaseUnity unit)
            {
                return !unit.IsAlive();
            });
        } while(Time.time - timeSkillStarted < m_fSkillDuration);

        // In the final sweep the predicate is always true, so every ally still in the list is
        // removed.
        CheckDespawnItens(allies, map, delegate(BaseUnity unit)
        {
            return true;
        });
    }

    private void CheckDespawnItens(LinkedList<BaseUnity> allies, Dictionary<BaseUnity, DespawnHelper> map, Func<BaseUnity, bool> Predicative)
    {
        {
            // Next is saved before Remove, because a removed node no longer links into the list.
            for(LinkedListNode<BaseUnity> node = allies.First;
                node != null;)
            {
                LinkedListNode<BaseUnity> temp = node.Next;
                if(Predicative.Invoke(node.Value))
                {
                    DespawnHelper helper = map[node.Value];
                    helper.particle.Despawn();
                    helper.effect1.Destroy();
                    helper.effect2.Destroy();
                    allies.Remove(node);
                }
                node = temp;
            }
        }
    }

    private ParticlePoolObject SpawnTargetFX(BaseUnity unit)
    {
        // The FX is parented to the unit so it follows it, lasts the skill duration and is sized
        // to the skill range.
        ParticlePoolObject pFX = m_CureFXPool.Spawn<ParticlePoolObject>(Vector3.zero, Quaternion.identity, unit.gameObject.transform);
        pFX.SetLifeTime(m_fSkillDuration);
        pFX.SetSize(m_fSkillRange);
        pFX.GetTransform().parent = unit.GetTransform();
        pFX.GetTransform().position = unit.GetTransform().position + m_VertOffset;

        return pFX;
    }

    private ParticlePoolObject SpawnSoundWaveFX()
    {
        ParticlePoolObject particle = m_SoundWaveFXPool.Spawn<ParticlePoolObject>();
        particle.GetTransform().position = GetOwner().GetTransform().position;
        return particle;
    }

    private List<BaseUnity> CollectAlliesInRange(Action<BaseUnity> Action = null)
    {
        // No distance test is made here. Every unit in the chosen list that shares the owner's
        // team is taken, and Action runs once for each unit taken.
        IList<BaseUnity> units;
        if(IamDefender())
        {
            units = GameWorld.GetUnitsManager().GetDefensors();
        }
        else
        {
            units = GameWorld.GetUnitsManager().GetEnemies();
        }

        List<BaseUnity> allies = new List<BaseUnity>();
        for(int i = 0; i < units.Count; i++)
        {
            if(units[i].GetUnityTeam() == GetOwner().GetUnityTeam())
            {
                allies.Add(units[i]);
                if(Action != null)
                {
                    Action.Invoke(units[i]);
                }
            }
        }
        return allies;
    }


    private void CreateFXPools()
    {
        // Pools are looked up by name first, so instances share one pool. A pool is created from
        // its prefab only when none is found.
        m_SoundWaveFXPool = PoolManager.GetInstance().GetPool<SpawnPool>(FX_ACTIVATION + "Pool");
        m_CureFXPool = PoolManager.GetInstance().GetPool<SpawnPool>(FX_BUFF_LOOP + "Pool");

        if(m_SoundWaveFXPool == null)
        {
            m_SoundWaveFXPrefab = ResourceDefs.GetParticlesPrefab("Hero05/" + FX_ACTIVATION);
            m_SoundWaveFXPool = SpawnPool.Create(m_SoundWaveFXPrefab, FX_ACTIVATION + "Pool", true, 1, 0);
        }

        if(m_CureFXPool == null)
        {
            m_CureFXPrefab = ResourceDefs.GetParticlesPrefab("Hero05/" + FX_BUFF_LOOP);
            m_CureFXPool = SpawnPool.Create(m_CureFXPrefab, FX_BUFF_LOOP + "Pool", true, 5, 0);
        }
    }

    private void LoadSound()
    {
        // Sounds are loaded only when the audio list has none under this name.
        if(VelsaniaAudioList.GetInstance().GetAudioByName(ACTIVATION_SOUND) == null)
        {
            LoadSounds(ACTIVATION_SOUND);
        }
    }

    /// <summary>
    /// Holds one ally's FX and its two effects so CheckDespawnItens can end all three in one step.
    /// </summary>
    private class DespawnHelper
    {
        public ParticlePoolObject particle;
        public AttackEffect effect1;
        public AttackEffect effect2;

        public DespawnHelper(ParticlePoolObject p, AttackEffect e1, AttackEffect e2)
        {
            particle = p; effect1 = e1; effect2 = e2;
        }
    }
}
