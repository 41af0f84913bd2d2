/*
 * Displays a clan icon as a pooled sprite, taking either a texture or a Resources path. A null or
 * failed load leaves the current texture in place, and SetParent reparents the icon with unit
 * scale, a position and a size.
 */
using UnityEngine;

public class ClanIcon : SimpleSprite, IPoolObject
{
	private string m_sIconPath;

	private IPool m_pool;

	public virtual void OnSpawn()
	{
	}

	public virtual void OnDespawn()
	{
	}

	public virtual void OnDespawnIn(float fTime)
	{
	}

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

	public void Despawn()
	{
		if (PoolOwner != null)
		{
			PoolOwner.Despawn(base.gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void SetIcon(Texture2D pTex)
	{
		if (pTex != null)
		{
			SetTexture(pTex);
		}
	}

	public void SetIcon(string sPath)
	{
		// The path is stored only after a successful load, so it always names the texture being
		// shown.
		Texture2D texture2D = Resources.Load(sPath) as Texture2D;
		if (texture2D != null)
		{
			SetIcon(texture2D);
			m_sIconPath = sPath;
		}
	}

	public void SetParent(Transform pParent, Vector3 localPosition, Vector2 size)
	{
		base.transform.parent = pParent;
		base.transform.localScale = Vector3.one;
		base.transform.localPosition = localPosition;
		SetSize(size);
	}
}
