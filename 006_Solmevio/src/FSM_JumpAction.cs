/*
 * Carries the owner over one or more Barrier units. OnStart computes a landing point beyond the
 * last barrier, snapped to the nearest A* graph node, and an apex height from the first barrier's
 * collider. It then starts the blink coroutine, which hides the owner, moves a pooled particle
 * effect to the landing point and teleports the owner there before finishing. DoJump, OnStartJump
 * and the tween callbacks drive an animated arc with iTween value tweens that raise then lower the
 * owner while stepping it toward the landing point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FSM_JumpAction : FSM_BaseAction
{   
    /// <summary>
    /// Seconds the jump animation is scaled to last; the blink also travels this long per barrier.
    /// </summary>
    float JUMP_TIME = 0.8f;
    public FSM_JumpAction(List<SeekUnityInfo> pUnityTarget )
    {
        m_eActionType = FSM_ACTION_TYPE.JUMP;	     
        m_pTagets = new List<SeekUnityInfo>();
        foreach(SeekUnityInfo pSeek in pUnityTarget)
        {
            // Only non-null unit entries whose unit is a Barrier are kept, so the list can end up
            // empty.
            if(pSeek != null && pSeek.IsUnit() && pSeek.GetUnity () != null && pSeek.GetUnity ().GetUnityType() == UnityType.Barrier)
            {
                m_pTagets.Add(pSeek);
            }
        }
    }
    /// <summary>
    /// Unity's Animation indexer returns null when there is no "Jump" state.
    /// </summary>
    AnimationState GetJumpState()
    {
        return m_pOwner.GetAnimation()["Jump"];
    }
    protected override void OnStart()
    {
        base.OnStart();
        // An empty barrier list logs an error and finishes immediately.
        if(m_pTagets.Count <= 0)
        {
            Debug.LogError("JUMP action with no targets... ");
            Finish();
            return ;
        }
        m_bUseBlink = false;
        if(!GetJumpState())
        {
            m_bUseBlink = true;
        }
        m_fJumpAnimStart = Time.time;
        int iLength = m_pTagets.Count;
        // Middle barrier by integer division, e.g. 3 barriers give index 1 and 2 barriers also
        // give index 1.
        int iHalfIndex = iLength / 2;
        Vector3 vEnemyPosition = m_pOwner.GetTransform().position;
        Vector3 vInitialTarget = m_pTagets[iLength - 1].GetPosition();
        Bounds pTargetCollider = m_pTagets[0].GetUnity().GetCollider().bounds;
        Collider pMyCollider = m_pOwner.GetComponent<Collider>();

        Vector3 vDirection = RenrenorMath.Normalize(vInitialTarget - vEnemyPosition);
        Vector3 vDirection2 = vDirection;
        Vector3 vTargPosOffset;
        // The offset beyond the last barrier is the larger of the first barrier's X and Z bounds
        // sizes plus half the owner's Z size, e.g. 2 × 3 bounds and an owner depth of 1 give 3.5
        // units along the approach direction.
        vTargPosOffset = vDirection2 * (RenrenorMath.GetMaxf(pTargetCollider.size.x, pTargetCollider.size.z) + pMyCollider.bounds.size.z / 2.0f);
        Vector3 vFinalTarget = m_pTagets[iLength -1].GetPosition() + vTargPosOffset;
        vFinalTarget.y = m_pOwner.m_GroundDistance;
        AstarPath aAstarData = AstarPath.active;
        // A* node positions are stored in integer thousandths, hence the division by 1000, e.g. x
        // = 12500 becomes 12.5.
        Pathfinding.NNInfo pInfo = aAstarData.GetNearest(vFinalTarget, Pathfinding.NNConstraint.Default);
        Pathfinding.GraphNode node = pInfo.node;
        m_vFinishPosition = new Vector3((float)node.position.x, (float)node.position.y, (float)node.position.z) / 1000f;
        // The landing point keeps the owner's current height rather than the node's.
        m_vFinishPosition.y = vEnemyPosition.y;
        m_vMiddlePosition = m_pTagets[iHalfIndex].GetPosition();
        // The apex is an absolute y equal to the first barrier's bounds height plus 1.
        m_vMiddlePosition.y = pTargetCollider.size.y + 1.0f;
        DoBlink ();
        float fDistance = Vector3.Distance(vEnemyPosition,m_vFinishPosition);
        // Horizontal arc speed is distance × 6, e.g. 5 units gives 30 units per second.
        m_fJumpSpeed = fDistance * 30 / 5;
        // -1 marks that OnStartJump has not yet computed the airborne timings.
        m_fJumpTime = m_fHalfJumpTime = -1;
    }
    /// <summary>
    /// Sets the Jump state's speed so the clip plays in JUMP_TIME seconds, e.g. a 1.6 s clip gets
    /// speed 2.
    /// </summary>
    public void DoJump()
    {
        float fLength = GetJumpState().length;
        float fFinalSpeed = fLength / JUMP_TIME;
        GetJumpState ().speed = fFinalSpeed;
        m_pOwner.SetAnimation("Jump", true,false,false);
    }
    /// <summary>
    /// Time spent since OnStart is subtracted twice from JUMP_TIME, e.g. 0.1 s elapsed leaves 0.6
    /// s, split into 0.3 s up and 0.3 s down. The first tween rises to the apex with ease-out. The
    /// second, delayed by the rise time, falls to the landing height with ease-in and ends in
    /// OnTweenOnFinishCallBack.
    /// </summary>
    public void OnStartJump()
    {
        float fReverseTime = Time.time - m_fJumpAnimStart;
        m_fJumpTime = JUMP_TIME - fReverseTime*2.0f;
        m_fHalfJumpTime = m_fJumpTime/2.0f;
        m_pOwner.PlaySound(ENEMIES_SOUND_LIST.JUMP);
        float fTime = m_fHalfJumpTime;
        iTween.ValueTo(m_pOwner.gameObject,
             iTween.Hash("from", m_pOwner.GetTransform().position.y,
                         "to", m_vMiddlePosition.y,
                         "time", fTime,                 
                         "onupdate", "OnTweenOnUpdateCallBack",
                         "easetype", iTween.EaseType.easeOutCirc,
                         "name","jump_up"));
        // NaN heights are replaced by 0 so the fall tween gets finite values.
        iTween.ValueTo(m_pOwner.gameObject,
             iTween.Hash("from", !float.IsNaN(m_vMiddlePosition.y) ? m_vMiddlePosition.y: 0,
                         "to",!float.IsNaN(m_vFinishPosition.y) ? m_vFinishPosition.y : 0,
                         "time", fTime,
                         "delay", fTime,
                         "onupdatetarget", m_pOwner.gameObject,   
                         "oncomplete", "OnTweenOnFinishCallBack",
                         "onupdate", "OnTweenOnUpdateCallBack",
                         "easetype", iTween.EaseType.easeInCirc,
                         "name","jump_down"
                         ));
        AddDebug("OnStartJump from[" + m_vMiddlePosition.y + "]  to[" + m_vFinishPosition.y + "]");
    }
    /// <summary>
    /// Applies the landing height one last time so the fall ends exactly there.
    /// </summary>
    public void OnTweenOnFinishCallBack()
    {
        AddDebug("OnTweenOnFinishCallBack");
        OnTweenOnUpdateCallBack(m_vFinishPosition.y);
    }
    /// <summary>
    /// On each tween tick, sets y to the tweened value (10 if NaN) and steps toward the landing
    /// point at m_fJumpSpeed per second, facing it.
    /// </summary>
    public void OnTweenOnUpdateCallBack(float newValue)
    {        
        float fReverseTime = Time.time - m_fJumpAnimStart;
        Vector3 vTarget = m_vFinishPosition;
        Vector3 vWalkDir = (vTarget - m_pOwner.GetTransform().position);
        Vector3 vNewVelocity = RenrenorMath.Normalize(vTarget - m_pOwner.GetTransform().position) * m_fJumpSpeed * Time.deltaTime;
        LookAtPoint (m_vFinishPosition);
        if(float.IsNaN(vNewVelocity.x) || float.IsNaN(vNewVelocity.y) ||float.IsNaN(vNewVelocity.z))
        {
            vNewVelocity = Vector3.zero;
        }
        Vector3 vNewPosition  = m_pOwner.GetTransform().position + vNewVelocity;
        if(float.IsNaN(newValue))
        {
            vNewPosition.y = 10;
        }
        else
        {
            vNewPosition.y = newValue;
        }
        
        m_pOwner.m_pRigid.MovePosition(vNewPosition);
    }
    public IEnumerator DoFakeJump()
    {
        yield return null;
        OnStartJump();
    }
    public void DoBlink()
    {
        m_pBlinkRoutine = m_pOwner.StartCoroutine(_DoBlink());
    }
    /// <summary>
    /// Switches to Idle, spawns an effect above the owner and hides the owner after 0.1 s. The
    /// effect travels to above the landing point over JUMP_TIME per barrier, and a second effect
    /// spawns there. After 0.1 s more the owner is shown and placed at the landing point; a frame
    /// later both effects are despawned and the action finishes. Example: 2 barriers give 1.6 s of
    /// travel.
    /// </summary>
    private IEnumerator _DoBlink()
    {		
        AddDebug("==> Start Blink");
        m_pOwner.SetAnimation("Idle", true,false,false);
        float fTime = JUMP_TIME * m_pTagets.Count;
        // Effects sit 4 units above the owner and above the landing point.
        Vector3 pOffset = new Vector3(0,4,0);
        Vector3 pStart  =  m_pOwner.GetTransform().position + pOffset;
        GameObject pBlinkFx = GetBlinkParticle(pStart);
        // Kept in a field so OnCancel can stop and despawn it mid-blink.
        m_pBlinkFx = pBlinkFx;
        ParticleSystem pPartSys = pBlinkFx.GetComponentInChildren<ParticleSystem>();
        yield return new WaitForSeconds(0.1f);
        GetOwner().SetUnityRender(false);	
        iTween.MoveTo(pBlinkFx,iTween.Hash("position",m_vFinishPosition + pOffset,"time",fTime));
        yield return new WaitForSeconds(fTime);	
        GameObject pBlinkFx2 = GetBlinkParticle(m_vFinishPosition + pOffset);
        yield return new WaitForSeconds(0.1f);
        GetOwner().SetUnityRender(true);	   
        GetOwner().GetTransform().position = m_vFinishPosition;
        yield return null;
        GetBlinkPool().Despawn(pBlinkFx);
        m_pBlinkFx = null;
        GetBlinkPool().Despawn(pBlinkFx2,0.3f);	   
        // Clearing the handle before Finish tells OnCancel there is no running blink left to undo.
        m_pBlinkRoutine = null;
        Finish();
        AddDebug("==> Finish Blink");
    }
    /// <summary>
    /// Looks up the pool named FX_&lt;unit type name&gt;_Blink_Pool and creates it on first use
    /// from the matching prefab under Prefabs/Particle, falling back to FX_Default_Blink when that
    /// prefab is absent.
    /// </summary>
    public SpawnPool GetBlinkPool()
    {
        string sBasePoolName = "FX_" + GetOwner().GetUnityTypeName() + "_Blink";
        string sNewPoolName = sBasePoolName + "_Pool";
        SpawnPool pBlinkPool = PoolManager.GetInstance().GetPool<SpawnPool>(sNewPoolName);
        if(pBlinkPool == null)
        {
            GameObject pResource =  Resources.Load("Prefabs/Particle/"+sBasePoolName) as GameObject;
            if(pResource == null)
            {
                pResource =  Resources.Load("Prefabs/Particle/FX_Default_Blink") as GameObject;
            }
            pBlinkPool = SpawnPool.Create(pResource,sNewPoolName,true,2,0);
        }
        return pBlinkPool;
        
    }
    public GameObject GetBlinkParticle(Vector3 pStart)
    {
        return  GetBlinkPool().Spawn(pStart);
    }
    /// <summary>
    /// If cancelled while blinking, stops the coroutine, makes the owner visible again, and stops
    /// and despawns the travelling effect; the owner stays where it is and returns to idle.
    /// </summary>
    public override void OnCancel ()
    {
        if(m_pBlinkRoutine != null)
        {
            m_pOwner.StopCoroutine(m_pBlinkRoutine);
            m_pBlinkRoutine = null;
            GetOwner().SetUnityRender(true);
            if(m_pBlinkFx != null)
            {
                iTween.Stop(m_pBlinkFx);
                GetBlinkPool().Despawn(m_pBlinkFx);
                m_pBlinkFx = null;
            }
        }
        base.OnCancel ();
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(),false,true,false);
    }
    public override void OnFinish ()
    {
        base.OnFinish ();
        m_pOwner.SetAnimation(GetOwner().GetIdleAnim(),false,true,false);
    }
    public override void OnUpdate ()
    {
        base.OnUpdate ();
    }
    public void OnJumpAnimationCompleted()
    {
        Finish();
    }
	
    List<SeekUnityInfo> m_pTagets;
    float m_fJumpAnimStart;
    Vector3 m_vFinishPosition;
    Vector3 m_vMiddlePosition;
    float m_fJumpSpeed;
    public float m_fJumpTime;
    public float m_fHalfJumpTime;
    bool m_bUseBlink;
    GameObject m_pBlinkFx;
    Coroutine m_pBlinkRoutine;
}
