using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#region ---------------------------- Trap Model ----------------------------------
//-------------------------------------------------------------------------------
/// <summary>
/// Trap model.
/// </summary>
public class BuildingModelTrap : BuildingModelAnimated
{
    #region ----------------------------- Classes -----------------------------------

    public enum IDLE_TYPE
    {
        None, Levitate, Hidden
    }

    public enum ATTACK_TYPE
    {
        None,
        ToAir,
        Levitate,
        FromGround
    }

    public enum DESTROY_TYPE
    {
        Hidden, FullVisible, BaseOnlyVisible
    }


    /// <summary>
    /// Adapter that lets the float animator drive the trap light. The animated value is read as a
    /// count of half-blinks.
    /// </summary>
    public class SparkleAnimationHelper : IFloatValue
    {
        public BuildingModelTrap m_pModel;

        protected float m_fValue;
        protected bool m_bLatestValue;

        public string m_sAudioOnChange;

        public SparkleAnimationHelper(BuildingModelTrap pModel)
        {
            m_pModel = pModel;
        }

        public float Value
        {
            get { return m_fValue; }
            set
            {
                m_fValue = value;
                int i = Mathf.FloorToInt(m_fValue);
                // Odd integer parts turn the light on and even ones turn it off, so animating from
                // 0 to N flips the light once per whole number crossed. For example, 0 to 5 gives
                // five flips and ends with the light on.
                bool b = i % 2 != 0;
                // The light material is only touched, and the audio only played, when the on/off
                // state actually changes, not on every interpolated value.
                if (m_bLatestValue != b)
                {
                    m_pModel.SetLightSwitched(b);
                    m_bLatestValue = b;

                    if (!string.IsNullOrEmpty(m_sAudioOnChange) && VelsaniaAudioList.GetInstance() != null)
                    {
                        VelsaniaAudioList.GetInstance().Play(m_sAudioOnChange);
                    }
                }
            }
        }
    }

    #endregion

    #region ----------------------------- Statics -----------------------------------

    //       Const
    //-------------------------------------------------------------------------------
    public const string SFX_PATH = "Traps/";

    //---------------------------- Members ------------------------------------------

    // assets
    [UnityEngine.HideInInspector]
    [UnityEngine.SerializeField]
    protected Transform[]       m_vBody;                    // meshes the represent the body of the trap
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    protected Transform[]       m_vLight;                   // meshes the represent the light of the trap
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    protected Transform[]       m_vLevitateMehes;           // meshes to levitate during idle
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    protected Vector3[]         m_vLevitatePosition;        // Local positions of the levitating meshes, before ypu start to change them

    [UnityEngine.SerializeField]
    protected Vector2           m_vLightUv;                 // The UV offset for light on

    // init members
    [UnityEngine.Tooltip("What to do with all meshes (except 'base') when not in battle")]
    [UnityEngine.Header("Model Animation Settings")]
    [UnityEngine.SerializeField]
    protected IDLE_TYPE     m_eIdleType;                    // what to do with all meshes (except 'base') when not in battle

