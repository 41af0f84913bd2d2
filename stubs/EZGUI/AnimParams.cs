// Stand-in for the EZ GUI asset (Above & Beyond Software): AnimParams, the parameters of one
// animation of a transition.
using UnityEngine;

/// <summary>
/// Parameters of one animation of a transition (EZTransition): what an animation's
/// Start( GameObject, AnimParams ) reads. Which fields count depends on the animation: vec/vec2 for
/// positions, color/color2 for fades, floatVal for the fade flow.
/// </summary>
[System.Serializable]
public class AnimParams
{
	/// <summary>
	/// By, To or FromTo; with FromTo the second value is the destination.
	/// </summary>
	public EZAnimation.ANIM_MODE mode = EZAnimation.ANIM_MODE.To;

	public float delay = 0f;

	/// <summary>
	/// Seconds; negative loops without end.
	/// </summary>
	public float duration = 1f;

	public EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear;

	public bool pingPong = false;

	public bool restartOnRepeat = false;

	public float repeatDelay = 0f;

	public Vector3 vec;

	public Vector3 vec2;

	public Color color = Color.white;

	public Color color2 = Color.white;

	public float floatVal = 0f;

	/// <summary>
	/// The transition the animation belongs to; its OnAnimEnd is the completion delegate.
	/// </summary>
	public EZTransition transition;
}
