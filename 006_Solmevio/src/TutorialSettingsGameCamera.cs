/*
 * Implements a tutorial step that zooms and moves the game camera, then ends after a fixed 0.6
 * second transition. Builder setters store a zoom factor, a position, a unit or a building type.
 * Do resolves the building type to its first building at run time and zooms only when a factor of
 * zero or more was set. It moves to the unit if one was found and otherwise to the stored
 * position. A tutorial camera's lock state is saved and changed for the move, and CameraMove
 * restores it before DoEndDelegate.
 */
using System.Collections;
using UnityEngine;

public class TutorialSettingsGameCamera : TutorialSettings, ITutorialStep
{
	private const float fTransitionTime = 0.6f;

	private Vector3 m_vMovePosition;

	/// <summary>
	/// Any negative value, including this default, makes Do skip zooming.
	/// </summary>
	private float m_fZoomFactor = -1f;

	private BaseUnity m_pUnity;
	private BUILDING_TYPE m_pBuildingType;
	private MonoBehaviour m_pManager;

	private bool m_bCameraWasEnabled = true;

	public TutorialSettingsGameCamera(string sName) : base(sName)
	{
		m_eActionType = ActionType.GameCamera;
	}

	public TutorialSettingsGameCamera SetZoom(float fFactor)
	{
		m_fZoomFactor = fFactor;
		return this;
	}

	public TutorialSettingsGameCamera SetMoveTo(Vector3 vPosition)
	{
		m_vMovePosition = vPosition;
		return this;
	}

	public TutorialSettingsGameCamera SetMoveTo(HeroType eHero)
	{
		m_pUnity = GameWorld.GetUnitsManager().GetHero(eHero);
		return this;
	}

	public TutorialSettingsGameCamera SetMoveTo(HeroType eHero, UnityType eUnityType)
	{
		BaseUnity pHero = GameWorld.GetUnitsManager().GetHero(eHero);
		// Picks the unit of eUnityType nearest the hero; if none is found, m_pUnity stays null and
		// Do falls back to m_vMovePosition.
		m_pUnity = TutorialSettingsCommandUnit.GetNearest(pHero, eUnityType);

		if (m_pUnity == null)
		{
			Debug.LogError("SetMoveTo(BUILDING_TYPE eBuiding) didn't find [" + eHero + "]");
		}

		return this;
	}


	public TutorialSettingsGameCamera SetMoveTo(BUILDING_TYPE eBuiding)
	{
		m_pBuildingType = eBuiding;
		return this;
	}

	public void Do()
	{
		// Desable camera control
		BaseCamera pCamera = GameWorld.GetInstance().GetMainCamera();
		if (pCamera != null && pCamera is PlayerTutorialCamera)
		{
			m_bCameraWasEnabled = ((PlayerTutorialCamera)pCamera).IsLocked();
			((PlayerTutorialCamera)pCamera).SetLocked(false);
		}

		// A building type other than UNDEFINED replaces any unit chosen by the hero overloads.
		if (m_pBuildingType != BUILDING_TYPE.UNDEFINED)
		{
			m_pUnity = BuildingsInfoManager.GetInstance().GetFirstBuilding(m_pBuildingType);
		}

		if (m_fZoomFactor >= 0f)
		{
			DorvenexUtility.CameraZoomPercent(m_fZoomFactor, fTransitionTime);
		}

		if (m_pUnity != null)
		{
			DorvenexUtility.CameraMoveTo(m_pUnity.GetPosition(), fTransitionTime);
		}
		else
		{
			DorvenexUtility.CameraMoveTo(m_vMovePosition, fTransitionTime);
		}

		// Waits the same transition time that was given to the move and zoom, so the lock is
		// restored and the step ends once that time has passed.
		Manager.StartCoroutine(CameraMove(fTransitionTime));
	}

	private IEnumerator CameraMove(float fWaitTime)
	{
		yield return new WaitForSeconds(fWaitTime);

		BaseCamera pCam = GameWorld.GetInstance().GetMainCamera();
		if (pCam != null && pCam is PlayerTutorialCamera)
		{
			((PlayerTutorialCamera)pCam).SetLocked(m_bCameraWasEnabled);
		}

		DoEndDelegate();
	}

	#region ITutorialStep

	public MonoBehaviour Manager
	{
		get { return m_pManager; }
		set { m_pManager = value; }
	}

	public void StartStep(TutorialSettings pSetting)
	{
		pSetting.DoStartDelegate();
		Do();
	}

	public void SetManager(MonoBehaviour pManager)
	{
		m_pManager = pManager;
	}
	#endregion
}
