// Stand-in for the EZ GUI asset (Above & Beyond Software): EZCameraSettings, a UI camera of the
// UIManager.
using UnityEngine;

[System.Serializable]
public class EZCameraSettings
{
	public Camera camera;
}
