using UnityEngine;

/// <summary>
/// Turns the object to face the main camera every frame. m_fMergeX is how much of the camera's
/// tilt (rotation about X) is taken: 1 faces the camera fully, 0 only turns around the vertical
/// axis and stays upright.
/// </summary>
public class SimpleBillboard : MonoBehaviour
{
	public float m_fMergeX = 1f;

	protected Transform m_tCamera;

	protected void LateUpdate()
	{
		if (m_tCamera == null)
		{
			Camera pCamera = Camera.main;
			if (pCamera == null)
			{
				return;
			}
			m_tCamera = pCamera.transform;
		}

		Vector3 vEuler = m_tCamera.rotation.eulerAngles;
		// The tilt as -180..180 degrees, so a camera looking down 30 degrees merges 30 * m_fMergeX.
		float fTilt = ((vEuler.x % 360f) + 540f) % 360f - 180f;
		vEuler.x = fTilt * Mathf.Clamp01(m_fMergeX);
		vEuler.z = 0f;
		transform.rotation = Quaternion.Euler(vEuler);
	}
}
