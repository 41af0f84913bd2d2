/*
 * Pans the camera from drags and eases it toward a target position each frame. Start registers
 * with the scene's input controller after 0.1 s, and after 0.5 s it sets the opening zoom target
 * through AdjustCameraZoom. While the camera is locked or snapping, Update does no movement and no
 * bound check. A drag that began on UI is ignored for its whole length.
 */
using UnityEngine;
using System.Collections;

public class CameraInputReceiver : BaseInputReceiver
{
    protected bool m_bIsBoundEnabled = true;

    /// <summary>
    /// Set once per touch in OnInputStart and read by every OnDrag of that touch, so a drag that
    /// starts on UI never pans, even after it leaves the UI.
    /// </summary>
    bool m_bHitUI = false; 

    public float m_curSmooth = 0;

    protected void Start()
    {
        //attach this class to controller 
        StartCoroutine(FindController());

        //sets the camera target
        m_camera.Initialize(true, gameObject);
        m_vTargetPosition = GetTransform().position;

        StartCoroutine(FindInitialPosition(BUILDING_TYPE.MainHall));
    }

    IEnumerator FindInitialPosition(BUILDING_TYPE eType)
    {
        bool bCameraAdjusted = false;

        MissionInfo pMissionInfo = Player.GetInstance().GetMissionInfo();
        bool bIsSecondAttack = SceneBuildingInfo.GetOwnerPlayer().GetId() == -991;

        // The camera Value is set at once, but the zoom target is only chosen after the wait
        // below, and this flag picks which AdjustCameraZoom call runs.
        if (bIsSecondAttack || (pMissionInfo != null && pMissionInfo.GetLevel() == 0))
        {
            GameWorld.GetInstance().GetMainCamera().Value = -462.2295f;
            bCameraAdjusted = true;
        }

        // waiting building initialization
        yield return new WaitForSeconds(0.5f);

        if (bCameraAdjusted)
        {
            m_vTargetPosition = DorvenexUtility.AdjustCameraZoom(null, null, false);
        }
        else
        {
            m_vTargetPosition = DorvenexUtility.AdjustCameraZoom(-310f, -355f, true);
        }
    }

    public IEnumerator FindController()
    {
        yield return new WaitForSeconds(0.1f);
        if (!m_pInputController)
        {
            m_pInputController = FindObjectOfType(typeof(BaseController)) as BaseController;
        }

        m_pInputController.AddInputReceiver(this);
    }

	void Update()
    {
        // Copied every frame, even while locked, so the smoothing that OnDrag sets reaches the
        // camera.
        m_camera.m_smoothFactor = m_curSmooth;

        if (IsLocked() || IsSnapping())
            return;

        MoveToTarget();

        CheckBoundaries();
    }

    public override void OnInputStart()
    {
        base.OnInputStart();

        //check if hit UI
        m_bHitUI = DidHitUI();
    }

    public override void OnDrag()
    {
        base.OnDrag();

        //if is hitting the UI the don't do further checks
        if (m_bHitUI)
            return;

        if (IsLocked())
            return;

        if (!m_camera.m_bLockCameraPosition)
        {
            m_curSmooth = m_smoothOnDrag;

            Vector3 vCurrentHit = GetRaycastHit().point;
            // Only the movement since the last hit is applied: with latest (0,0,0) and current
            // (2,0,1) the camera translates by (2,0,1), and current then becomes the new baseline.
            Vector3 vRelPos = vCurrentHit - m_vLatestHit;
            m_vLatestHit = vCurrentHit;

            Translate(vRelPos);
        }
    }

    public void SetTargetPosition(Vector3 vPos)
    {
        m_vTargetPosition = vPos;
    }

    public void SetBoundsEnabled(bool bEnable)
    {
        m_bIsBoundEnabled = bEnable;
    }

    public bool IsBoundsEnabled()
    {
        return m_bIsBoundEnabled;
    }
}
