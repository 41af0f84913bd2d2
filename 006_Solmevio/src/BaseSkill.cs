/*
 * Holds the shared state of a unit's skill: its level, its damage, duration, range and cooldown
 * taken from game data, and the owner it is parented to. Initialize must run first: it stores the
 * owner, loads attributes for the current level and fills the cooldown so the skill starts
 * available. Use marks the skill unavailable and raises replay recording, analytics, a one-shot
 * callback and a trigger event. ResetCooldown empties the progress, and Update then advances it
 * each frame until it reaches the cooldown and the skill becomes available again.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Bundles one hit's damage amount, its damage type and the unit that caused it.
/// </summary>
public struct HitDamageInfo {
    public float m_fDamage;
    public DamageType m_eDamageType;
    public BaseUnity m_pDamageCauser;

    public HitDamageInfo(float fDamage, DamageType eDamageType, BaseUnity pDamageCauser) {
        m_fDamage = fDamage;
        m_eDamageType = eDamageType;
        m_pDamageCauser = pDamageCauser;
    }
}

/// <summary>
/// The debugger shows each skill through the DebuggerDisplay property, as its type and level.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
public abstract class BaseSkill : BaseMonoBehaviour {
    //--------------------------------------------------------------------------
    public delegate void OnUseDelegate(BaseSkill pUsable);
    /// <summary>
    /// Each concrete skill names its type here; attribute loading, replay recording, analytics and
    /// the debugger text all read it.
    /// </summary>
    public abstract SkillType GetSkillType();

    //--------------------------------------------------------------------------
    protected bool m_bIsAvailable = true;
    //--------------------------------------------------------------------------
    protected BaseUnity m_pOwner = null;
    //--------------------------------------------------------------------------
    private Transform m_pOwnerTransform = null;
    //--------------------------------------------------------------------------
    protected SkillUseMode m_eSkillUseMode;
    //--------------------------------------------------------------------------
    private BaseHero m_pHero = null;
    //--------------------------------------------------------------------------
    private EncodedInt m_currentSkillLevel;
    //--------------------------------------------------------------------------
    protected bool m_createdFXPool = false;
    //--------------------------------------------------------------------------
    protected EncodedFloat m_fCooldownProgress;
    //--------------------------------------------------------------------------
    protected EncodedFloat m_fSkillCooldown;
    //--------------------------------------------------------------------------
    protected float m_fCooldownProgressRate; // Multiplica a reducao do cooldown com base no tempo
    //--------------------------------------------------------------------------
    protected bool m_bHasInitialized = false;
    //--------------------------------------------------------------------------
    protected bool m_bTutorialSkill = false;
    //--------------------------------------------------------------------------
    protected bool m_bAutoRecording = true;
    //--------------------------------------------------------------------------
    protected UnitData? m_pData = null;
    //--------------------------------------------------------------------------
    protected float m_fSkillDamage;
    //--------------------------------------------------------------------------
    protected float m_fSkillDuration;
    //--------------------------------------------------------------------------
    protected float m_fSkillRange;
    //--------------------------------------------------------------------------
    private CommonDefs.SimpleCommand m_pOnUseSkillCallback = null;
    //--------------------------------------------------------------------------
    private static GameObject m_pParticlePoolParent = null;

    //==========================================================================
    protected BaseSkill() {
    }
    //==========================================================================
    public void SetUseMode(SkillUseMode eMode) {
        m_eSkillUseMode = eMode;
    }
    //--------------------------------------------------------------------------
    public SkillUseMode GetUseMode() {
        return m_eSkillUseMode;
    }
    //--------------------------------------------------------------------------
    public void SetLevel(int fLevel) {
        // Set the level before Initialize, because Initialize looks up the skill data for whatever
        // level is stored at that moment.
        m_currentSkillLevel = (EncodedInt)fLevel;
    }
    //--------------------------------------------------------------------------
    public int GetLevel() {
        return (int)m_currentSkillLevel;
    }
    //--------------------------------------------------------------------------
    public void SetSkillRange(float fSkillRange) {
        m_fSkillRange = fSkillRange;
    }
    //--------------------------------------------------------------------------
    public float GetSkillRange() {
        return m_fSkillRange;
    }
    //--------------------------------------------------------------------------
    public float GetDamage() {
        return m_fSkillDamage;
    }
    //--------------------------------------------------------------------------
    public float GetDuration() {
        return m_fSkillDuration;
    }
    //--------------------------------------------------------------------------
    public virtual void LoadAttributes(SkillType pType) {
        // The lookup is keyed by type and current level, and its result is kept for GetData. When
        // nothing is found, fixed defaults apply: cooldown 1, damage 200, duration 2 and range 15.
        m_pData = GameDataReader.GetSkillData(pType, this.GetLevel());
        if (m_pData.HasValue) {
            m_fSkillCooldown = (EncodedFloat)m_pData.Value.GetCooldown();
            m_fSkillDamage = m_pData.Value.GetAttack();
            m_fSkillDuration = m_pData.Value.GetDuration();
            m_fSkillRange = m_pData.Value.GetRange();
        }
        else {
            m_fSkillCooldown = (EncodedFloat)1f;
            m_fSkillDamage = 200f;
            m_fSkillDuration = 2;
            m_fSkillRange = 15f;
        }

    }

    /// <summary>
    /// Uses the same field mapping and defaults as the SkillType overload, but does not store the
    /// passed data, so GetData keeps returning whatever the other overload last loaded.
    /// </summary>
    public virtual void LoadAttributes(UnitData? pUnitData) {
        if (pUnitData.HasValue) {
            m_fSkillCooldown = (EncodedFloat)pUnitData.Value.GetCooldown();
            m_fSkillDamage = pUnitData.Value.GetAttack();
            m_fSkillDuration = pUnitData.Value.GetDuration();
            m_fSkillRange = pUnitData.Value.GetRange();
        }
        else {
            m_fSkillCooldown = (EncodedFloat)1f;
            m_fSkillDamage = 200f;
            m_fSkillDuration = 2;
            m_fSkillRange = 15f;
        }

    }

    //--------------------------------------------------------------------------
    public virtual void CreateFXPools() {
        m_createdFXPool = true;
    }
    //--------------------------------------------------------------------------
    public bool LoadSound(string sSoundName, int iMaxInstances = 2) {
        bool bResult = false;
        // A name the audio list already knows is not loaded again. Otherwise the clip is read from
        // Resources under Audio/Sfx/Skills, given its own GameObject and AudioSource parented
        // under the list, and registered with iMaxInstances as both count arguments. The method
        // returns false only when the clip cannot be found.
        if (VelsaniaAudioList.GetInstance().HasAudioName(sSoundName)) {
            bResult = true;
        }
        else {
            AudioClip pClip = (AudioClip)Resources.Load("Audio/Sfx/Skills/" + sSoundName, typeof(AudioClip));
            if (pClip != null) {
                GameObject go = new GameObject(sSoundName);
                AudioSource pAS = go.AddComponent<AudioSource>();
                pAS.clip = pClip;
                pAS.playOnAwake = false;
                go.transform.parent = VelsaniaAudioList.GetInstance().transform;
                VelsaniaAudioList.GetInstance().AddAudioItem(go, iMaxInstances, iMaxInstances, false);
                bResult = true;
            }
        }
        return bResult;
    }
    //--------------------------------------------------------------------------
    public virtual void LoadSounds(params string[] vSoundNames) {
        // Each name loads with the default limit of two instances, and a failed load is ignored.
        for (int i = 0; i < vSoundNames.Length; ++i) {
            this.LoadSound(vSoundNames[i]);
        }
    }
    //--------------------------------------------------------------------------
    public virtual void PlaySound(string sSoundName, float fDelay = 0) {
        // Names the audio list does not know are skipped silently. The sound plays at the skill's
        // position, which Initialize places at the owner's origin.
        if (VelsaniaAudioList.GetInstance().GetAudioByName(sSoundName) != null) {
            VelsaniaAudioList.GetInstance().Play(sSoundName, fDelay, GetTransform().position);
        }
    }
    //--------------------------------------------------------------------------
    public virtual void ForceUse() {
        m_bIsAvailable = true;
        Use();
    }
    //--------------------------------------------------------------------------
    // It returns true when the skill is activated.
    //
    public virtual bool Use() {
        // Use does not test CanBeUsed and always returns true, and recording needs the owner and
        // owner transform that Initialize sets. It clears availability but leaves cooldown
        // progress unchanged. Unless ResetCooldown follows, the next ProgressCooldown finds
        // progress already at the full cooldown and restores availability without the
        // OnSkillAvailable event.
        if (m_bAutoRecording)
            RecordSkillUse();

        m_bIsAvailable = false;
        PlayOnUseSound();

        TutorialFirstSteps.Finish("InstructionsUseSkill_WaitUseSkill");

        if (RenrenorDirect.AnalyticsManager) {
            RenrenorDirect.AnalyticsManager.LogEventWithParam("[GAMEPLAY] b. Skill Usage", EventsHelper.GetHeroName(HeroType.NOT_DEFINED), Helpers.FormmatString(GetSkillType().ToString()));
        }
        OnUseSkillCllback();

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnSkillUsed, this);

        return true;

    }
    //--------------------------------------------------------------------------
    protected void RecordSkillUse() {
        // Parameters are recorded in a fixed order: skill type, owner battle id, owner position,
        // owner rotation as Euler angles, then any values the subclass adds through
        // GetSkillSpecificReplayParameters.
        List<object> parameters = new List<object>();
        parameters.Add(this.GetSkillType());
        parameters.Add(this.GetOwner().m_iDuringBattleId);
        parameters.Add(this.GetOwnerTransform().position);
        parameters.Add(this.GetOwnerTransform().eulerAngles);
        parameters.AddRange(GetSkillSpecificReplayParameters());
        ReplaySystem.Instance.ReplayRecorder.RecordAction(
            ReplayBattleActionType.SKILL_USED,
            ReplaySystem.Instance.ReplayRecorder.CurrentRecordingTime,
            parameters);
    }
    //--------------------------------------------------------------------------
    public virtual void PlayOnUseSound() {
    }
    //--------------------------------------------------------------------------
    public void OnSkillBecameAvailable() {
        // ProgressCooldown calls this only on the step where progress crosses the cooldown, so the
        // event fires once per cooldown.
        m_bIsAvailable = true;
        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnSkillAvailable, this);
    }
    //--------------------------------------------------------------------------
    public virtual bool CanBeUsed() {
        bool bUsable = false;
        // Level 0 counts as usable, so only a negative level blocks use; the owner must also exist
        // and be alive.
        if (this.GetLevel() >= 0
            && m_bIsAvailable
            && this.GetOwner() != null
            && this.GetOwner().IsAlive()) {
            bUsable = true;
        }
        return bUsable;
    }
    //--------------------------------------------------------------------------
    public virtual void Initialize(BaseUnity pOwner) {
        m_pOwner = pOwner;
        // The owner must not be null, because its transform is read at once.
        m_pOwnerTransform = pOwner.GetTransform();
        // The skill object moves to layer 2 and becomes a child of the owner at its local origin,
        // so it follows the owner around.
        this.gameObject.layer = 2;
        this.transform.parent = GetOwner().transform;
        this.transform.localPosition = Vector3.zero;

        // Attributes must load before ClearCooldown, which copies the loaded cooldown into the
        // progress; in the reverse order, progress would take the cooldown value from before
        // loading.
        LoadAttributes(GetSkillType());

        // The rate goes back to 1, so any cooldown factors applied before Initialize are lost.
        m_fCooldownProgressRate = 1f;
        ClearCooldown();
        m_bAutoRecording = true;
        m_bHasInitialized = true;

    }
    //--------------------------------------------------------------------------
    public BaseUnity GetOwner() {
        return m_pOwner;
    }
    //--------------------------------------------------------------------------
    public Transform GetOwnerTransform() {
        return m_pOwnerTransform;
    }
    //--------------------------------------------------------------------------
    public BaseHero GetHero() {
        if (m_pHero == null) {
            // The owner is cast to BaseHero on first use and cached. An owner of another type
            // makes the cast throw, and a null owner is read again on each call.
            m_pHero = (BaseHero)m_pOwner;
        }
        return m_pHero;
    }
    //--------------------------------------------------------------------------
    public int GetEnemyLayer() {
        return GetOwner().GetEnemyLayer();
    }
    //--------------------------------------------------------------------------
    public void AttachInParent(GameObject pGO) {
        // Reparents the given object under the shared particles pool, so it no longer moves with
        // the skill or its owner.
        pGO.transform.parent = UnitsInitializer.GetParticlesPool().transform;
    }
    //--------------------------------------------------------------------------
    public void SetDamage(float fDamage) {
        m_fSkillDamage = fDamage;
    }
    //--------------------------------------------------------------------------
    public virtual void SetTutorialSettings() {
        m_bTutorialSkill = true;
    }
    //--------------------------------------------------------------------------
    public void SetOnUseSkillCallback(CommonDefs.SimpleCommand pCallback) {
        m_pOnUseSkillCallback = pCallback;
    }
    //--------------------------------------------------------------------------
    void OnUseSkillCllback() {
        if (m_pOnUseSkillCallback != null) {
            m_pOnUseSkillCallback();
        }
        // Clearing the callback after the call makes it one-shot, so it must be set again before
        // each use it should see.
        m_pOnUseSkillCallback = null;
    }
    //--------------------------------------------------------------------------
    public void ResetCooldown() {
        // Starts a new cooldown from zero and marks the skill unavailable; Update then advances
        // progress until it reaches the full cooldown.
        m_fCooldownProgress = (EncodedFloat)0f;
        m_bIsAvailable = false;

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnSkillActived, this);
    }
    public void ClearCooldown() {
        // Fills progress to the full cooldown and makes the skill available at once, without
        // raising OnSkillAvailable.
        m_fCooldownProgress = m_fSkillCooldown;
        m_bIsAvailable = true;
    }

    //--------------------------------------------------------------------------
    public virtual float GetRemainingCooldown() {
        // Remaining time is the missing progress divided by the rate, because progress grows by
        // elapsed time times the rate. For example, cooldown 10, progress 4 and rate 2 give (10 -
        // 4) / 2 = 3 seconds.
        float progress = (float)m_fSkillCooldown - (float)m_fCooldownProgress;
        progress = progress / m_fCooldownProgressRate;
        return progress;
    }
    //--------------------------------------------------------------------------
    public float GetCooldown() {
        return (float)m_fSkillCooldown;
    }
    //--------------------------------------------------------------------------
    public bool HasCooldown() {
        bool hasCooldown;
        // Only a strictly positive cooldown counts; zero or a negative value gives false.
        if (this.GetCooldown() > 0) {
            hasCooldown = true;
        }
        else {
            hasCooldown = false;
        }
        return (hasCooldown);

    }
    //--------------------------------------------------------------------------
    public float GetCooldownProgress() {
        return (float)m_fCooldownProgress;
    }
    //--------------------------------------------------------------------------
    protected virtual void ProgressCooldown(float fAmount) {
        // Progress grows by elapsed time scaled by the rate. When a step reaches the cooldown on
        // an unavailable skill, progress is clamped to the cooldown, and the availability event
        // fires only if progress was still below it before the step. For example, cooldown 10,
        // progress 9.5, rate 2 and a 0.5 s frame give 9.5 + 1 = 10.5, so the event fires and
        // progress becomes 10.
        float progress = fAmount * m_fCooldownProgressRate;
        //Calculate the total cooldown progress
        float totalProgress = (float)m_fCooldownProgress + progress;
        float cooldown = (float)m_fSkillCooldown;

        // If total progress is biger than cooldown, level width maximum value
        if (!m_bIsAvailable && totalProgress >= cooldown) {
            // Only calls the OnSkillBecameAvailable when really gets available.
            if (GetCooldownProgress() < cooldown) {
                OnSkillBecameAvailable();
            }
            else {
                // Progress already stood at the full cooldown, so availability returns silently
                // with no event.
                m_bIsAvailable = true;
            }
            m_fCooldownProgress = (EncodedFloat)cooldown;
        }
        else {
            // An available skill would keep adding progress with no clamp here, though Update and
            // StepCooldown only call this while it is unavailable.
            m_fCooldownProgress = (EncodedFloat)totalProgress;
        }

    }

    //--------------------------------------------------------------------------
    public virtual void SetCooldownFactor(float fFactor) {
        m_fCooldownProgressRate = fFactor;
    }
    //--------------------------------------------------------------------------
    public void AddCooldownFactor(float fFactor) {
        // Factors combine by multiplication and are undone by division, so applying and then
        // removing the same factor restores the rate: 1 times 1.5 gives 1.5, and 1.5 divided by
        // 1.5 gives 1 again.
        SetCooldownFactor(m_fCooldownProgressRate * fFactor);
    }
    //--------------------------------------------------------------------------
    public void RemoveCooldownFactor(float fFactor) {
        SetCooldownFactor(m_fCooldownProgressRate / fFactor);
    }
    //--------------------------------------------------------------------------
    public virtual void StepCooldown() {
        // Takes the same one-frame step that Update takes, for callers that drive the cooldown by
        // hand.
        if (!m_bIsAvailable) {
            ProgressCooldown(Time.deltaTime);
        }
    }
    //--------------------------------------------------------------------------
    public UnitData? GetData() {
        return m_pData;
    }
    //--------------------------------------------------------------------------
    protected virtual void Update() {
        if (!m_bIsAvailable) {
            ProgressCooldown(Time.deltaTime);
        }
    }
    //--------------------------------------------------------------------------
    protected virtual void OnDestroy() {
    }
    //--------------------------------------------------------------------------
    protected List<BaseUnity> GetEnemiesAround() {
        // Units are gathered around the hero, so the BaseHero cast in GetHero applies here. The
        // list is walked backwards so that RemoveAt does not shift entries still to be checked,
        // and barrier buildings and flying units are dropped.
        List<BaseUnity> pUnities = IAHelper.OverlapUnities(GetHero().GetPosition(), m_fSkillRange, GetHero().GetEnemyLayer(), TeamType.NONE);
        for (int i = pUnities.Count - 1; i >= 0; --i) {
            BaseUnity pUnit = pUnities[i];
            bool bValid = true;
            if (bValid && pUnit is BaseBuilding) {
                BaseBuilding pBuilding = (BaseBuilding)pUnit;
                if (pBuilding.IsBarrier()) {
                    bValid = false;
                }
            }
            if (bValid && pUnit.IsFlying()) {
                bValid = false;
            }
            if (!bValid) {
                pUnities.RemoveAt(i);
            }
        }
        return pUnities;
    }
    //--------------------------------------------------------------------------
    protected virtual object[] GetSkillSpecificReplayParameters() {
        // Subclasses return extra values that are appended after the common replay parameters; the
        // default adds none.
        return new object[0];
    }
    //--------------------------------------------------------------------------
    public float GetOwnerDamageFactor() {
        float fFactor;
        // Without an owner the factor is 1, which leaves damage unscaled.
        if (m_pOwner != null) {
            fFactor = m_pOwner.GetDamageFactor();
        }
        else {
            fFactor = 1;
        }
        return (fFactor);
    }
    //--------------------------------------------------------------------------
    protected virtual string DebuggerDisplay {
        get {
            return string.Format("SkillType = {0}, Lv.{1}", GetSkillType().ToString(), GetLevel());
        }
    }
}
