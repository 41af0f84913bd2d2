/*
 * Spins an object around its own up axis each frame and, on request, grows or shrinks its X and Z
 * scale at m_fadeSpeed units per second between zero and its starting scale, leaving Y unchanged.
 * FadeIn and FadeOut only set flags; LateUpdate applies the active fade every frame.
 */
using UnityEngine;

public class DestinyPointScript : MonoBehaviour {

	public float m_RotationSpeed;

	private Vector3 m_startScale;
	public float m_fadeSpeed;
	public bool m_bFadeIn;
	public bool m_bFadeOut;

    private Vector3 m_ScaleFadeSpeed;

	// Use this for initialization
	void Start () {
        m_startScale = transform.localScale;
        // The fading scale starts at full size, so a FadeIn before any FadeOut changes nothing.
        m_ScaleFadeSpeed = m_startScale;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if( m_bFadeIn )
			DoFadeIn();
		else if( m_bFadeOut )
			DoFadeOut();

		transform.RotateAround(transform.up, m_RotationSpeed * Time.deltaTime);
	}

	public void FadeIn()
	{
		m_bFadeIn = true;
		m_bFadeOut = false;
	}

	public void FadeOut()
	{
		m_bFadeOut = true;
		m_bFadeIn = false;
	}

	public void DoFadeIn()
	{
        m_ScaleFadeSpeed += new Vector3( m_fadeSpeed * Time.deltaTime, 0, m_fadeSpeed * Time.deltaTime);
        if (m_ScaleFadeSpeed.x > m_startScale.x || m_ScaleFadeSpeed.z > m_startScale.z)
        {
            m_ScaleFadeSpeed.x = m_startScale.x;
            m_ScaleFadeSpeed.z = m_startScale.z;
        }

		transform.localScale = m_ScaleFadeSpeed;
	}

	public void DoFadeOut()
	{
        m_ScaleFadeSpeed -= new Vector3(m_fadeSpeed * Time.deltaTime, 0, m_fadeSpeed * Time.deltaTime);
        if (m_ScaleFadeSpeed.x <0 || m_ScaleFadeSpeed.z <0)
        {
            m_ScaleFadeSpeed.x = 0;
            m_ScaleFadeSpeed.z = 0;
        }

		transform.localScale = m_ScaleFadeSpeed;
	}
}
