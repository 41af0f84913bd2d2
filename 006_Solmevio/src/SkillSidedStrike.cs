/*
 * Sends the hero through a chain of teleport strikes on nearby enemies and then returns it to
 * where it started. Use saves the cast pose and time while a replay is being recorded, holds the
 * skill action open and calls OnAnimationSidedStrike. That method hides the hero, makes it
 * invulnerable, turns its collider off, builds a target list sorted by id and starts the
 * SidedStrike coroutine. The coroutine picks targets through GetNextTarget, places the hero beside
 * each one at a random angle and waits out each attack animation; the damage itself comes from
 * OnAnimationSidedStrikeAttack. End restores the hero and records the hit ids in
 * m_lSelectedTargets, which GetNextTarget replays in the same order in replay mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SidedStrike skill
/// 1- Choose enemies around the hero
///	2- Teleport next to each of them and
///	3- Normal damage (+ fx)
///	4- Targets are recorded so replays hit the same units
/// </summary>
public class SkillSidedStrike : ConsumableSkill
{
    /// <summary>
    /// Number of angles around a target where the hero can appear
    /// </summary>
    protected const int MAX_HIT_ANGLE = 6;
    public const string FX_ACTIVATION = "";

    public const string FX_LOOP = "Hero06/FX_Hero_06_Skill_02_JumpAttack";
    public const string AUDIO_PREFIX_ON_APPEAR = "stancechanger-hero-sidedstrike-hit";

    /// <summary>
    /// Hit cap for one activation, taken from the skill's duration value in LoadAttributes.
    /// </summary>
    protected int m_iMaxHit;
    /// <summary>
    /// More enemies than this must be nearby before a non-player hero will use the skill;
    /// LoadAttributes sets it to 3 when the data has no bonus 04.
    /// </summary>
    protected int m_iDefenderTrigger;
    /// <summary>
    /// Pose saved when the strike starts; End restores it and then nulls it so a second End call
    /// leaves the hero where it is.
    /// </summary>
    protected System.Nullable<Vector3> m_vStartPosition;
    protected System.Nullable<Quaternion> m_qStartRotation;

    protected BaseUnity m_pTarget;
    protected FSM_SkillAction m_pSkillAction;

    /// <summary>
    /// Six landing angles, 0 to 5π/3 in steps of π/3, shuffled again on every Use.
    /// </summary>
    protected VelsaniaRandom<float> m_pRandomRadian;
    /// <summary>
    /// Pool of living candidate targets for the current activation; dead entries are removed as
    /// GetNextTarget draws them.
    /// </summary>
    protected VelsaniaRandom<BaseUnity> m_pRandomTargets;
    protected VelsaniaRandom<string> m_pRandomAudioHit;
    protected VelsaniaRandom<string> m_pRandomAnimation;
    protected ParticlePoolObject m_pParticleLoop;

    //Controls what targets has been hitted
    protected List<int> m_lSelectedTargets;
    //Used for replay
    protected Vector3 m_vUsedPosition;
    protected Vector3 m_vUsedRotation;
    /// <summary>
    /// Recording time of the cast; -1 means nothing is waiting to be recorded, and End checks this
    /// before writing an action.
    /// </summary>
    protected float m_fUsedTime;
    //Used to distinguish the next target
    protected int m_iSelectedTargetIndex;


    //----------------------------------------------
    //            public methods
    //----------------------------------------------

    public override SkillType GetSkillType()
    {
        return SkillType.SidedStrike;
    }

    public override void Initialize(BaseUnity pOwner)
    {
        base.Initialize(pOwner);
        // Recording is done by hand in End or OnPreReplayRecording, so that the target ids go in
        // with the action.
        m_bAutoRecording = false;

        m_lSelectedTargets = new List<int>();
        // -1 keeps End from recording when Use ran without recording.
        m_fUsedTime = -1;
        m_vUsedPosition = Vector3.zero;
        m_vUsedRotation = Vector3.zero;

        // Activation mode means Use is called directly, either by the player or by
        // OnCheckDefenderSkill.
        SetUseMode(SkillUseMode.Activation);

        // When the owner dies mid-strike, OnEnemyKilled calls End, which stops the loop and
        // restores the hero's state.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnEnemyKilled, OnEnemyKilled);
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnPreReplayRecording, OnPreReplayRecording);

        if (m_pData.HasValue)
        {
            InitAudio();
        }
    }

    public override void CreateFXPools()
    {
        base.CreateFXPools();
    }

    public override bool Use()
    {
        // Pose and time are saved only while recording; replay playback restores the hit order
        // from the ids in the recorded action instead.
        if (ReplaySystem.Instance.IsRecording)
        {
            m_fUsedTime = ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime;
            m_vUsedPosition = GetOwnerTransform().position;
            m_vUsedRotation = GetOwnerTransform().eulerAngles;
        }
        else
        {
            // Outside recording, replay playback starts again from the first recorded id.
            m_iSelectedTargetIndex = 0;
        }

        ResetRandomRadians(); //Reset the random angles
        string sAnimationName = GetAnimationNameCast();

        GetHero().USESKILLAction(sAnimationName); //FsmAction
        if (!string.IsNullOrEmpty(sAnimationName))
        {
            GetHero().SetAnimation(sAnimationName, false, false, false); //Animation
        }

        // The skill action is told not to finish by itself, so the FSM stays in the skill state
        // until End calls Finish.
        if (GetHero().FsmAction is FSM_SkillAction)
        {
            FSM_SkillAction pSkillAction = (FSM_SkillAction)GetHero().FsmAction;
            pSkillAction.SetNonAutoFinish(true);
            m_pSkillAction = pSkillAction;
        }

        OnAnimationSidedStrike();
        return base.Use();
    }

    public override void LoadAttributes(SkillType pType)
    {
        base.LoadAttributes(pType);

        if (m_pData.HasValue)
        {
            UnitData pUnitData = m_pData.Value;

            // A duration value of 4.4 gives 4 hits, for example.
            m_iMaxHit = Mathf.RoundToInt(m_fSkillDuration);
            if (pUnitData.HasAttributeBonus04())
            {
                m_iDefenderTrigger = Mathf.RoundToInt(pUnitData.GetAttributeBonus04());
            }else
            {
                m_iDefenderTrigger = 3;
            }
        }
    }

    protected override void OnCheckDefenderSkill()
    {
        base.OnCheckDefenderSkill();
        Use();
    }

    public override bool CanBeUsed()
    {
        bool hasEnemies = false;

        if (base.CanBeUsed())
        {
            // A player-controlled hero skips the enemy count, so this returns true whenever the
            // base check passes.
            if (GetHero().IsPlayersUnit())//always in PvP mode
            {
                hasEnemies = true;
            }
            else if (GetHero() is StanceChanger)
            {
                StanceChanger pStanceChanger = (StanceChanger)GetHero();
                if (pStanceChanger.GetStance() == StanceChanger.STANCE.Combat)//Only in combat mode
                {
                    List<BaseUnity> lEnemies = GetEnemiesAround();
                    if (lEnemies.Count > 0)
                    {
                        // The count must be greater than the trigger: with the default of 3, four
                        // enemies are needed unless one of them is a hero.
                        if (lEnemies.Count > m_iDefenderTrigger)
                        {
                            hasEnemies = true;
                        }
                        //Or any hero among the enemies
                        if (hasEnemies == false)
                        {
                            for (int i = 0; i < lEnemies.Count; i++)
                            {
                                if (lEnemies[i] is BaseHero)
                                {
                                    hasEnemies = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        return hasEnemies;
    }

    //----------------------------------------------
    //            protected methods
    //----------------------------------------------

    protected void InitAudio()
    {
        bool bHasCasting = true;
        int iNumberCasting = 1;
        List<string> lSound = new List<string>();

        // Probes numbered sounds from 1 until LoadSound fails, so if 1 and 2 exist but 3 does not,
        // two sounds are kept. If even the first is missing, the field stays null and the strike
        // plays no hit sound.
        while (bHasCasting)
        {
            string sSoundName = AUDIO_PREFIX_ON_APPEAR + iNumberCasting.ToString();
            bHasCasting = LoadSound(sSoundName);

            if (bHasCasting)
            {
                lSound.Add(sSoundName);
                iNumberCasting++;
            }
        }

        if (lSound.Count > 0)
        {
            m_pRandomAudioHit = new VelsaniaRandom<string>(lSound);
        }
        else
        {
            m_pRandomAudioHit = null;
        }
    }

    protected virtual string GetAnimationNameCast()
    {
        return string.Empty;
    }

    protected virtual string GetAnimationNameAttack()
    {
        string sAnimation;

        // The clip list is built once and cached, so clips added to the Animation later are not
        // seen.
        if (m_pRandomAnimation == null)
        {
            List<string> lAnimations = new List<string>();

            Animation pAnimation = GetHero().GetAnimation();
            if (pAnimation != null)
            {
                AnimationClip pAnimationClip;
                string sAnimationName;

                do
                {
                    // Probes Skill_SidedStrike1, Skill_SidedStrike2 and so on, stopping at the
                    // first number with no clip.
                    sAnimationName = "Skill_SidedStrike" + (lAnimations.Count + 1);
                    pAnimationClip = pAnimation.GetClip(sAnimationName);

                    if (pAnimationClip != null)
                    {
                        lAnimations.Add(sAnimationName);
                    }
                } while (pAnimationClip != null);
            }

            if (lAnimations.Count > 0)
            {
                m_pRandomAnimation = new VelsaniaRandom<string>(lAnimations, "Skill-SidedStrike-Anim");
            }else
            {
                Debug.LogWarning("Couldnt find \"Skill_SidedStrike1 \" animations!");
                // Without any numbered clips every strike plays Attack01.
                m_pRandomAnimation = new VelsaniaRandom<string>(new string[] { "Attack01" }, "Skill-SidedStrike-Anim");
            }
        }

        sAnimation =  m_pRandomAnimation.Next();
        return sAnimation;
    }

    /// <summary>
    /// Starts the sided strike sequence
    /// </summary> 
    public void OnAnimationSidedStrike()
    {
        if (m_pOwner == null || !m_pOwner.IsAlive())
        {
            return;
        }

        // The cooldown restarts at the moment the strike starts, not when it ends.
        ResetCooldown(); ;

        m_vStartPosition = GetHero().GetPosition();
        m_qStartRotation = GetHero().GetTransform().rotation;

        if (GetHero() != null)
        {
            GetHero().SetShowHealthBar(false);
            GetHero().SetUnityRender(false);
            GetHero().SetIsInvencible(true);
        }

        // Coroutines from an earlier strike are stopped so two loops never move the hero at once.
        // SidedStrike yields before its first target, so UpdateEnemyList below has filled
        // m_pRandomTargets by the time the loop reads it.
        StopAllCoroutines();
        StartCoroutine(SidedStrike());
        // The collider stays off until End turns it back on.
        SetHeroColliderEnabled(false);
        UpdateEnemyList();
    }

    /// <summary>
    /// Launch attack on the target, pushed by an animation
    /// </summary>
    public void OnAnimationSidedStrikeAttack()
    {
        if (m_pTarget != null)
        {
            // With 100 damage, a critical multiplier of 2 and an owner factor of 1.5, the hit
            // deals 300, passed to ApplyDamage as -300.
            float fDamage = m_fSkillDamage;
            DamageType eDamageType;

            if (m_pTarget is BaseEnemy)
            {
                eDamageType = DamageType.NORMAL | DamageType.PHYSIC | DamageType.EXPLOSIVE | DamageType.ENEMIES;
            }else
            {
                eDamageType = DamageType.MAGIC;
            }

            if (m_pOwner is StanceChanger)
            {
                StanceChanger pStanceChanger = (StanceChanger)m_pOwner;

                if (pStanceChanger.TryCritical())
                {
                    fDamage *= pStanceChanger.GetCriticalMultiplier();
                    eDamageType |= DamageType.CRITICAL;
                }
            }

            //Apply skill factor
            fDamage *= GetOwnerDamageFactor();

            // Negative amounts are passed to ApplyDamage as damage, and the hit is placed at the
            // target's position.
            GetHero().ApplyDamage(m_pTarget, -fDamage, m_pTarget.GetPosition(), eDamageType, ATTACK_TYPE.SKILL_ATTACK);

            SpawnFx(m_pTarget);
            GetHero().PlaySound(ENEMIES_SOUND_LIST.MELEEATTACK);
        }
    }

    public void SetTargets(List<int> lSelectedTargetsIds)
    {
        // The given list itself is kept and not copied, so End's Clear also empties the caller's
        // list.
        m_lSelectedTargets = lSelectedTargetsIds;
    }

    //----------------------------------------------
    //            
    //----------------------------------------------

      protected IEnumerator SidedStrike()
    {
        BaseUnity pNextTarget = null;
        int iHitCount = 0;

        // Waits one frame, which lets OnAnimationSidedStrike finish building the target list
        // before the first GetNextTarget.
        yield return null;

        SpawnPool pool = DorvenexPools.GetPoolParticle(FX_LOOP);
        if (pool != null)
        {
            Vector3 vPos = Vector3.zero;
            vPos.y = GetHero().GetHeightAsVector3().y * 0.5f + 3;
            m_pParticleLoop = pool.Spawn<ParticlePoolObject>();
            if(m_pParticleLoop != null)
            {
                m_pParticleLoop.GetTransform().parent = GetHero().GetTransform();
                m_pParticleLoop.GetTransform().localPosition = vPos;
            }
        }

        do
        {
            // The hit cap is checked before each target, so a cap of 0 ends the skill without a
            // single strike.
            if (iHitCount >= m_iMaxHit)
            {
                break;
            }

            pNextTarget = GetNextTarget();
            if (pNextTarget != null)
            {
                // While recording, each target's battle id is appended in hit order for End to
                // store with the action.
                if (ReplaySystem.Instance.IsRecording)
                {
                    m_lSelectedTargets.Add(pNextTarget.m_iDuringBattleId);
                }

                m_pTarget = pNextTarget;

                Vector3 vTargetPos = pNextTarget.GetPosition();
                Vector3 vNewPos = vTargetPos;
                Vector3 vMeshSize = GetTargetMeshSize(pNextTarget);
                // The larger of the footprint's x and z sets how far from the target centre the
                // hero lands.
                float fSize = Mathf.Max(vMeshSize.x, vMeshSize.z);
                Vector3 vDistance = new Vector3(fSize, 0, fSize);
                float fRad = m_pRandomRadian.Next();

                // With size 10 and angle π/3 the offset is x = 8.66 and z = 5, which is 10 units
                // from the target. A target of size 0 puts the hero on the target's own position.
                vDistance.x = vDistance.x * Mathf.Sin(fRad);
                vDistance.z = vDistance.z * Mathf.Cos(fRad);

                vNewPos += vDistance;
                // The hero is placed on the ground plane whatever the target's height.
                vNewPos.y = 0;

                //Teleport
                GetHero().GetTransform().position = vNewPos;
                GetHero().LookAtPoint(vTargetPos, false);

                string sAnimationName = GetAnimationNameAttack();
                GetHero().GetAnimation().Play(sAnimationName, PlayMode.StopSameLayer);
                GetHero().SetCurrentAnimationName(sAnimationName);

                // One frame lets the new animation take effect before the hero is shown again, so
                // the previous pose is not seen at the new spot.
                yield return null; //Let the anims to be updated

                GetHero().SetUnityRender(true);

                if (m_pRandomAudioHit != null)
                {
                    PlaySound(m_pRandomAudioHit.Next());
                }

                iHitCount++;

                // Waits until every clip on the hero's Animation has stopped; the animation event
                // for the damage fires during this wait.
                while (GetHero().GetAnimation().isPlaying)
                {
                    yield return null;
                }

                yield return null;

                // The hero is hidden again between targets and until End shows it.
                GetHero().SetUnityRender(false);
            }
        }
        while (pNextTarget != null);
        //Finish
        End();

        yield return null;

        if (ReplaySystem.Instance.IsPlaying)
        {
            m_pOwner.SetAnimation(m_pOwner.GetIdleAnim(), false, false, false);
        }
        else
        {
            if (!m_pOwner.GetAnimation().isPlaying)
            {
                m_pOwner.SetAnimation(m_pOwner.GetIdleAnim(), false, false, false);
            }
        }
    }

    /// <summary>
    /// End can be reached from the strike loop and from OnEnemyKilled. The nulled start pose and
    /// the reset used time keep a second call from restoring or recording again.
    /// </summary>
    protected void End()
    {
        // Stopping coroutines first means a call from OnEnemyKilled cannot be followed by another
        // teleport.
        StopAllCoroutines();

        // Only a cast whose Use ran while recording has a used time of 0 or more.
        if (ReplaySystem.Instance.IsRecording && m_fUsedTime >= 0)
        {
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.SKILL_USED, m_fUsedTime, GetSkillType(), GetOwner().m_iDuringBattleId, m_vUsedPosition, m_vUsedRotation, m_lSelectedTargets.ToArray());
        }

        //Always reset this list
        m_lSelectedTargets.Clear();
        // Back to -1, so OnPreReplayRecording or a second End does not record this cast again.
        m_fUsedTime = -1;

        if (m_pParticleLoop != null)
        {
            m_pParticleLoop.Despawn(false);
            m_pParticleLoop = null;
        }

        // A dead hero is neither moved back, shown nor made vulnerable again; only the recording,
        // FX and target list are cleaned up.
        if (GetHero() != null && GetHero().IsAlive())
        {
            GetHero().SetShowHealthBar(true);

            if (m_vStartPosition != null)
            {
                GetHero().GetTransform().position = (Vector3)m_vStartPosition;
                m_vStartPosition = null;
            }

            if (m_qStartRotation != null)
            {
                GetHero().GetTransform().rotation = (Quaternion)m_qStartRotation;
                m_qStartRotation = null;
            }

            GetHero().SetUnityRender(true);
            GetHero().SetIsInvencible(false);
            GetHero().SetAnimation(GetHero().GetIdleAnim(), false, false, false);

            // Finishes the action that Use set to non-auto-finish; without this call the hero
            // would stay in the skill state.
            if (m_pSkillAction != null)
            {
                m_pSkillAction.Finish();
            }

            // Turns the collider back on as a trigger, the setting SetHeroColliderEnabled uses for
            // true.
            SetHeroColliderEnabled(true);
        }
    }

    protected void OnPreReplayRecording(RenrenorTriggerEvent pEvent)
    {
        // When this event fires while targets have been collected but End has not yet cleared
        // them, the cast is written with the same data End would use.
        if (ReplaySystem.Instance.IsRecording && m_lSelectedTargets.Count > 0)
        {
            ReplaySystem.Instance.ReplayRecorder.RecordAction(ReplayBattleActionType.SKILL_USED, m_fUsedTime, GetSkillType(), GetOwner().m_iDuringBattleId, m_vUsedPosition, m_vUsedRotation, m_lSelectedTargets.ToArray());
        }
    }

    #region TargetSelection

    protected void UpdateEnemyList()
    {
        List<BaseUnity> lTargets = GetEnemiesAround();

        //The list shouldn't be different from initial list while replaying
        lTargets.Sort(delegate(BaseUnity target1, BaseUnity target2)
        {
            return target1.m_iDuringBattleId - target2.m_iDuringBattleId;
        });

        // Sorted by battle id, so the random picker always receives the same list order for the
        // same set of enemies.
        m_pRandomTargets = new VelsaniaRandom<BaseUnity>(lTargets, "Skill-SidedStrike-Target");
    }

    protected BaseUnity GetNextTarget()
    {
        BaseUnity pNewTarget = null;

        // In replay mode the recorded ids are followed in order and the random pool is not used.
        if(GameModeChanger.IsReplay())
        {
            //Get the next index, while ensuring it's alive and is still in battle (if not, omit)
            while(m_iSelectedTargetIndex < m_lSelectedTargets.Count)
            {
                int iTargetId = m_lSelectedTargets[m_iSelectedTargetIndex];
                BaseUnity pTarget = null;

                if(GameWorld.GetUnitsManager().m_dFightingUnits.TryGetValue(iTargetId, out pTarget))
                {
                    if (pTarget.IsAlive() && !pTarget.IsInvencible())
                    {
                        pNewTarget = pTarget;
                        m_iSelectedTargetIndex++;
                        break;
                    }
                }
                
                // Ids that are missing, dead or invulnerable are passed over and never come back.
                m_iSelectedTargetIndex++;
            }

            return pNewTarget;
        }

        // Makes at most as many draws as the pool holds. Living targets stay in the pool, so one
        // unit can be struck more than once in the same activation.
        for (int i = 0; i < m_pRandomTargets.Length; i++)
        {
            BaseUnity pTarget = m_pRandomTargets.Next();

            if (pTarget.IsAlive())
            {
                if (!pTarget.IsInvencible())
                {
                    pNewTarget = pTarget;
                    break;
                }
            }
            else
            {
                m_pRandomTargets.Remove(pTarget);
                // A removed dead unit shrinks the pool, so the counter is stepped back to keep the
                // number of draws in line with the smaller pool.
                i--;
            }
        }

        return pNewTarget;

    }

    #endregion

    public Vector3 GetTargetMeshSize(BaseUnity pTarget)
    {
        Vector3 vNewMSize = Vector3.zero;

        // Every enemy uses a fixed footprint of 10.
        if (pTarget is BaseEnemy)
        {
            float fNewSize = 10f;
            vNewMSize = new Vector3(fNewSize, 0f, fNewSize);
        }
        else if (pTarget is BaseBuilding)
        {
            BaseBuilding pBuilding = (BaseBuilding)pTarget;

            if (pBuilding.IsMainHall() || pBuilding.GetBuildingType() == BUILDING_TYPE.HeroesHall)
            {
                float fNewSize = 0f;
                // The footprint is the tile size times 5, so a tile size of 3 puts the hero 15
                // units from a main hall or heroes hall.
                fNewSize = pBuilding.GetTileSize() * 2f * 2.5f; // Get tilesize, multiply by 2.5 so the teletransportation is not very close
                vNewMSize = new Vector3(fNewSize, 0f, fNewSize);
            }
            else
            {
                if (pBuilding.GetBuildingModel() != null)
                {
                    vNewMSize = pBuilding.GetBuildingModel().GetMeshSize();
                }
            }
        }

        // Any other type of unit gets zero, so the hero lands on the target's own position.
        return vNewMSize;
    }

    protected void SetHeroColliderEnabled(bool bEnabled)
    {
        if (GetHero().GetCollider() != null)
        {
            if (bEnabled)
            {
                // Enabling also makes the collider a trigger; disabling clears both settings.
                GetHero().GetCollider().isTrigger = true;
                GetHero().GetCollider().enabled = true;
            }
            else
            {
                GetHero().GetCollider().isTrigger = false;
                GetHero().GetCollider().enabled = false;
            }
        }
    }

    protected void ResetRandomRadians()
    {
        // The angle table is built only once; later calls just reshuffle the same six values.
        if (m_pRandomRadian == null)
        {
            float[] fRadians = new float[MAX_HIT_ANGLE];
            float fStepRot = 1f / 3f;
            for (int i = 0; i < fRadians.Length; i++)
            {
                // With a step of 1/3, index i gives i·π/3, so the six angles are 0, π/3, 2π/3, π,
                // 4π/3 and 5π/3.
                float fRot = fStepRot * (float)i * Mathf.PI;
                fRadians[i] = fRot;
            }

            m_pRandomRadian = new VelsaniaRandom<float>(fRadians, "Skill-SidedStrike-Rot");
        }
        else
        {
            m_pRandomRadian.Shuffle();
        }
    }

    /// <summary>
    /// Spawns the hit FX at the target's position
    /// </summary>
    protected void SpawnFx(BaseUnity pTarget)
    {
        if (pTarget != null)
        {
            SpawnPool pool = DorvenexPools.GetPoolParticle(string.Empty);
            if (pool != null)
            {
                Vector3 vPosition = pTarget.GetPosition();
                vPosition.y = pTarget.GetHeightAsVector3().y;
                pool.Spawn(vPosition);
            }
        }
    }

    protected void OnEnemyKilled(RenrenorTriggerEvent pEvent)
    {
        BaseUnity pEnemy = pEvent.GetParam<BaseUnity>(0);

        // Only the owner's own death ends the strike; other kills are ignored.
        if (pEnemy == GetHero())
        {
            End();
        }
    }
}