    [UnityEngine.Tooltip("What to do with all meshes (except 'base') when enemy detected in battle")]
    [UnityEngine.SerializeField]
    protected ATTACK_TYPE   m_eAttackType;                  // What to do with meshes when someone detected

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("What to do with meshes when the trap explodes")]
    protected DESTROY_TYPE  m_eDestroyType;                 // What to when the trap in explodes mode


    [UnityEngine.Tooltip("Spark intervals (loop), for Base Managemnt")]
    [UnityEngine.SerializeField]
    protected float[]       m_vLightTimes;                  // switch ligth time (use for Idle anim)


    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Total Sparkle Count until explodes, for Battle Mode")]
    protected float         m_fSparkleCount;                // How many Sparkle animations should have to go off, if 0 - optional



    // Trap particles
    [UnityEngine.Header("Particles")]
    [UnityEngine.SerializeField]
    protected string        m_sFxOnExplode;                 // name of the particle fx prefab, to play on explosion. Located at SFX_PATH
    [UnityEngine.SerializeField]
    protected string        m_sFxOnDetect;                  // name of the particle fx prefab, to play on detect enemy. Located at SFX_PATH
    [UnityEngine.SerializeField]
    protected string        m_sFxBody;                      // name of the particle fx prefab, to play almost immodietly after spawn (body level). Located at SFX_PATH
    [UnityEngine.SerializeField]
    protected string        m_sFxLight;                     // name of the particle fx prefab, to play almost immodietly after spawn (light level). Located at SFX_PATH
    [UnityEngine.SerializeField]
    protected string[]      m_vFxExtra;                     // name of the particle fx prefab, to play almost immodietly after spawn. Located at SFX_PATH

    // Trap audio
    [UnityEngine.Header("Sounf Effects")]
    [UnityEngine.SerializeField]
    protected string        m_sAudioOnSparkle;              // the sound to play on sparkle switch on
    [UnityEngine.SerializeField]
    protected string        m_sAudioOnExplode;              // the sound to play on explode is a special object resource
    [UnityEngine.SerializeField]
    protected string        m_sAudioOnAttack;               // the sound to play on attack is a special object resource


    protected Material[]    m_vLightMaterial;               // The light mesh materials, taken from the lights' renderers. N (index) is the light's index
    protected Coroutine     m_pCoroutineSparkle;

    /// <summary>
    /// Used as the total time of the attack phase. Explosion is scheduled this many seconds after
    /// the attack starts, and the fly and rise animations use it too.
    /// </summary>
    protected float         m_fExplosionDuration;
    protected float         m_fExplosionRange;

    // Particles allocation for despawn
    protected readonly System.Collections.Generic.List<ParticlePoolObject> m_lParticles = new List<ParticlePoolObject>(2);

    #endregion


    #region ------------------------ Abstract: BuildingModelAnimated -------------------------

    public override void Start()
    {
        base.Start();

        InitAudio();
    }

    public override void Play(string sAnim, bool bStop)
    {
        base.Play(sAnim, bStop);

        if (sAnim == "Attack") PlayAttack();
    }

    // set the trap in idle not battle mode State: trap body + light (switchging light)
    protected override void PlayIdle()
    {
        base.PlayIdle();            // animator


        StartSparkle();             // sparkle

        // The levitate call animates all levitating meshes, so it runs once for every non-null
        // body entry, not just once.
        for (int i = 0; i < m_vBody.Length; ++i)
        {
            if (m_vBody[i] != null)
            {
                if (m_eIdleType == IDLE_TYPE.Levitate)
                {
                    LevitateBody();
                }
                else if (m_eIdleType == IDLE_TYPE.Hidden)
                {
                    m_vBody[i].gameObject.SetActive(false);
                }
            }
        }
    }

    // spawn the trap: set effect, audio, spawn position, get back to idle (is needen)
    public override void OnSpawn()
    {
        base.OnSpawn();


        // Only the first body and the first light transform parent the spawn-time effects.
        if (!string.IsNullOrEmpty(m_sFxBody) && m_vBody != null && m_vBody.Length > 0)
        {
            SpawnParticle(m_sFxBody, m_vBody[0]);
        }

        if (!string.IsNullOrEmpty(m_sFxLight) && m_vLight != null && m_vLight.Length > 0)
        {
            SpawnParticle(m_sFxLight, m_vLight[0]);
        }
    }

    // despawn the trap
    public override void OnDespawn()
    {
        base.OnDespawn();

        for (int i = 0; i < m_lParticles.Count; ++i)
        {
            if (m_lParticles[i] != null)
            {
                m_lParticles[i].Despawn(false);
            }
        }
        m_lParticles.Clear();
    }

    #endregion

    /// <summary>
    /// Set Explosion Animation Duration (this is only for animation speed)
    /// </summary>
    public void SetExplosionDuration(float fExplosionDuration)
    {
        m_fExplosionDuration = fExplosionDuration;
    }

    /// <summary>
    /// Set Explosion Range (sized of explosions effect [0.5, 1, 2, 4, 8])
    /// </summary>
    public void SetExplosionRange(float fExplosionRange)
    {
        m_fExplosionRange = fExplosionRange;
    }

    public void PlayAttack()
    {
        // This does nothing when the sparkle count is zero or below. The blink count is fixed, so
        // a shorter duration blinks faster.
        StartSparkleAnimation(m_fExplosionDuration);

        if (VelsaniaAudioList.GetInstance() != null)
        {
            VelsaniaAudioList.GetInstance().Play(m_sAudioOnAttack);
        }

        if (m_eAttackType == ATTACK_TYPE.None)
        {
            //do none
        }
        else if (m_eAttackType == ATTACK_TYPE.ToAir)
        {
            AnimateToAir(m_fExplosionDuration);
        }
        else if (m_eAttackType == ATTACK_TYPE.Levitate)
        {
            LevitateBody();
        }
        else if (m_eAttackType == ATTACK_TYPE.FromGround)
        {
            AnimateFromGround(m_fExplosionDuration);
        }

        // The detect effect is placed at the trap's world position and is not parented, so it
        // stays put while the trap meshes move.
        SpawnParticle(m_sFxOnDetect, GetTransform().position);
        // The explosion is timed to match the attack animation length. A zero duration makes it
        // fire right away, while the fly and rise animations are skipped.
        Scheduler.Execute(DoExplision, m_fExplosionDuration);
    }

    /// <summary>
    /// Explosion: particle etc...
    /// </summary>
    public void DoExplision()
    {
        if (VelsaniaAudioList.GetInstance() != null)
        {
            // The explode sound is played once here.
            VelsaniaAudioList.GetInstance().Play(m_sAudioOnExplode);
        }

        Vector3 vExplosionPosition;
        if (m_vBody != null && m_vBody.Length > 0)
        {
            Transform tBody = m_vBody[0];
            vExplosionPosition = tBody.position;
        }
        else
        {
            vExplosionPosition = GetTransform().position;
        }

        // The explosion is spawned at the first body mesh so it follows traps whose body has
        // moved. It falls back to the root position when there is no body.
        ParticlePoolObject pObject = SpawnParticle(m_sFxOnExplode, vExplosionPosition);
        if (pObject != null)
        {
            if (m_fExplosionRange > 0)
            {
                // The range scales the effect size. A range of zero or below keeps the prefab's
                // own size.
                pObject.SetSize(m_fExplosionRange);
            }

            m_lParticles.Remove(pObject); // no need to despawn it later, it's a singleshot
        }

        if (m_eDestroyType == DESTROY_TYPE.Hidden)
        {
            // Hidden returns the whole trap to its pool. The visible modes leave the remains in
            // the scene instead.
            Despawn();
        }
        else
        {
            // Detaching from the parent keeps the visible remains in place after the building that
            // owns the trap is removed.
            GetTransform().parent = null;
            if (m_eDestroyType == DESTROY_TYPE.FullVisible)
            {
                //do nothing
            }
            else if (m_eDestroyType == DESTROY_TYPE.BaseOnlyVisible && m_vLevitateMehes != null)
            {
                for (int i = 0; i < m_vLevitateMehes.Length; ++i)   // just the top
                {
                    Transform tLevitate = m_vLevitateMehes[i];
                    if (tLevitate != null)
                    {
                        tLevitate.gameObject.SetActive(false);
                    }
                }
            }
        }
    }


    //---------------------------- Animations ------------------------------
    public Transform[] GetBody()
    {
        return m_vBody;
    }

    public Transform[] GetLight()
    {
        return m_vLight;
    }

    // stet the body, idle mode - just levitate body
    public void LevitateBody()
    {
        if (m_vLevitateMehes != null)
        {
            for (int i = 0; i < m_vLevitateMehes.Length; ++i)
            {
                Transform tLevitate = m_vLevitateMehes[i];
                if (tLevitate != null)
                {
                    // Resetting to the stored rest position first keeps repeated levitate calls
                    // from drifting the meshes.
                    tLevitate.localPosition = m_vLevitatePosition[i];
                    AnimateTransformLevitate(tLevitate);
                }
            }
        }
    }

    /// <summary>
    /// Animates to air on explosion, simulation trap flyes up in the air
    /// </summary>
    public void AnimateToAir(float fDuration)
    {
        if (fDuration <= 0)
        {
            return;
        }

        if (m_vLevitateMehes != null)
        {
            // The levitating meshes rise 20 units above their rest position. The cubic ease-in
            // makes them start slowly and speed up toward the explosion.
            Vector3 vExtraHeight = new Vector3(0, 20f, 0);

            for (int i = 0; i < m_vLevitateMehes.Length; ++i)
            {
                Transform tLevitate = m_vLevitateMehes[i];
                if (tLevitate != null)
                {
                    Vector3 vFrom = m_vLevitatePosition[i];
                    Vector3 vTo = vFrom + vExtraHeight;
                    AnimatePosition.Do(tLevitate.gameObject, EZAnimation.ANIM_MODE.To,
                        vFrom,
                        vTo,
                        new EZAnimation.Interpolator(EZAnimation.cubicIn),
                        fDuration);
                }
            }
        }
    }


    /// <summary>
    /// Animates from ground on explosion, simulation trap hide under ground, then flyes under it and at the end explodes
    /// </summary>
    public void AnimateFromGround(float fDuration)
    {
        if (fDuration <= 0)
        {
            return;
        }

        if (m_vLight != null)
        {
            for (int i = 0; i < m_vLight.Length; ++i)
            {
                if (m_vLight[i] != null)
                {
                    m_vLight[i].gameObject.SetActive(false);
                }
            }
        }


        Vector3 vExtraDepth = new Vector3(0, -4f, 0);

        // This assumes the levitating mesh array is set, unlike the other loops, which check it
        // for null.
        for (int i = 0; i < m_vLevitateMehes.Length; ++i)
        {
            Transform tLevitate = m_vLevitateMehes[i];
            if (tLevitate != null)
            {
                // The current local position is the target, so the mesh rises from 4 units below
                // its local origin up to where it rests now.
                Vector3 vTo = tLevitate.localPosition;
                // The rise takes 85% of the duration, so it finishes before the scheduled
                // explosion. For example, 2 seconds gives a 1.7 second rise.
                float fRealDuration = fDuration * 0.85f;
                tLevitate.gameObject.SetActive(true);
                AnimatePosition.Do(tLevitate.gameObject, EZAnimation.ANIM_MODE.To,
                    vExtraDepth,
                    vTo,
                    new EZAnimation.Interpolator(EZAnimation.quadraticIn),
                    fRealDuration);
            }
        }
    }

    /// <summary>
    /// Use this function to switch light mode on or off
    /// </summary>
    public void SetLightSwitched(bool bSwitched)
    {
        Vector2 vOffset;
        // An offset of (1, 1) is taken as "light off" and the serialized UV offset as "light on".
        if (!bSwitched) vOffset = Vector2.one;
        else vOffset = m_vLightUv;

        SetLightOffset(vOffset);
    }

    /// <summary>
    /// Use this funciton to set the uv offset of the light
    /// </summary>
    public void SetLightOffset(Vector2 vOffset)
    {
        Material[] materials = GetLightMaterial();
        if (materials != null && materials.Length > 0)
        {
            for (int i = 0; i < materials.Length; ++i)
            {
                if (materials[i] != null)
                    materials[i].SetTextureOffset("_MainTex", vOffset);
            }
        }
    }

    /// <summary>
    /// Using this function to get the light material can only be excecuted in runtime.
    /// If the light[0] mesh doesnt exist, you'll need to create it your self
    /// </summary>
    protected Material[] GetLightMaterial()
    {
        // Outside play mode, fetching renderer.material would create material instances in edit
        // mode, so null is returned and callers skip the work.
        if (!Application.isPlaying)
        {
            return null;
        }

        if (m_vLightMaterial == null)       // create
        {
            Transform[] lights = m_vLight;
            // The materials are cached on first use and indexed like the lights. A null light
            // leaves a null slot, which SetLightOffset skips.
            m_vLightMaterial = new Material[lights.Length];
            for (int i = 0; i < lights.Length; ++i)
            {
                if (lights[i] != null && lights[i].renderer != null)
                {
                    // Using renderer.material gives this trap its own material instance, so
                    // changing the UV offset does not affect other traps that share the asset.
                    m_vLightMaterial[i] = lights[i].renderer.material;
                }
            }
        }
        return m_vLightMaterial;
    }


    /// <summary>
    /// Start new sparkle cycle
    /// </summary>
    public void StartSparkle()
    {
        StopSparkle();

        if (m_pCoroutineSparkle == null)
        {
            // The stop call always clears the field first, so this check always passes and a fresh
            // coroutine replaces any running one.
            m_pCoroutineSparkle = StartCoroutine(_Sparkle());
        }
    }

    /// <summary>
    /// Stop sparkle cycle
    /// </summary>
    public void StopSparkle()
    {
        if (m_pCoroutineSparkle != null)
        {
            StopCoroutine(m_pCoroutineSparkle);
            // The light is forced off when the cycle stops, so it is never left lit.
            SetLightSwitched(false);
        }
        m_pCoroutineSparkle = null;
    }


    protected IEnumerator _Sparkle()
    {
        if (m_vLightTimes == null || m_vLightTimes.Length == 0)
        {
            yield break;
        }

        bool bSwitch = false;
        while (true)
        {
            for (int i = 0; i < m_vLightTimes.Length; ++i)
            {
                // Each entry is the wait before the next toggle. The list repeats forever until
                // StopSparkle is called.
                yield return new WaitForSeconds(m_vLightTimes[i]);
                bSwitch = !bSwitch;
                SetLightSwitched(bSwitch);
            }
        }
    }

    /// <summary>
    /// Use this function to start a trap sparkle on off cycle during battle mode
    /// </summary>
    public void StartSparkleAnimation(float fDuration)
    {
        if (m_fSparkleCount <= 0)
        {
            return;
        }

        SparkleAnimationHelper pAnimationHandler = new SparkleAnimationHelper(this);

        float fFrom = 0;
        float fTo = m_fSparkleCount;

        pAnimationHandler.m_sAudioOnChange = m_sAudioOnSparkle;

        AnimateFloatValue.Do(pAnimationHandler, EZAnimation.ANIM_MODE.To, fFrom, fTo, new EZAnimation.Interpolator(EZAnimation.quadraticIn), fDuration);
    }

    /// <summary>
    /// Use this function to spawn a particle onto the trap
    /// </summary>
    public ParticlePoolObject SpawnParticle(string sName)
    {
        ParticlePoolObject pObject = null;
        if (!string.IsNullOrEmpty(sName))
        {
            string sPath = SFX_PATH + sName;
            SpawnPool pPool = DorvenexPools.GetPoolParticle(sPath);
            if (pPool != null)
            {
                pObject = pPool.Spawn<ParticlePoolObject>() as ParticlePoolObject;
            }
        }

        if (pObject != null)
        {
            // The spawned object stays registered until OnDespawn or an explosion removes it, so
            // repeated spawns grow the list.
            m_lParticles.Add(pObject);
        }
        return pObject;
    }

    public ParticlePoolObject SpawnParticle(string sName, Vector3 vPosition)
    {
        ParticlePoolObject pObject = SpawnParticle(sName);
        if (pObject != null)
        {
            pObject.GetTransform().position = vPosition;
        }
        return pObject;
    }

    public ParticlePoolObject SpawnParticle(string sName, Transform tParent)
    {
        ParticlePoolObject pObject = SpawnParticle(sName);
        if (pObject != null)
        {
            // Passing false keeps the particle's local transform, so it lands at its prefab offset
            // relative to the parent.
            pObject.GetTransform().SetParent(tParent, false);
        }
        return pObject;
    }

    public string[] GetFxExtra()
    {
        return m_vFxExtra;
    }

    public void InitAudio()
    {
        // Sounds are loaded up front so the first sparkle, attack and explosion play without a
        // load delay.
        BaseEnemy.LoadSound(m_sAudioOnSparkle);
        BaseEnemy.LoadSound(m_sAudioOnExplode);
        BaseEnemy.LoadSound(m_sAudioOnAttack);
    }

    //-------------------------------------------------------------------------------
    #endregion ------------------------------
}
