/*
 * Sets Time.timeScale from an on-screen slider between 0 and 5; the top-left button, labelled with
 * the slider value, puts the time scale back to 1.
 */
using UnityEngine;


public class PcGameCheats : MonoBehaviour {

	float m_fTime = 1;

	void OnGUI()
	{
		if (GUI.Button (new Rect(0,0,50,50), m_fTime.ToString())) 
		{
			Time.timeScale = 1;				
		}

		float newVal = GUI.HorizontalSlider(new Rect(Screen.width * 0.1f, 50, Screen.width * 0.2f, Screen.height*0.1f), m_fTime, 0.0F, 5f);
		if(newVal != m_fTime)
		{
			Time.timeScale = newVal;
			m_fTime = newVal;
		}
	}
}
