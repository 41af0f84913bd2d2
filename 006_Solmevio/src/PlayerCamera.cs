/*
 * Player camera built on BaseCamera that adds two preset offsets and a decaying shake. Initialize
 * measures both presets against the followed target, and the two setters pass one of them to
 * SetOffSet. Shake stores an intensity that LateUpdate applies after the base camera has moved.
 * Each frame it jitters position and rotation and lowers the intensity, and when the intensity
 * runs out the saved rotation is restored.
 */
using UnityEngine;

public class PlayerCamera : BaseCamera 
{
    public Transform m_tInitialCameraPosition;
    public Transform m_tChangedCameraPosition;

    private Vector3 m_pInitialOffset;
    private Vector3 m_pChangedOffset;

    private BaseController m_pController;

    public Vector3 m_pOriginPosition;
    public Quaternion m_pOriginRotation;
    public float m_fShakeDecay;
    public float m_pShakeIntensity; 

    public override void Initialize(bool bFollow, GameObject pFollowerTarget)
    {
        base.Initialize(bFollow, pFollowerTarget);
       
        // Without both marker transforms the offsets stay at zero, so either setter would apply a
        // zero offset.
        if (m_tInitialCameraPosition == null || m_tChangedCameraPosition == null)
        {
            return;
        }
        

        // Offsets are measured only here, so moving the markers later has no effect until
        // Initialize runs again.
        m_pInitialOffset = m_tInitialCameraPosition.position - m_TargetToFollow.position;
        m_pChangedOffset = m_tChangedCameraPosition.position - m_TargetToFollow.position;
        
    }
    
    public void SetToChangedOffset()
    {
        SetOffSet(m_pChangedOffset);
    }

    public void SetToDefaultOffset()
    {
        SetOffSet(m_pInitialOffset);
    }   
    
    protected override void LateUpdate()
    {
        base.LateUpdate();
        // Runs after the base update, so the jitter lands on top of this frame's follow position.
        ShakeUpdate();
    }

    private void ShakeUpdate()
    {
        if (m_pShakeIntensity > 0)
        {
            // The jitter is added to the current position, so it builds up over frames unless
            // something resets the position each frame.
            GetTransform().position = GetTransform().position+Random.insideUnitSphere * m_pShakeIntensity;
            // Each quaternion component is nudged by up to 0.2 × intensity around the saved origin
            // rotation.
            GetTransform().rotation = new Quaternion(
                                         m_pOriginRotation.x+ Random.Range(-m_pShakeIntensity,m_pShakeIntensity)*.2f,
                                         m_pOriginRotation.y+ Random.Range(-m_pShakeIntensity,m_pShakeIntensity)*.2f,
                                         m_pOriginRotation.z+ Random.Range(-m_pShakeIntensity,m_pShakeIntensity)*.2f,
                                         m_pOriginRotation.w+ Random.Range(-m_pShakeIntensity,m_pShakeIntensity)*.2f);
            // Decay is per frame: an intensity of 0.1 with a decay of 0.002 lasts 50 frames,
            // however long those frames are.
            m_pShakeIntensity -=m_fShakeDecay;
            // The shake's end puts the origin rotation back, so the next shake starts from it.
            if (m_pShakeIntensity <= 0)
            {
                GetTransform().rotation = m_pOriginRotation;
            }
         
        }
       
    }

    public override void Shake(float fShakeIntensity = 0.1f)
    {
        // A new shake replaces the current one; the present rotation becomes the base only
        // when no shake is running.
        m_pOriginPosition = GetTransform().position;
        
        if (m_pShakeIntensity <= 0)
        {
            m_pOriginRotation = GetTransform().rotation;
        }

        m_pShakeIntensity = fShakeIntensity;
        // Each Shake call resets the decay to 0.002.
        m_fShakeDecay = 0.002f;
    }

}
