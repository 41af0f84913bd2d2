/*
 * Shows one selection sprite, loaded lazily from a bundle prefab, over a target transform. Init
 * runs once until Clear destroys the sprite and resets the state, so a later call loads it again.
 * SetTarget, SetVisible and SetScale each call Init first.
 */
using UnityEngine;

public class TutorialSelection
{
	const string IMAGE_PATH = "TutorialSelection";
	
	protected PackedSprite m_pPackedSprite;
	protected Transform m_tTarget;
	protected bool m_bInitialized;
	
	protected Vector3 m_vOffset;
	
	public TutorialSelection() : base()
	{
	}
	
	public void Init()
	{
		if (m_bInitialized)
		{
			return;
		}
		m_bInitialized = true;
		
		GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, IMAGE_PATH);
		
		if (pPrefab != null)
		{
			GameObject pObj = GameObject.Instantiate(pPrefab) as GameObject;
			if (pObj)
			{
				m_pPackedSprite = pObj.GetComponent<PackedSprite>();
			}
		}
		
		if (m_pPackedSprite != null)
		{
			m_pPackedSprite.gameObject.SetActive(false);
		}
	}
	
	public void Clear()
	{
		if (m_bInitialized)
		{
			if (m_pPackedSprite != null)
			{
				GameObject.Destroy(m_pPackedSprite.gameObject);
				m_pPackedSprite = null;
			}
			m_tTarget = null;
			m_vOffset = Vector3.zero;
			
			m_bInitialized = false;
		}
	}
	
	public bool IsInitialized()
	{
		return m_bInitialized;
	}
	
	/// <summary>
	/// The offset is applied only here, so SetOffset must be called before SetTarget; setting the
	/// same target again returns early and does not move the sprite.
	/// </summary>
	public void SetTarget(Transform tTarget)
	{
		if (ReferenceEquals(tTarget, m_tTarget))
		{
			return;
		}
		m_tTarget = tTarget;
		
		if (tTarget != null)
		{
			Init();
			if (m_pPackedSprite != null)
			{
				Vector3 vPos = tTarget.position;
				// Places the sprite 229 units lower in z than the target, then adds the offset.
				vPos.z -= 229f;
				vPos += m_vOffset;
				
				m_pPackedSprite.transform.position = vPos;
			}
		}
	}
	
	public void SetVisible(bool bVisible, bool bPlayAnimation=false)
	{
		Init();
		if (m_pPackedSprite == null)
		{
			return;
		}
		
		m_pPackedSprite.gameObject.SetActive(bVisible);
		if (bVisible)
		{
			if (bPlayAnimation)
			{
				m_pPackedSprite.PlayAnim(0);
			}
			else
			{
				// Without animation, shows the last frame of animation 0.
				UVAnimation pAnim = m_pPackedSprite.GetAnim(0);
				if (pAnim != null)
				{
					m_pPackedSprite.SetFrame(0, pAnim.GetFrameCount() - 1);
				}
			}
		}
	}
	
	public void SetOffset(Vector3 vOffset)
	{
		m_vOffset = vOffset;
	}
	
	public void SetScale(Vector3 vScale)
	{
		Init();
		if (m_pPackedSprite != null)
		{
			m_pPackedSprite.transform.localScale = vScale;
		}
	}
}
