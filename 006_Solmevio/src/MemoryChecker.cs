/*
 * Draws a column of IMGUI debug buttons that open and remove a ShoppingPopup, load and destroy a
 * Resources prefab, unload unused assets, spawn test enemies and switch scenes. Start fills
 * m_pRects once. Every OnGUI pass then walks those rects in order through the local counter iRect,
 * so each button keeps a fixed slot. m_Test holds the popup between passes, so the TestGui button
 * alternates between opening it and removing it.
 */
using UnityEngine;

public class MemoryChecker : MonoBehaviour {

    /// <summary>
    /// Ten slots, of which OnGUI uses nine; one more button still fits, but two more would index
    /// past the array.
    /// </summary>
    private Rect[] m_pRects;
    public ShoppingPopup m_Test;
    public string sTest = "Prefabs/Popup/ShoppingPopup";

	// Use this for initialization
	void Start () {
        int iRectAmount = 10;
        m_pRects = new Rect[iRectAmount];
        for (int i = 0; i < iRectAmount; ++i)
        {
            // Stacks 100x50 rects downward from y = 50, so slot 3 sits at y = 3 * 50 + 50 = 200.
            m_pRects[i] = new Rect(0.0f, i * 50.0f + 50.0f, 100.0f, 50.0f);
        }
	}

    void OnGUI()
    {
        // Reset on every pass so that the nth button always takes rect n.
        int iRect = 0;

        if (GUI.Button(m_pRects[iRect++], "Remove"))
        {
            ShoppingPopup popup = UIPopupManager.GetPopup<ShoppingPopup>();
            popup.Remove();
            popup = null;
        }

        if (GUI.Button(m_pRects[iRect++], "TestGui"))
        {
            if (m_Test == null)
            {
                m_Test = UIPopupManager.GetPopup<ShoppingPopup>();
                m_Test.Open();
                m_Test.SetSection(SHOPPING_SECTION.None, null);

                Debug.Log("OPEN!");
            }
            else
            {
                // THIS METHODS WILL RESULT IN THE POPUP PASSING THROUGH ITS CLOSE FUNCTION, AS THIS NOW IS NECESARY

                UIPopupManager.RemovePopup(m_Test);
                m_Test = null;

                // Release runs one second after the removal, in a later frame, and unloads assets
                // that nothing references any more.
                Invoke("Release", 1.0f);

                Debug.Log("CLOSE!");
            }
        }

        if (GUI.Button(m_pRects[iRect++], "SchedRemover"))
        {
            if (m_Test == null)
            {
                m_Test = UIPopupManager.GetPopup<ShoppingPopup>();
            }
            GameWorld.GetInstance().ScheduleClearResources(m_Test);

        }
        
        if (GUI.Button(m_pRects[iRect++], "Load1"))
        {
            GameObject pPrefab = (GameObject)Resources.Load(sTest, typeof(GameObject));

            if (pPrefab != null)
            {
                Debug.Log("Prefab loadded with success!!");
            }
            else
            {
                Debug.Log("Prefab was not loaded...");
            }

            if (pPrefab != null)
            {
                // The true argument lets Unity destroy the loaded asset itself, not only a scene
                // instance.
                GameObject.DestroyImmediate(pPrefab, true);
                Debug.Log("Prefab destroyed!!");
            }
            
        }

        if (GUI.Button(m_pRects[iRect++], "UnloadUnusedAssets"))
        {
            Resources.UnloadUnusedAssets();
        }

        // -----------   TESTS -------------

        if (GUI.Button(m_pRects[iRect++], "CreateBeetle"))
        {
            GameObject pPrefab = (GameObject)Resources.Load("Prefabs/Enemies/BeetleNew");
            pPrefab = (GameObject)GameObject.Instantiate(pPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
            if (pPrefab != null)
            {
                BaseEnemy pBase = pPrefab.GetComponent<BaseEnemy>();
            }
        }

        if (GUI.Button(m_pRects[iRect++], "Create Ticks"))
        {
            uScriptAct_ConfigEnemyPool pAct = new uScriptAct_ConfigEnemyPool();
            EnemyType[] vEnemies = { EnemyType.ENEMY_TICK };
            pAct.In(5, 5, vEnemies);
        }

        if (GUI.Button(m_pRects[iRect++], "LoadNew1"))
        {
            Application.LoadLevel("test1");
        }
        if (GUI.Button(m_pRects[iRect++], "LoadNew2"))
        {
            Application.LoadLevel("test2");
        }

    }

    public void Release()
    {
        Resources.UnloadUnusedAssets();
    }
}
