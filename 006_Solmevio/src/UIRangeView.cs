/*
 * A range shape built from several sprites that are coloured, faded and sized as one. It
 * implements IColorable, so the fade helper can animate it as a single object. Spawning fades it
 * in over 0.2 s. Despawn fades it out so the fade ends as the pool or Destroy removes it.
 */
using UnityEngine;

/// <summary>
/// UI range view.
/// </summary>
public class UIRangeView : AutoReferenceMonoBehaviour, IColorable, IPoolObject
{
	public const float FADE_IN	= 0.2f;
	public const float FADE_OUT	= 0.4f;

	[SerializeField]
	protected SpriteRoot[]	m_vSprites;

	protected Transform		m_tTransform;

	private IPool m_pool;

	public void		SetColorAlpha(float a)
	{
		// Null entries are skipped here and in the other loops over the sprites.
		for (int i = 0; i < m_vSprites.Length; i++)
		{
			SpriteRoot	pSprite = m_vSprites[i];
			if (pSprite != null)
			{
				pSprite.SetColorAlpha(a);
			}
		}
	}

	public Color	Color
	{
		get
		{
			// The first sprite's colour stands for the whole view; white is returned when there is
			// none.
			if (m_vSprites.Length > 0 && m_vSprites[0] != null)
			{
				return m_vSprites[0].Color;
			}
			return Color.white;
		}
		set
		{
			for (int i = 0; i < m_vSprites.Length; i++)
			{
				SpriteRoot	pSprite = m_vSprites[i];
				if (pSprite != null)
				{
					pSprite.Color = value;
				}
			}
		}
	}

	public void		SetColorRGB(Color c)
	{
		// Changes only RGB and keeps the current alpha, which is read from the first sprite.
		c.a = Color.a;
		Color = c;
	}

	public Transform	GetTransform()
	{
		if (m_tTransform == null)
		{
			m_tTransform = transform;
		}
		return m_tTransform;
	}

	public void		SetRadius(float fRadius)
	{
		// The diameter is used as the sprite width and height.
		Vector2		vSize = new Vector2(fRadius * 2.0f, fRadius * 2.0f);

		SetSize(vSize);
	}

	public void		SetSize(Vector2 vSize)
	{
		for (int i = 0; i < m_vSprites.Length; i++)
		{
			SpriteRoot	pSprite = m_vSprites[i];
			if (pSprite != null)
			{
				pSprite.SetSize(vSize);
			}
		}
	}

	public void		SetCenter(Vector3 vCenter)
	{
		if (m_vSprites.Length > 0 && m_vSprites[0] != null)
		{
			// Only the first sprite is moved to the centre.
			m_vSprites[0].GetTransform().localPosition = vCenter;
		}
	}
	
	public virtual void	OnSpawn()
	{
		VelsaniaFade.DoAlpha(this, EZAnimation.ANIM_MODE.FromTo, 0.0f, 1.0f, new EZAnimation.Interpolator(EZAnimation.linear), FADE_IN, 0.0f,
						null, null);
	}
	
	public virtual void	OnDespawn()
	{
		SpawnPool	pPool = PoolOwner as SpawnPool;
		if (pPool != null)
		{
			// When returned to its pool, the object is handed back to the pool's parent.
			pPool.ResetParent(gameObject);
		}
	}

	public virtual void	OnDespawnIn(float fTime)
	{
	}

	public IPool PoolOwner
	{
		get { return m_pool; }
		set { m_pool = value; }
	}

	public void	Despawn()
	{
		// Pooled views fade out over 0.4 s before returning; unpooled ones are destroyed at once.
		if (PoolOwner != null)
			Despawn(FADE_OUT);
		else
			Destroy(gameObject);
	}

	public void	Despawn(float fDelay)
	{
		if (fDelay < FADE_OUT)
		{
			// When the delay is shorter than the fade, the fade is squeezed into the whole delay.
			VelsaniaFade.DoAlpha(this, EZAnimation.ANIM_MODE.To, 0.0f, new EZAnimation.Interpolator(EZAnimation.linear), fDelay, 0.0f,
							null, null);
		}
		else
		{
			// A longer delay waits first and then fades. For 1.0 s, the view waits 0.6 s and fades
			// for 0.4 s, ending as it is removed.
			float	fAddDelay = fDelay - FADE_OUT;

			Scheduler.Execute(() =>
				{
					VelsaniaFade.DoAlpha(this, EZAnimation.ANIM_MODE.To, 0.0f, new EZAnimation.Interpolator(EZAnimation.linear), UIRangeView.FADE_OUT, 0.0f,
									null, null);
				},
				fAddDelay);
		}

		if (PoolOwner != null)
			PoolOwner.Despawn(gameObject, fDelay);
		else
			Destroy(gameObject, fDelay);
	}

	void DespawnFade()
	{
		VelsaniaFade.DoAlpha(this, EZAnimation.ANIM_MODE.To, 0.0f, new EZAnimation.Interpolator(EZAnimation.linear), FADE_OUT, 0.0f,
							null, null);
	}
}
