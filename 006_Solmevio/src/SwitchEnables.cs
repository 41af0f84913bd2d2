/*
 * Two on-screen buttons, labelled 1 and 2, each deactivate every object in m_Objects and then
 * reactivate only the first or the second entry.
 */
using UnityEngine;

public class SwitchEnables : MonoBehaviour {

    public GameObject[] m_Objects;

    void OnGUI()
    {
        Rect pRect = new Rect(0, 100, 100, 50);
        if (GUI.Button(pRect, "1"))
        {
            foreach(GameObject pObj in m_Objects)
            {
                pObj.SetActive(false);
            }
            m_Objects[0].SetActive(true);
        }

        pRect = new Rect(0, 150, 100, 50);
        if (GUI.Button(pRect, "2"))
        {
			foreach(GameObject pObj in m_Objects)
			{
				pObj.SetActive(false);
			}
			// Needs at least two entries in m_Objects.
			m_Objects[1].SetActive(true);
        }
    }
}
