/*
 * Turns off shadow casting and receiving on every MeshRenderer and SkinnedMeshRenderer on this
 * object and its children when the on-screen Remove button is pressed.
 */
using UnityEngine;

public class ModifyMeshes : MonoBehaviour {
	
	public void RemoveLeaks()
    {
        // Called without includeInactive, so renderers on inactive children are left unchanged.
        MeshRenderer[] pChannels0 = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer pChannel in pChannels0)
        {
            pChannel.castShadows = false;
            pChannel.receiveShadows = false;
        }
        SkinnedMeshRenderer[] pChannels1 = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer pChannel in pChannels1)
        {
            pChannel.castShadows = false;
            pChannel.receiveShadows = false;
        }
    }

    void OnGUI()
    {
        Rect pRect = new Rect(0, 200, 100, 50);
        if (GUI.Button(pRect, "Remove"))
        {
            RemoveLeaks();
        }
    }
}
