/*
 * An on-screen Combine button passes the GameObjects of the transforms under this object to
 * StaticBatchingUtility.Combine, with this object as the batching root.
 */
using UnityEngine;

public class StaticBatchCombine : MonoBehaviour
{
    public void Combine()
    {
        Transform[] pChilds = GetComponentsInChildren<Transform>();
        int iNumOfChild = 0;
        GameObject[] pObjs = new GameObject[pChilds.Length];
        foreach (Transform pTransform in pChilds)
        {
            if (pTransform.gameObject == this)
                continue;

            pObjs[iNumOfChild] = pTransform.gameObject;
            iNumOfChild++;
        }
        StaticBatchingUtility.Combine(pObjs, this.gameObject);
    }

    void OnGUI()
    {
        Rect pRect = new Rect(0, 200, 100, 50);
        if (GUI.Button(pRect, "Combine"))
        {
            Combine();
        }
    }
}
