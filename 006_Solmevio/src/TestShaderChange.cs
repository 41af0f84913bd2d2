/*
 * Each frame adds m_Increase to a counter and writes the result to four hue-shift properties of
 * the renderer's material. A GUI button swaps that material's shader between m_shad1 and m_shad2.
 */
using UnityEngine;

public class TestShaderChange : MonoBehaviour {

	public Shader m_shad1;
	public Shader m_shad2;
	public float m_Increase = 1.0f;

	float m_fTest = 1.0f;
	bool m_bMyShader = true;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		m_fTest += m_Increase;
		// sharedMaterial is the material asset itself, so these values reach every renderer using
		// it and stay on the asset when set in the editor.
		transform.gameObject.transform.renderer.sharedMaterial.SetFloat ("_HueShift1", m_fTest);
		transform.gameObject.transform.renderer.sharedMaterial.SetFloat ("_HueShift2", m_fTest);
		transform.gameObject.transform.renderer.sharedMaterial.SetFloat ("_HueShift3", m_fTest);
		transform.gameObject.transform.renderer.sharedMaterial.SetFloat ("_HueShift4", m_fTest);
	}

	void OnGUI()
	{
		if (GUI.Button (new Rect (0, 150, 100, 50), "ToogleShader")) 
		{
			// m_bMyShader starts true, so the first press selects m_shad2.
			m_bMyShader = !m_bMyShader;
			if(m_bMyShader)
			{
				transform.gameObject.transform.renderer.sharedMaterial.shader = m_shad1;
			}
			else
			{
				transform.gameObject.transform.renderer.sharedMaterial.shader = m_shad2;
			}
		}
	}
}
