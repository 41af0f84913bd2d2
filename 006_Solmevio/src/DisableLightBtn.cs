/*
 * Draws an unlabeled button at (100,0) that toggles the scene object named "Lights", looking it up
 * again if Start did not find it. The first press activates it, since the flag starts false.
 */
using UnityEngine;

public class DisableLightBtn : MonoBehaviour
{
    bool m_bEnabled = false;

    GameObject m_bGO = null;

    void Start()
    {
        m_bGO = GameObject.Find("Lights");
    }

    void OnGUI()
    {
        Rect pRect = new Rect(100, 0, 100, 50);
        if (GUI.Button(pRect, string.Empty))
        {
            if (!m_bGO)
                m_bGO = GameObject.Find("Lights");

            if (m_bGO)
            {
                m_bEnabled = !m_bEnabled;
                m_bGO.SetActive(m_bEnabled);
            }
        }
    }
}
