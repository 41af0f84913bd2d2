/*
 * Keeps a name-keyed registry of audio items and plays them on request. In Start, the inspector
 * list m_Audios is loaded into the dictionary, and entries given only a clip get a generated
 * template source. Each item either hands out one shared instantiated copy of its template or
 * spawns instances from a SpawnPool built on first use. Awake stores a static instance that the
 * static click and hover hooks use. Items added at run time are flagged so ClearRunTimeAudio can
 * drop them. Play goes through VelsaniaSound with the item's sound group, and pooled one-shots are
 * despawned once their clip ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class VelsaniaAudioList : MonoBehaviour
{
    /// <summary>
    /// One named sound: a template AudioSource plus settings that say whether playback uses a pool.
    /// The instance fields are filled lazily by GetAudioSource.
    /// </summary>
    [System.Serializable]
    public class AudioItem
    {
        // Public

        public string sName;

        //sound group
        public SOUND_GROUP m_soundGroup = SOUND_GROUP.Sfx;

        /// <summary>
        /// When set, Init builds a new source for this clip and replaces m_AudioSource with it.
        /// </summary>
        public AudioClip m_AudioClip;
        public AudioSource m_AudioSource;

        /// <summary>
        /// Preload and limit counts are passed to SpawnPool.Create the first time a pooled source
        /// is needed.
        /// </summary>
        public bool m_IsPool;
        public int m_PreloadInstance = 1;
        public int m_PoolLimitInstance;
        /// <summary>
        /// Used when Init builds a source from the clip; it also stops Play from scheduling a
        /// despawn for pooled items.
        /// </summary>
        public bool m_IsLoop;

        // private

        protected AudioSource m_AudioSourceInstance;
        protected SpawnPool m_AudioPoolInstance;

        /// <summary>
        /// Set by AddAudioItem; entries loaded by Init keep false and survive ClearRunTimeAudio.
        /// </summary>
        internal bool m_bIsRunTime;

        public AudioItem()
        {
            sName = string.Empty;
        }

        public AudioItem(AudioSource pAudioSource, string sName,SOUND_GROUP eSoundGroup, bool bIsPool, int iPreloadInstance, int iPoolLimitInstance)
        {
            m_AudioSource = pAudioSource;

            this.sName = sName;
            m_soundGroup = eSoundGroup;
            m_IsPool = bIsPool;
            m_PreloadInstance = iPreloadInstance;
            m_PoolLimitInstance = iPoolLimitInstance;
        }

        /// <summary>
        /// If the object has no AudioSource, the item keeps a null source and AddAudioItem will
        /// reject it. A non-null preload amount turns pooling on.
        /// </summary>
        public AudioItem(GameObject audioObject, int? iPreloadAmount = null, int iLimitInstances = 0)
        {
            AudioSource pAudioSource = audioObject.audio;

            sName = string.Empty;

            if (pAudioSource != null)
            {
                m_AudioSource = pAudioSource;

                if (iPreloadAmount != null)
                {
                    m_IsPool = true;
                    m_PreloadInstance = iPreloadAmount.Value;
                    m_PoolLimitInstance = iLimitInstances;
                }
                else
                {
                    m_IsPool = false;
                }
            }
        }

        /// <summary>
        /// Returns the alias when it is non-empty, otherwise the source's object name, then the
        /// clip's name, then the literal "null". Generated sources are named after their clip, so
        /// clip entries are keyed by the clip name.
        /// </summary>
        public string GetName()
        {
            if (sName != string.Empty)
            {
                // alias name
                return sName;
            }
            else
            {
                if (m_AudioSource != null)
                {
                    return m_AudioSource.name;
                }
                else if (m_AudioClip != null)
                {
                    return m_AudioClip.name;
                }
            }
            return "null";
        }

        /// <summary>
        /// Get an audio source 
        /// </summary>
        /// <returns>null if can't create audio source</returns>
        public AudioSource GetAudioSource(bool bDontCreate)
        {
            // Outside play mode, no source is ever handed out.
            if (Application.isPlaying)
            {
                if (m_IsPool)
                {
                    // Returns the pool's first active instance, or null when the pool is missing
                    // or has nothing active.
                    if (bDontCreate)
                    {
                        if (m_AudioPoolInstance == null || m_AudioPoolInstance.ActiveCount <= 0)
                        {
                            return null;
                        }

                        return m_AudioPoolInstance.GetAllActiveInstances<AudioSource>()[0];
                    }

                    if (m_AudioPoolInstance == null)
                    {
                        m_AudioPoolInstance = SpawnPool.Create(
                            m_AudioSource.gameObject,
                            m_PreloadInstance, m_PoolLimitInstance);
                    }

                    if (m_AudioPoolInstance != null)
                    {
                        AudioSource pAudio = m_AudioPoolInstance.Spawn<AudioSource>();
                        if (pAudio != null)
                        {
                            pAudio.gameObject.SetActive(true);
                        }
                        return pAudio;
                    }
                }
                else
                {
                    // A non-pooled item reuses one instantiated copy for every call, and the
                    // template itself is never played. bDontCreate only stops that copy from being
                    // made.
                    if (m_AudioSourceInstance == null && !bDontCreate)
                    {
                        m_AudioSourceInstance = (AudioSource)Object.Instantiate(m_AudioSource);
                        m_AudioSourceInstance.gameObject.SetActive(true);
                    }

                    return m_AudioSourceInstance;
                }
            }

            // Also reached when a pooled item's pool could not be created.
            return null;
        }

        public AudioSource GetAudioSource()
        {
            return GetAudioSource(false);
        }

        public SpawnPool GetAudioPool()
        {
            return m_AudioPoolInstance;
        }
    }

    /// <summary>
    /// Set in Awake, so the last instance to wake is the one stored; Clear resets it.
    /// </summary>
    private static VelsaniaAudioList m_instance;

    public AudioItem[] m_Audios = new AudioItem[0];
    public readonly Dictionary<string, AudioItem> m_dAudio = new Dictionary<string, AudioItem>();
    /// <summary>
    /// When false, both Play overloads return null before any lookup.
    /// </summary>
    public bool m_bCanPlaySounds = true;

    public static VelsaniaAudioList GetInstance()
    {
        return m_instance;
    }

    protected void Awake()
    {
        m_instance = this;
    }

    protected void Start()
    {
        Init();
    }

    protected void Init()
    {
        for (int i = 0; i < m_Audios.Length; ++i)
        {
            if (m_Audios[i] != null)
            {
                if (m_Audios[i].m_AudioClip != null)
                {
                    // The clip takes priority over an assigned source, because the generated
                    // source overwrites m_AudioSource.
                    AudioSource pSource = CreateAudioSource(m_Audios[i].m_AudioClip, m_Audios[i].m_IsLoop);
                    m_Audios[i].m_AudioSource = pSource;
                }

                if (m_Audios[i].m_AudioSource != null)
                {
                    // Dictionary.Add throws on a duplicate key, so two entries that resolve to the
                    // same name make Init throw.
                    m_dAudio.Add(m_Audios[i].GetName(), m_Audios[i]);
                }
            }
        }
    }

    /// <summary>
    /// Builds an inactive child object named after the clip, holding a source that does not play on
    /// awake. It serves as the template that GetAudioSource copies or pools.
    /// </summary>
    protected AudioSource CreateAudioSource(AudioClip pClip, bool bLoop = false)
    {
        GameObject pMusicObject = new GameObject(pClip.name);

        AudioSource pSource = pMusicObject.AddComponent<AudioSource>();
        pSource.gameObject.SetActive(false);
        pSource.transform.parent = transform;
        pSource.playOnAwake = false;
        pSource.clip = pClip;
        pSource.loop = bLoop;

        return pSource;
    }

    /// <summary>
    /// Appends " - " after every name in enumeration order, leaving a trailing separator; for
    /// example, a and b give "a - b - ".
    /// </summary>
    public string GetListName()
    {
        string sReturn = string.Empty;

        foreach (AudioItem pItem in m_dAudio.Values)
        {
            sReturn += pItem.GetName() + " - ";
        }
        return sReturn;
    }

    public AudioItem GetAudioByName(string sAudioName)
    {
        // Dictionary.TryGetValue throws on a null key, so null is answered here.
        if (sAudioName == null)
        {
            return null;
        }

        AudioItem pAudio = null;
        if (m_dAudio.TryGetValue(sAudioName, out pAudio))
        {
            return pAudio;
        }

        return null;
    }

    public bool HasAudioName(string sName)
    {
        bool bRtn = false;
        AudioItem pItem = GetAudioByName(sName);
        if (pItem != null)
        {
            bRtn = true;
        }
        return bRtn;
    }

    public float GetAudioLength(string sAudioName, float fDefault = 0.0f)
    {
        // Stays fDefault when the name, source or clip is missing.
        float fReturn = fDefault;
        AudioItem pItem = GetAudioByName(sAudioName);
        if (pItem != null)
        {
            // A pooled item reads its template source; a non-pooled one goes through
            // GetAudioSource and creates its shared copy.
            AudioSource pSource = pItem.m_IsPool ? pItem.m_AudioSource : pItem.GetAudioSource();
            if (pSource != null)
            {
                AudioClip pAudioClip = pSource.clip;
                if (pAudioClip != null)
                {
                    fReturn = pAudioClip.length;
                }
            }
        }
        return fReturn;
    }

    /// <summary>
    /// Gets a source for the named item, either the shared copy or a pool spawn. It optionally
    /// moves the source under tReference at local origin, then starts it.
    /// </summary>
    public AudioSource Play(string sAudioName, float fDelay = 0.0f, Transform tReference = null)
    {
        if (!m_bCanPlaySounds)
        {
            return null;
        }

        AudioItem pItem = GetAudioByName(sAudioName);
        if (pItem != null)
        {
            AudioSource pSource = pItem.GetAudioSource();

            if (pSource != null)
            {
                // For a non-pooled item, the shared copy keeps this new parent on later calls.
                if (tReference != null)
                {
                    Transform tTransform = pSource.transform;
                    tTransform.parent = tReference;
                    tTransform.localPosition = Vector3.zero;
                }


                VelsaniaSound.Play(pSource, pItem.m_soundGroup, fDelay);

                // Pooled one-shots go back to the pool after the delay plus the clip length; for
                // example, a 0.5 s delay and a 2 s clip despawn at 2.5 s. The last argument tells
                // whether the source was reparented.
                if (pItem != null && pItem.m_IsPool && !pItem.m_IsLoop && pItem.GetAudioPool() != null)
                {
                    pItem.GetAudioPool().Despawn(pSource.gameObject, fDelay + pSource.clip.length, tReference != null);
                }
            }
            return pSource;
        }
        return null;
    }


    /// <summary>
    ///  play audio at a specific position
    /// </summary>
    public AudioSource Play(string sAudioName, float fDelay, Vector3 vPosition)
    {
        if (!m_bCanPlaySounds)
        {
            return null;
        }

        // Plays unparented, then moves the source; the position is set after playback has been
        // started.
        AudioSource pAudioSource = Play(sAudioName, fDelay, null);

        if (pAudioSource != null)
        {
            pAudioSource.transform.position = vPosition;
        }

        return pAudioSource;
    }

    /// <summary>
    /// Returns true only for a non-pooled item whose shared copy already exists, and never creates
    /// one. A positive fFadeOut fades the volume to zero over that many seconds and stops the
    /// source in the completion callback.
    /// </summary>
    public bool StopAudio(string sAudioName, float fFadeOut = 0.0f)
    {
        AudioItem pAudioItem = GetAudioByName(sAudioName);

        bool bReturn = false;

        if (pAudioItem != null)
        {
            if (pAudioItem.m_IsPool)
            {
                // Pooled items only log this warning and return false.
                Debug.LogWarning("Stop audio Pool is not supported yet!", pAudioItem.GetAudioPool() != null ? pAudioItem.GetAudioPool().gameObject : null);
            }
            else
            {
                AudioSource pAudioSource = pAudioItem.GetAudioSource(true);

                if (pAudioSource != null)
                {
                    bReturn = true;

                    if (fFadeOut <= 0.0f)
                    {
                        pAudioSource.Stop();
                    }
                    else
                    {
                        FadeAudio.Do(pAudioSource,
                            EZAnimation.ANIM_MODE.To,
                            0.0f, //frames
                            new EZAnimation.Interpolator(EZAnimation.linear), //interpolator
                            fFadeOut, //duration
                            0.0f, // delay
                            null,
                            delegate(EZAnimation anim)
                            {
                                pAudioSource.Stop();
                            });
                    }
                }
            }
        }

        return bReturn;
    }

    ///
    /// Editting
    ///

    public void AddAudioItem(GameObject pAudioObject, int? iPreloadAmount = null, int iLimitInstances = 0, bool bOverride = false)
    {
        // The new item has an empty alias, so it is keyed by the object's name.
        AudioItem pAudio = new AudioItem(pAudioObject, iPreloadAmount, iLimitInstances);

        AddAudioItem(pAudio, bOverride);
    }

    public void AddAudioItem(AudioClip pAudioClip, int? iPreloadAmount = null, int iLimitInstances = 0, bool bOverride = false, bool bLoop = false)
    {
        if (pAudioClip == null) return;

        string sName = pAudioClip.name;

        // Looks up through the static instance, and refuses an existing name even when bOverride
        // is set.
        if (GetInstance().GetAudioByName(sName) == null)
        {
            AudioSource pSource = CreateAudioSource(pAudioClip, bLoop);

            AudioItem pAudio = new AudioItem(pSource.gameObject, iPreloadAmount, iLimitInstances);
            pAudio.m_IsLoop = bLoop;

            AddAudioItem(pAudio, bOverride);
        }
        else
        {
            Debug.LogWarning("Can't add Audio Item \"" + sName + "\", already exists!", pAudioClip);
        }
    }

    /// <summary>
    /// Replaces an entry of the same name only with bOverride; without it, a duplicate is ignored
    /// silently. Items without a source are rejected.
    /// </summary>
    public void AddAudioItem(AudioItem audio, bool bOverride = false)
    {
        if (audio == null || audio.m_AudioSource == null) return;

        AudioItem pReadAudio = GetAudioByName(audio.GetName());
        bool bAddAudio = false;
        if (pReadAudio != null)
        {
            if (bOverride)
            {
                // The old item's pool or shared copy is destroyed before the new entry is added
                // under the same key.
                RemoveAudioItem(pReadAudio);

                bAddAudio = true;
            }
        }
        else
        {
            bAddAudio = true;
        }

        if (bAddAudio)
        {
            m_dAudio.Add(audio.GetName(), audio);
            audio.m_bIsRunTime = true;
        }
    }

    /// <summary>
    /// Pooled items lose their pool object. For non-pooled items, GetAudioSource() creates the
    /// shared copy in play mode if it is missing, then destroys it. The template in m_AudioSource
    /// is left in place.
    /// </summary>
    public void RemoveAudioItem(AudioItem audio)
    {
        if (audio == null) return;

        if (audio.m_IsPool)
        {
            SpawnPool pAudioPool = audio.GetAudioPool();
            if (pAudioPool != null)
            {
                Destroy(pAudioPool.gameObject);
            }
        }
        else
        {
            AudioSource pAudio = audio.GetAudioSource();
            if (pAudio != null)
            {
                Destroy(pAudio.gameObject);
            }
        }

        m_dAudio.Remove(audio.GetName());
    }

    public void ClearRunTimeAudio()
    {
        // Items are collected first because RemoveAudioItem changes m_dAudio, which cannot change
        // while it is being enumerated.
        List<AudioItem> vRemoveItems = new List<AudioItem>(Mathf.Max(0, m_dAudio.Count - m_Audios.Length));


        foreach (var item in m_dAudio.Values)
        {
            if (item.m_bIsRunTime)
            {
                vRemoveItems.Add(item);
            }
        }

        for (int i = 0; i < vRemoveItems.Count; ++i)
        {
            RemoveAudioItem(vRemoveItems[i]);
        }
    }

    /// <summary>
    /// Plays the item keyed by the source's object name; nothing happens when no instance is
    /// registered.
    /// </summary>
    internal static void OnClick(MonoBehaviour obj, AudioSource audioSource)
    {
        if (GetInstance() != null)
        {
            GetInstance().Play(audioSource.name);
        }
    }

    /// <summary>
    /// Same lookup as OnClick.
    /// </summary>
    internal static void OnOver(MonoBehaviour obj, AudioSource audioSource)
    {
        if (GetInstance() != null)
        {
            GetInstance().Play(audioSource.name);
        }
    }

    /// <summary>
    /// Only drops the static reference; registered items and created objects remain.
    /// </summary>
    public void Clear()
    {
        m_instance = null;
    }
}
