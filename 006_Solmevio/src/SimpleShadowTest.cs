/*
 * Two GUI buttons drive this component: one swaps which of two objects in m_Toogler is active, and
 * the other shows or hides every Bullet-tagged object found at Start. Start calls Toogle once, so
 * the first entry begins shown and the second hidden.
 */
using UnityEngine;

public class SimpleShadowTest : MonoBehaviour {

	GameObject[] pp;
	bool m_bEnabled = false;
	public GameObject[] m_Toogler;
	bool m_bShadowEnabled = true;
	void Start () 
	{
		pp = GameObject.FindGameObjectsWithTag ("Bullet");
		Debug.Log ("AAAA");
		Toogle ();
	}
	
	void Init () 
	{
		pp = GameObject.FindGameObjectsWithTag ("Bullet");
		Debug.Log ("AAAA");
		Toogle ();
	}
	
	void OnGUI()
	{
		if (GUI.Button (new Rect (0, 200, 100, 50), "[" + (m_bEnabled?"SimpleShadow":"NonShadow") + "]")) 
		{
			Toogle();
		}

		if (GUI.Button (new Rect (0, 250, 100, 50), "Remove")) 
		{
			m_bShadowEnabled = !m_bShadowEnabled;
			foreach (var pppp in pp) 
			{
				pppp.SetActive (m_bShadowEnabled);
			}
		}
	}

	void Toogle()
	{
		m_bEnabled = !m_bEnabled;
		// m_Toogler needs at least two entries; only indices 0 and 1 are used.
		m_Toogler [0].SetActive (m_bEnabled);
		m_Toogler [1].SetActive (!m_bEnabled);
	}
	
}
