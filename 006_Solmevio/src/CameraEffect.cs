using UnityEngine;

public class CameraEffect : MonoBehaviour {

	public float m_AlplhaLevel;
	public Color m_OriginalColor;

	// Use this for initialization
	void Start () {
		// Keeps the color the material started with.
		m_OriginalColor = renderer.material.color;
	}

	public void PlayAnimation()
	{
	}

	public void FadeIn()
	{
	}

	public void FadeOut()
	{
	}

	// Update is called once per frame
	void Update () {

	}
}
