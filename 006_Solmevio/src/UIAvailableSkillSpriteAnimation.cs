/*
 * Makes a sprite pulse between its start size and 1.1 times that size while the component is
 * enabled, and cancels the animation when it is disabled.
 */
using UnityEngine;

public class UIAvailableSkillSpriteAnimation : MonoBehaviour
{
	[SerializeField]
	protected UISimpleSprite m_spriteTarget;


	protected float m_fScaleFinal = 1.1f;


	protected void Reset()
	{
		// Unity calls this in the editor when the component is added or reset; it picks up the
		// sprite on the same object.
		m_spriteTarget = GetComponent<UISimpleSprite>();
	}


	protected void OnEnable()
	{
		StartAnimation();
	}

	
	protected void OnDisable()
	{
		StopAnimation();
	}


	public void StartAnimation()
	{
		if(m_spriteTarget != null)
		{
			float fTime = 1;
			Vector3 stInitScale = m_spriteTarget.GetStartSizeScale();

			Vector3 stEndScale = stInitScale * m_fScaleFinal;

			m_spriteTarget.SetSizeScale(stInitScale);
			AnimateSpriteSizeScale animationSize = AnimateSpriteSizeScale.Do(m_spriteTarget
				, EZAnimation.ANIM_MODE.From, stInitScale
				, stEndScale, EZAnimation.quadraticInOut, -fTime, 0);
			// Ping-pong makes the scale swing back and forth between the two sizes.
			animationSize.pingPong = true;
		}
	}

	public void StopAnimation()
	{
		EZAnimator.instance.Cancel(m_spriteTarget);
	}
}
