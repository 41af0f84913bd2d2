/*
 * Spawns pooled resource icons at an emitter object and flies each one to a destination object,
 * shrinking and fading it on the way. Callers set the emitter, destination and resource type, then
 * call StartEmitter. StartEmitterDefault does all of that in one call, taking the destination from
 * the management menu. The coroutine splits the total amount over the icons and spawns one every
 * 0.04 s. Each icon goes back to its pool when its flight ends.
 */
using UnityEngine;
using System.Collections;

public class ResourceEmitter : MonoBehaviour {

	/// <summary>
	/// This and m_pTarget hold the emitter, the place icons start from, not the place they fly to.
	/// </summary>
	Transform 		m_tTarget; 
	GameObject 		m_pTarget; 
	ResourceIcon 	m_imgResource;
	/// <summary>
	/// Destination the icons fly to. SpawnAnimatingResource reads its position for every icon.
	/// </summary>
	GameObject 		m_pResourceTarget;
	RESOURCE_TYPE 	m_eResourceType = RESOURCE_TYPE.Thorium;
	

	public void SetEmitter(GameObject pObj)
	{		
		if (pObj != null)
		{	
			m_pTarget = pObj;
			m_tTarget = pObj.transform;
		}
	}

	public void SetResourceTarget(GameObject pTarget)
	{		
		if (pTarget != null)
		{	
			m_pResourceTarget = pTarget;
		}
	}

	public void SetResourceType(RESOURCE_TYPE eType)
	{		
		m_eResourceType = eType;
	}

	/// <summary>
	/// The emitter, destination and type must already be set, because every spawn reads them.
	/// </summary>
	public void StartEmitter (int iSpriteAmount, int iTotalResource)
	{
		StartCoroutine(ResourceAnimationCoroutine(iSpriteAmount, iTotalResource));
	}

	public void StartEmitterDefault(GameObject pSource, RESOURCE_TYPE eResource)
	{
		GameObject pTarget = null;
		// If there is no ManagementMenu panel, or the type has no case, pTarget stays null.
		// SetResourceTarget then ignores it and keeps the previous destination.
		ManagementMenu pMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		if (pMenu != null)
		{
			switch(eResource)
			{		
				case  RESOURCE_TYPE.Cash:
					pTarget= pMenu.GetCashPosition();
					break;
				case RESOURCE_TYPE.Thorium:
					pTarget = pMenu.GetIconThorium().gameObject;
					break;
				case RESOURCE_TYPE.Nano:
					pTarget = pMenu.GetIconNano().gameObject;
					break;
				default:
					break;
			}	
		}
		
		SetEmitter(pSource);
		SetResourceTarget(pTarget);
		SetResourceType(eResource);

		// Random.Range with ints excludes the upper bound, so this gives 3 to 9 icons. Each
		// carries one unit, because the total equals the count.
		int iSpriteAmount = Random.Range(3,10);
		StartEmitter(iSpriteAmount, iSpriteAmount);
	}

	
	protected IEnumerator ResourceAnimationCoroutine (int iSpriteAmount, int iTotalResource)
	{
		yield return null;

		// The per-icon share is rounded up and the last icons take what is left. Total 10 over 3
		// icons: share 4, giving 4, 4, 2. Total 7 over 5 icons: share 2, giving 2, 2, 2, 1, 0.
		int iResourcePerSprite = Mathf.CeilToInt((float)iTotalResource / (float)iSpriteAmount);
		int iRemainingResource = iTotalResource;

		for (int i = 0; i < iSpriteAmount; ++i)
		{
			yield return new WaitForSeconds(0.04f);

			int iResource;
			if (iRemainingResource >= iResourcePerSprite)
			{
				iResource = iResourcePerSprite;
				iRemainingResource -= iResourcePerSprite;
			}
			else
			{
				iResource = iRemainingResource;
				iRemainingResource = 0;
			}

			SpawnAnimatingResource(i+1, iResource);
		}
	}
	
	protected void SpawnAnimatingResource(int iIndex, int iResource)
	{
		// Without an emitter nothing spawns, but the amount for this icon is still counted off.
		if(m_pTarget == null)
			return;
		
		ResourceIcon pResource = DorvenexPools.SpawnCollectResourceIcon();

		if(pResource != null )
		{
			pResource.SetResourceState(m_eResourceType);
			pResource.Data = iResource;

			Vector3 vInitialPosition = m_tTarget.position;
			vInitialPosition.z = vInitialPosition.z - 10;
			pResource.transform.position = vInitialPosition;
			
			Vector3 vFinalPosition = m_pResourceTarget.transform.position;
			// The destination's world position is turned into the icon's local frame. Its z is
			// then replaced by the emitter's local z minus 5.
			vFinalPosition= pResource.transform.InverseTransformDirection(vFinalPosition);
			vFinalPosition.z = m_tTarget.localPosition.z - 5;
		
			
			// The vector with a random x between -120 and 120 differs for each icon, so each
			// flight differs. The 0.7 s flight calls OnSpriteAnimateEnd when it finishes.
			VelsaniaAnimatePositionBezier.Do(pResource.gameObject,EZAnimation.ANIM_MODE.To , 
            vFinalPosition, new Vector3(Random.Range(-120f, 120f) ,vFinalPosition.z),
			new EZAnimation.Interpolator(EZAnimation.linear),0.7f ,0 ,null ,OnSpriteAnimateEnd);
			
			AnimateScale.Do(pResource.gameObject,  
			 EZAnimation.ANIM_MODE.FromTo ,
			 Vector3.one, Vector3.one*0.4f,new EZAnimation.Interpolator(EZAnimation.bounceOut),0.5f ,0 , null, null);
			 
			pResource.SetColorAlpha(1);
			// The fade delay works out to 0.06 s per index, so the third icon starts its 0.75 s
			// fade 0.18 s after it spawns.
			VelsaniaFade.DoAlpha(pResource,EZAnimation.ANIM_MODE.FromTo ,1,0, 
			new EZAnimation.Interpolator(EZAnimation.quadraticOut),0.75f ,0.1f*iIndex - 0.04f*iIndex  ,null ,null );
		}
	}
	
	protected void OnSpriteAnimateEnd(EZAnimation pAnim)
	{
		if (pAnim.GetSubject()!=null)
		{
			if (pAnim.GetSubject() is GameObject)
			{
				// The icon goes back to the icon pool after 0.5 s, and its trajectory animation is
				// stopped without being finished.
				GameObject  pObjAnim = (GameObject) pAnim.GetSubject();
				DorvenexPools.GetCollectResourceIconPool().Despawn(pObjAnim, 0.5f);
				EZAnimator.instance.Stop(pObjAnim, EZAnimation.ANIM_TYPE.AnimateTrajectory, false);
			}
		}
	}
}
