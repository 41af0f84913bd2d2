/*
 * A progress-bar icon that holds a skill type and level and can live in a pool. It remembers its
 * owning pool. On despawn it drops its input delegate and returns to its starting size scale.
 */
using UnityEngine;

public class SkillIcon : UIProgressBar, IPoolObject
{
	protected SkillType m_eSkillType;
	protected int m_iSkillLevel;

	#region IPoolObject interface

	private IPool m_pool;

	protected override void Awake ()
	{
		// While playing, it uses the UI manager's default UI camera when one exists. Otherwise it
		// keeps the camera it already has.
		if(Application.isPlaying && UIManager.instance != null && UIManager.instance.GetDefaultUICamera() != null)
			renderCamera = UIManager.instance.GetDefaultUICamera().camera;
		base.Awake ();
	}

	public virtual void OnSpawn()
	{}
	
	public virtual void OnDespawn()
	{
		this.inputDelegate = null;
		SetSizeScale(GetStartSizeScale());
	}

	public virtual void OnDespawnIn(float fTime)
	{}

	public IPool PoolOwner
	{
		get
		{
			return m_pool;
		}	
	
		set
		{
			m_pool = value;
		}
	}

	public void Despawn ()
	{
		// Despawn returns the icon to its owning pool. With no pool, the object is destroyed.
		if(PoolOwner != null)
		{
			PoolOwner.Despawn(gameObject);
		}
		else
		{
			Object.Destroy(gameObject);
		}
	}
	
	#endregion


	public void SetSkillType(SkillType eSkillType)
	{
		m_eSkillType = eSkillType;
	}

	public SkillType GetSkillType()
	{
		return m_eSkillType;
	}

	public void SetSkillLevel(int iLevel)
	{
		m_iSkillLevel = iLevel;
	}

	public int GetSkillLevel()
	{
		return m_iSkillLevel;
	}


	public void SetEnabled(bool bEnabled)
	{
		// An enabled icon shows a full bar (1) and a disabled icon an empty one (0).
		if(bEnabled)
		{
			Value = 1;
		}
		else
		{
			Value = 0;
		}
	}
}
