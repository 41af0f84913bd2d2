/*
 * Knocks the owner back away from a hit origin for m_fHitTime seconds. The constructors fix the
 * origin from a point or a unit's position and may override the power. OnStart switches to idle,
 * and each OnUpdate calls Move until the time has elapsed, then finishes.
 */
using UnityEngine;

public class FSM_HitEffect : FSM_BaseAction 
{   
    private float m_fHitTime = 0.5f;
    private float m_fPower = 20;	
    /// <summary>
    /// A power of 0 keeps the default of 20.
    /// </summary>
    public FSM_HitEffect(Vector3 pPoint,float fPower = 0)
    {
        if(fPower != 0)
        {
            m_fPower = fPower;
        }
        m_eActionType = FSM_ACTION_TYPE.HIT;
        m_pForceOrigin = pPoint;
    }
    public FSM_HitEffect(BaseUnity pUnityTarget,float fPower = 0)
    {
        if(fPower != 0)
        {
            m_fPower = fPower;
        }
        m_eActionType = FSM_ACTION_TYPE.HIT;
        m_pForceOrigin = pUnityTarget.GetTransform().position;
    }
    protected override void OnStart()
    {
        base.OnStart();
        m_pOwner.SetAnimation(m_pOwner.GetIdleAnim(),false,true,false);
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        if(Time.time - m_fStartTime < m_fHitTime)
        {
            Move();
        }
        else
        {
            Finish();
        }
    }	
    /// <summary>
    /// Pushes away from the origin with a step that shrinks linearly over the hit time: at 0.25 s
    /// of 0.5 the factor is 0.5, so the step is power × scaled delta × 2 × 0.5.
    /// </summary>
    public void Move()
    {
        Vector3 vMyPosition = m_pOwner.GetTransform().position;
        m_pForceOrigin.y = vMyPosition.y;
        Vector3 vVelocity =RenrenorMath.Normalize(m_pForceOrigin - vMyPosition) * m_fPower * GetDeltaTime();
        float fFactor = (m_fHitTime - (Time.time - m_fStartTime)) / m_fHitTime;
        Vector3 vNewVelocity = vVelocity * 2.0f * fFactor;
        Vector3 vNewPosition = vMyPosition - vNewVelocity;
        vNewPosition.y = vMyPosition.y;
        m_pOwner.m_pRigid.MovePosition(vNewPosition);
    }
    
    public void OnTweenOnFinishCallBack()
    {
        Finish();
    }
    public float GetDeltaTime()
    {
        return Time.deltaTime * 0.7f;
    }
    Vector3 m_pForceOrigin;
}
