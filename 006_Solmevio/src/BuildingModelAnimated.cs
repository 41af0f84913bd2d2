/*
 * Animated building model that tracks the current animation by name only. Play stores the name and
 * routes "Idle" to PlayIdle, Stop clears it, and a change of time scale stops and replays the
 * current animation so subclasses can rebuild it at the new speed. Shader keywords are toggled
 * only for models that implement IShaderBuilding, using a material fetched once and cached.
 */
using UnityEngine;

public abstract class BuildingModelAnimated : BuildingModel
{
    protected string m_sPlayingAnimation;
    protected Material m_pMaterial;

	// Use this for initialization
	public override void Start ()
    {
		base.Start();
        // When testing in the editor without a pool, nothing else calls OnSpawn, so it is called
        // here.
        if (Application.isEditor && Application.isPlaying && PoolOwner == null)
        {
            OnSpawn();
        }
	}

    #region Animation
    public bool IsPlaying()
    {
        if (string.IsNullOrEmpty(m_sPlayingAnimation))
        {
            return false;
        }

        return true;
    }

    public bool IsPlaying(string sAnim)
    {
        if (IsPlaying() && m_sPlayingAnimation == sAnim)
        {
            return true;
        }

        return false;
    }
    public virtual void Play(string sAnim, bool bStop = false)
    {
        if (bStop)
        {
            Stop();
        }

        m_sPlayingAnimation = sAnim;

        // Only "Idle" has its own handling here; other names are just recorded for subclasses.
        if (sAnim == "Idle")
        {
            PlayIdle();
        }
    }

    public virtual void Stop()
    {
        m_sPlayingAnimation = string.Empty;
    }
    #endregion

    protected virtual void PlayIdle()
    {
    }

    // Time scale
    public override void SetTimeScale(float fTimeScale)
    {
        bool bIsChanged = false;
        // Compared before the base call, because the base overwrites m_fTimeScale.
        if (m_fTimeScale != fTimeScale)
        {
            bIsChanged = true;
        }

        base.SetTimeScale(fTimeScale);

        if (bIsChanged)
        {
            ReplayAnim();
        }

    }

    public virtual float GetTimeScale()
    {
        return m_fTimeScale;
    }

    protected void ReplayAnim()
    {
        if (IsPlaying())
        {
            // The name is saved first because Stop clears it.
            string sPlay = m_sPlayingAnimation;
            Stop();
            Play(sPlay);
        }
    }

    #region Shader
    protected virtual Material GetMaterial()
    {
        if (this is IShaderBuilding)
        {
            if (m_pMaterial == null)
            {
                // Unity's renderer.material returns a per-object material instance, and caching it
                // here avoids fetching it again on every call.
                m_pMaterial = GetComponent<MeshFilter>().renderer.material;
            }
            return m_pMaterial;
        }

        return null;
    }

    public void SetShaderKeyWord(string sKey, bool bEnable)
    {
        // Models that are not shader buildings have no material, so keyword changes on them do
        // nothing.
        if (GetMaterial() == null)
        {
            return;
        }

        if (bEnable)
        {
            GetMaterial().EnableKeyword(sKey);
        }
        else
        {
            GetMaterial().DisableKeyword(sKey);
        }
    }
    #endregion
}
