/*
 * Places a GUI icon over a scene object. UpdatePositionInGUI takes the target's world position
 * plus m_vPreOffset and converts it to GUI space with DorvenexUtility.GetSceneToGUIPos. It
 * replaces z with the subclass's GetZ, adds m_vOffset, then applies a uniform scale. That scale
 * maps the main camera's Value through CalcScale and is kept in one static cache shared by every
 * icon.
 */
using UnityEngine;

/// <summary>
/// Base class for Quest Icon and Build Icon (not Resource HUD)
/// </summary>
public abstract class BaseSceneIcon : MonoBehaviour
{
    protected Vector3 m_vOffset;
    /// <summary>
    /// Added to the target's world position before conversion to GUI space, while m_vOffset is
    /// added after conversion.
    /// </summary>
    protected Vector3 m_vPreOffset;

    /// <summary>
    /// Scene object to track position with. It could be null
    /// </summary>
    protected Transform m_tTarget;

    /// <summary>
    /// Filled on first GetTransform call so later calls skip the transform property.
    /// </summary>
    Transform m_tTransform;

    /// <summary>
    /// Static, so every BaseSceneIcon subclass instance reads and writes the same cached scale.
    /// </summary>
    protected static CacheValue<Vector3> m_vScale;

    protected BaseSceneIcon()
    {
    }

    protected Transform GetTransform()
    {
        if (m_tTransform == null)
        {
            m_tTransform = transform;
        }

        return m_tTransform;
    }

    protected abstract float GetZ();

    public Transform GetTarget()
    {
        return m_tTarget;
    }

    public void SetOffset(Vector3 vOffset)
    {
        m_vOffset = vOffset;
    }

    public void SetPreOffset(Vector3 vOffset)
    {
        m_vPreOffset = vOffset;
    }

    protected virtual void UpdatePositionInGUI()
    {
        if (m_tTarget == null)
        {
            return;
        }

        // Add my offset
        Vector3 vfinalPos = GetTargetPosition();
        // The z set by GetZ in GetTargetPosition is shifted by m_vOffset.z here.
        vfinalPos += m_vOffset;

        // Set my transform position (here, in GUI)
        GetTransform().position = vfinalPos;

        // Scale        
        GetTransform().localScale = GetCurrentScale();
    }

    protected virtual Vector3 GetTargetPosition()
    {
        if (m_tTarget == null)
        {
            return Vector3.zero;
        }

        Vector3 result = DorvenexUtility.GetSceneToGUIPos(m_tTarget.position + m_vPreOffset);

        result.z = GetZ();

        return result;
    }

    /// <summary>
    /// Maps a camera zoom to an icon scale. With defaults, zoom -402.5 gives range (97.5 / 195) =
    /// 0.5 and scale 0.825; zoom -600 clamps to -500 and gives 0.65.
    /// </summary>
    protected static float CalcScale(float fZoom)
    {
        // Default values
        float fMinScale = 0.65f;
        float fMaxScale = 1;
        float fMinZoom = -500;
        float fMaxZoom = -305;

        // If definitions obtained from Server, use them instead of default values
        if (WebServiceHandler.GetInstance().m_ServerDefs != null)
        {
            float[] aUIBalloonScale = WebServiceHandler.GetInstance().m_ServerDefs.GetUIBalloonScale();
            // Server values must hold at least four entries, in the order min scale, max scale,
            // min zoom, max zoom.
            fMinScale = aUIBalloonScale[0];
            fMaxScale = aUIBalloonScale[1];
            fMinZoom = aUIBalloonScale[2];
            fMaxZoom = aUIBalloonScale[3];
        }

        // Calculate scale
        fZoom = Mathf.Clamp(fZoom, fMinZoom, fMaxZoom);
        float fRange = (fZoom - fMinZoom) / (fMaxZoom - fMinZoom);
        float fScale = Mathf.Lerp(fMinScale, fMaxScale, fRange);

        return fScale;
    }

    protected static Vector3 GetCurrentScale()
    {
        // When no world or camera exists, Vector3.one is stored as the cached value.
        if (!m_vScale.HasCache())
        {
            Vector3 vScale = Vector3.one;
            if (GameWorld.HasInstance())
            {
                BaseCamera pBaseCamera = GameWorld.GetInstance().GetMainCamera();
                if (pBaseCamera != null)
                {
                    float fScale = CalcScale(pBaseCamera.Value);
                    vScale = new Vector3(fScale, fScale, fScale);
                }
            }
            m_vScale = vScale;
        }

        return m_vScale;
    }
}
