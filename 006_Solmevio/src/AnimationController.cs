/*
 * Wraps a Unity Animation component: plays a named clip only when it exists and isn't already
 * playing, and stops clips by name.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour 
{
	public Animation m_pUnityAnimation;
	// Use this for initialization
	void Start () 
	{
	
	}

	public void PlayAnimation(string pName)
	{
		if (!m_pUnityAnimation.GetClip(pName))
		{
			Debug.Log("Animation Not Found...");
			return;
		}
		if (!m_pUnityAnimation.IsPlaying(pName))
		{
			m_pUnityAnimation.Play(pName);
		}
	}

	public void BlendAnimation(string pName)
	{
	}

	public void StopAnimation(string pName)
	{
		m_pUnityAnimation.Stop(pName);
	}

}
