/*
 * Shrink-and-spin effect for a HUD marker. Initialize restores the scale cached in Start and
 * starts the animation. Update then rotates and shrinks the marker every frame. When its x scale
 * reaches zero, it restores the scale and hides itself.
 */
using UnityEngine;

public class DestinyPointAnimation : AnimateHUDs {

	// Use this for initialization
	public override void Start () {
		m_originalScale		= GetTransform().localScale;
	}

	public override void Initialize()
	{
		m_playAnimation		= false;
		GetTransform().localScale	= m_originalScale;
		// base.Initialize calls PlayAnimation, which sets the flag cleared just above.
		base.Initialize();
	}

	// Update is called once per frame
	void Update () {
		if (m_playAnimation)
		{
			RotateAndScale();
		}
	}

	public override void PlayAnimation()
	{
		m_playAnimation	= true;
	}

	public void RotateAndScale()
	{
		GetTransform().RotateAround(GetTransform().up, m_rotationSpeed * Time.deltaTime);
		// Each axis loses m_rotationSpeed units per second, so with speed 2 and scale 1 the marker
		// is gone after about half a second.
		GetTransform().localScale	-= new Vector3(1.0f, 1.0f, 1.0f) * m_rotationSpeed * Time.deltaTime; 

		if (GetTransform().localScale.x <= 0.0f)
			OnFinishAnimation();
	}

	public override void OnFinishAnimation()
	{
		m_playAnimation		= false;
		GetTransform().localScale	= m_originalScale;
		Hide();
	}

	public float	m_rotationSpeed;
	public Vector3	m_originalScale;
}
