/*
 * Base for HUD elements placed over world points. Show and Hide switch the object's active state.
 * Move places it with a fixed upward offset. Subclasses override PlayAnimation and
 * OnFinishAnimation, and Initialize starts the animation.
 */
using UnityEngine;

public class AnimateHUDs : BaseMonoBehaviour{

	public virtual void Initialize()
	{
		PlayAnimation();
	}
	
	public void Show()
	{
		GetGameObject().SetActive(true);
	}
	
	public void Hide()
	{
		GetGameObject().SetActive(false);
	}

	/// <summary>
	/// Adds m_pPositionOffset, so a point at (2,0,3) puts the HUD at (2,0.8,3); SetPosition skips
	/// the offset.
	/// </summary>
	public virtual void Move(Vector3	pPoint)
	{
		GetTransform().position = pPoint + m_pPositionOffset;
	}

	public virtual void SetPosition(Vector3 pPoint)
	{
		GetTransform().position	= pPoint;
	}

	public virtual void SetScale(Vector3	pScale)
	{
		GetTransform().localScale	= pScale;
	}

	public virtual void PlayAnimation()
	{

	}

	public virtual void OnFinishAnimation()
	{

	}

	protected bool m_playAnimation;

	private Vector3			m_pPositionOffset = new Vector3(0.0f, 0.8f, 0.0f);
}
