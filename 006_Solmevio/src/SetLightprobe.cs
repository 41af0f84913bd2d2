/*
 * When m_SetLightProbe is set at Start, makes every renderer on this object and its children use
 * light probes and neither cast nor receive shadows.
 */
using UnityEngine;

public class SetLightprobe : MonoBehaviour {

	public bool m_SetLightProbe;
	void Start()
	{
		if (!m_SetLightProbe)
			return;
		Renderer[] allModels = GetComponentsInChildren<Renderer> ();

		foreach (Renderer item in allModels) 
		{
			item.useLightProbes = true;
			item.castShadows 	= false;
			item.receiveShadows	= false;
		}	
	}
}
