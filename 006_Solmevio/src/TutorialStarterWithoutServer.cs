/*
 * Deactivates the objects in m_DisableOnPlay in Awake, skipping null entries. Two frames later it
 * starts TutorialBattle with Initialize(false, false), unless an existing TutorialBattle instance
 * reports m_bHadStartedFromStart. Either way, the component then destroys itself.
 */
using UnityEngine;
using System.Collections;

public class TutorialStarterWithoutServer : MonoBehaviour
{
    public GameObject[] m_DisableOnPlay; 

    void Awake()
    {
        foreach(GameObject pObj in m_DisableOnPlay)
        {
            if(pObj != null)
                pObj.SetActive(false);
        }
    }

    void Start()
    {
        StartCoroutine(Starts());
    }

    IEnumerator Starts()
    {
        yield return null;
        if (SingletonComponent<TutorialBattle>.GetInstance() != null && SingletonComponent<TutorialBattle>.GetInstance().m_bHadStartedFromStart)
        {
            // Destroy(this) removes only this component and leaves its GameObject in place.
            Destroy(this);
            yield break;
        }

        yield return null;
        TutorialBattle.Initialize(false, false);
        Destroy(this);
    }
}
