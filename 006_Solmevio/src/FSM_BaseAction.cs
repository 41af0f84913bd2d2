/*
 * Base lifecycle for owner-driven actions. Execute stores a finish callback and runs OnStart.
 * Update forwards to OnUpdate until the action is finished. Finish runs OnFinish, which fires the
 * callback once, and then Serialize. Cancel drops the callback without firing it. SetOwner must
 * come before Execute because OnStart reads the owner's position.
 */
using UnityEngine;

public class FSM_BaseAction
{
    public FSM_ACTION_TYPE m_eActionType;
    public BaseEnemy m_pOwner;
    protected float m_fStartTime;
    protected float m_fEndTime;
    protected bool m_bFinished;
    public OnFinishCallback m_pOnFinishCallback;

    private float m_Rand;
    float m_fStartFrame = 0;
    Vector3 m_vStartPos;
    public FSM_BaseAction()
    {
        // Random tag appended by AddDebug so log lines from different instances can be told apart.
        m_Rand = Random.Range(0, 99999);
    }

    public bool IsFinished()
    {
        return m_bFinished;
    }

    public virtual void SetOwner(BaseEnemy pOwner)
    {
        m_pOwner = pOwner;
    }

    public virtual void DrawInspector()
    {

    }

    public virtual string GetInspectorLog()
    {
        return "-- nothing in GetInspectorLog";
    }

    public BaseEnemy GetOwner()
    {
        return m_pOwner;
    }

    public void Execute(OnFinishCallback pOnFinishCallback)
    {
        m_pOnFinishCallback = pOnFinishCallback;
        OnStart();
    }

    public void Restart()
    {
        
        // Reruns OnStart, resetting start time and start position; m_bFinished is left as it is.
        OnRetart();
    }

    public void Finish()
    {
        OnFinish();
        Serialize();

    }

    public void Cancel()
    {
        // m_bFinished stays false after a cancel, so Update keeps calling OnUpdate if it is still
        // driven.
        OnCancel();
    }
    public virtual void OnGUI()
    {
        
    }
    protected virtual void OnStart()
    {
        m_fStartFrame = Time.frameCount;
        m_vStartPos = GetOwner().GetPosition();
        m_fStartTime = Time.time;
    }
    public virtual void OnFinish()
    {
        m_bFinished = true;
        m_fEndTime = Time.time;
        if (m_pOnFinishCallback != null)
        {
            m_pOnFinishCallback();
        }
        // Cleared after the call so a second Finish does not fire it again.
        m_pOnFinishCallback = null;
    }

    public virtual void OnCancel()
    {
        m_pOnFinishCallback = null;
        
    }

    public virtual void OnRetart()
    {
        OnStart();
    }
    public void Update()
    {
        if (!m_bFinished)
        {
            OnUpdate();
        }
    }
    public virtual void OnUpdate()
    {
    }

    public void LookAtPoint(Vector3 pPoint)
    {
        m_pOwner.LookAtPoint(pPoint, true);
    }

    public virtual void Serialize()
    {
       

    }

    protected virtual void OnDestroy()
    {
        m_pOnFinishCallback = null;
        m_pOwner = null;
    }

    protected void AddDebug(string sDebug)
    {
        m_pOwner.AddDebug(sDebug + " " + m_Rand);
    }

    public delegate void OnFinishCallback();
}
