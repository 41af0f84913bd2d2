/*
 * Pooled visual model of a building. On spawn it records the pool prefab's local position and
 * rotation as its start pose and resets the time scale; on despawn it resets the layer and time
 * scale. It holds its own BuildingSettings instance filled by CopyFrom, and it builds levitate,
 * spin and squash tweens whose durations shrink as the time scale grows.
 */
using UnityEngine;

public class BuildingModel : BaseMonoBehaviour , IPoolObject
{
    public Vector3 m_OriginalScale = Vector3.one;
    protected BuildingSettings m_pBuildingSettings;
	protected Vector3 m_vStartPos;
	protected Quaternion m_qStartRotation;

    [SerializeField]
    [HideInInspector]
    protected Vector3 m_vMeshSize;

    protected float m_fTimeScale;

    public Collider m_BuildingColliderRef = null;

    protected void Reset()
    {
    }

	public virtual void OnSpawn()
	{
        m_fTimeScale = 1.0f;

        // Start pos
        if (PoolOwner != null)
        {
            Transform tPrefab = PoolOwner.GetPrefab().transform;
            if (tPrefab != null)
            {
                m_vStartPos = tPrefab.localPosition;
                m_qStartRotation = tPrefab.localRotation;
            }
        }
	}

    public virtual void OnDespawn()
    {
        gameObject.layer = (int)Layers.Default;
        m_fTimeScale = 1.0f;
    }

    public virtual void OnDespawnIn(float fTime)
    {
    }

    private IPool m_pool = null;
    public IPool PoolOwner
    {
        get { return m_pool; }
        set { m_pool = value; }
    }

    public void SetBuildingSettings(BuildingSettings pBuildingSettings)
    {
        // Settings are copied into a new instance instead of keeping the caller's object.
        m_pBuildingSettings = new BuildingSettings();
        m_pBuildingSettings.CopyFrom(pBuildingSettings);
    }

    public void Despawn()
    {
        // With no owning pool, the object is destroyed instead of returned.
        if (PoolOwner != null)
        {
            PoolOwner.Despawn(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

	public BuildingSettings GetBuildingSettings()
    {
		return m_pBuildingSettings;
	}

	/// <summary>
	/// GetBuildingType and GetBuildingLevel need SetBuildingSettings to have been called first.
	/// </summary>
	public BUILDING_TYPE GetBuildingType()
	{
		return m_pBuildingSettings.m_eBuildingType;
	}
    
	public int GetBuildingLevel()
    {
        return m_pBuildingSettings.m_iTowerLevel;
    }
	
	public Vector3 GetStartPos()
	{
		return m_vStartPos;
	}
	
	public Quaternion GetStartRotation()
	{
		return m_qStartRotation;
	}
	
	public void ResetPosition()
	{
		GetTransform().localPosition = GetStartPos();
	}
	
	public Vector3 GetMeshSize()
	{
		return m_vMeshSize;
	}

    /// <summary>
    /// Keeps only the height, so the result can be used as a purely vertical offset.
    /// </summary>
    public Vector3 GetMeshSizeAsHeight()
    {
        Vector3 size = GetMeshSize();
        size.x = 0.0f;
        size.z = 0.0f;
        return size;
    }

    public virtual void SetTimeScale(float fTimeScale)
    {
       m_fTimeScale = fTimeScale;
    }

    public virtual float GetTimeScale()
    {
        return m_fTimeScale;
    }

    public AnimatePosition AnimateTransformLevitate(Transform tObj, Vector3 vAmount)
    {
        float fDuration = 3.0f;

        // Higher time scale means a faster tween. For example, time scale 2 turns 3s into 1.5s,
        // and a time scale of zero is not guarded.
        fDuration /= GetTimeScale();

        AnimatePosition aAnim = AnimatePosition.Do(tObj.gameObject, EZAnimation.ANIM_MODE.By,
               vAmount,
               new EZAnimation.Interpolator(EZAnimation.quadraticInOut),
               -fDuration, 0);
        aAnim.pingPong = true;

        return aAnim;
    }

    public AnimatePosition AnimateTransformLevitate(Transform tObj)
    {
        // Levitates by one unit along the object's backward direction.
        Vector3 vAmount = tObj.forward * -1;
        return AnimateTransformLevitate(tObj, vAmount);
    }

    protected AnimateRotationEuler AnimateTransformRotate(Transform tObj, float fDuration = 2.5f, bool bClockWise = false, bool bVertical = false)
    {
        fDuration /= GetTimeScale();

        Vector3 vAmount = Vector3.zero;
        // Index 1 spins around Y when vertical; otherwise index 2 spins around Z.
        int iIndex = bVertical ? 1 : 2;

        if (bClockWise)
        {
            // A full turn of 360 degrees, with the sign choosing the direction; with no ping-pong
            // the turn does not reverse.
            vAmount[iIndex] = 360;
        }
        else
        {
            vAmount[iIndex] = -360;
        }

        AnimateRotationEuler aAnim = AnimateRotationEuler.Do(tObj.gameObject, EZAnimation.ANIM_MODE.By,
               vAmount,
               new EZAnimation.Interpolator(EZAnimation.linear),
               -fDuration, 0);

        aAnim.pingPong = false;

        return aAnim;
    }

    public void AnimateSquash()
    {
        Vector3 vSquashScale = m_OriginalScale;
        Vector3 vSquashTo = new Vector3(0.8f, 1f, 1.2f);

        // Scales from m_OriginalScale toward (0.8, 1, 1.2) in 0.1s, and ping-pong with amount 1
        // plays it back once.
        AnimateScale hScale = AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, vSquashScale, vSquashTo, new EZAnimation.Interpolator(EZAnimation.linear), 0.1f, 0);
        hScale.pingPong = true;
        hScale.pingPongAmount = 1;

        // The 0.2s given here equals the 0.1s out plus 0.1s back of the squash.
        Scheduler.ScaleObject(gameObject, vSquashScale, 0.2f);
    }

    public virtual void SetParticlesVisible( bool bVisible )
    {
    }
}
