/*
 * Draws a tutorial line sprite between two points. The sprite is created lazily from a bundled
 * prefab on first use and destroyed by Clear, after which the next call creates it again. An
 * animated show fades the line in, then loops a soft alpha pulse and restarts a growth pulse every
 * two seconds. An animated hide fades the line out and then deactivates it.
 */
using UnityEngine;

public class TutorialLine
{
    private const string IMAGE_PATH = "TutorialLine";
    private const float LOOP_INTERVAL = 2f;
    private const float MINIMUN_SIZE = 6.72f;

    [SerializeField] protected SpriteRoot m_imgLine = null;
    protected Transform m_tLine = null;
    protected bool m_bInitialized = false;
    private int m_iPulseChain = 0;

    protected void Init()
    {
        if(m_bInitialized)
        {
            return;
        }

        // The flag is set before loading, so a failed load is not retried until Clear resets it.
        m_bInitialized = true;
        GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, IMAGE_PATH);
        if(pPrefab != null)
        {
            GameObject pInstance = (GameObject)GameObject.Instantiate(pPrefab);
            if(pInstance)
            {
                m_imgLine = pInstance.GetComponent<SpriteRoot>();
            }
        }

        if(m_imgLine != null)
        {
            m_imgLine.SetCamera(Camera.main);
            m_tLine = m_imgLine.transform;
        }
    }

    public void SetLineExtents(Vector3 vStart, Vector3 vEnd, float fStartOffset = 0f, float fEndOffset = 0f, float fWidth = 1f)
    {
        Init();

        if(m_imgLine == null)
        {
            return;
        }
       
        // For example, start (0,0,0), end (10,0,0), start offset 1 and end offset 2 place the line
        // at (1,0,0) with height 10 - 3 = 7, then turn it to face the end.
        Vector3 vStartOffset = Vector3.MoveTowards(vStart, vEnd, fStartOffset);
        m_tLine.localPosition = vStartOffset;
    
        float fDistance = Vector3.Distance(vStart, vEnd) - (fEndOffset + fStartOffset);
        m_imgLine.height = fDistance;
        m_imgLine.SetSizeScale(fWidth, m_imgLine.GetSizeScale().y);
        m_tLine.LookAt(vEnd);
    }

    public void SetVisible(bool bVisible, bool bAnimate = false)
    {
        Init();

        if(m_imgLine == null)
        {
            return;
        }

        if(bAnimate)
        {
            if(bVisible)
            {
                m_imgLine.gameObject.SetActive(true);
                AnimateShow();
            }
            else
            {
                AnimateHide();
            }
        }
        else
        {
            m_imgLine.gameObject.SetActive(bVisible);
        }
    }

    public void Clear()
    {
        if(m_bInitialized)
        {
            if(m_imgLine != null)
            {
                GameObject.Destroy(m_imgLine.gameObject);
                m_imgLine = null;
                m_tLine = null;
            }
            m_bInitialized = false;
        }
    }

    protected void AnimateShow()
    {
        EZAnimator.instance.Stop(m_imgLine);
        // Bumping the counter ends any growth loop from an earlier show, because its scheduled
        // call sees a stale chain number and does nothing.
        m_iPulseChain++;
        AnimateShowSize();
        VelsaniaFade.DoAlpha(m_imgLine, EZAnimation.ANIM_MODE.FromTo, 0f, 1f, EZAnimation.linear, 0.3f, 0f, null, OnEndAnimateShow);
    }

    protected void AnimateShowSize()
    {
        if(m_imgLine == null || !m_imgLine.gameObject.activeSelf)
        {
            return;
        }

        Vector3 vInitialSize = m_imgLine.GetSize();
        // Height grows over 0.4 s from 10% of its current value, capped at MINIMUN_SIZE, back to
        // full. A height of 100 starts at 6.72 and a height of 30 at 3.
        AnimateSize pAnimSize = AnimateSize.Do(m_imgLine, EZAnimation.ANIM_MODE.FromTo, new Vector3(vInitialSize.x, Mathf.Min(vInitialSize.y * 0.1f, MINIMUN_SIZE)), new Vector3(vInitialSize.x, vInitialSize.y), EZAnimation.quadraticInOut, 0.4f);
        // The loop repeats every LOOP_INTERVAL seconds while the line is active. Once a hide
        // deactivates it, the next scheduled call returns at the activeSelf check.
        if(m_imgLine.gameObject.activeSelf)
        {
            int iChain = m_iPulseChain;
            Scheduler.Execute(() => { if(iChain == m_iPulseChain) AnimateShowSize(); }, LOOP_INTERVAL);
        }
    }

    protected void OnEndAnimateShow(EZAnimation pAnim)
    {
        // After the fade-in, alpha keeps swinging between 0.7 and 1 in ping-pong.
        VelsaniaFade pLoopAlpha = VelsaniaFade.DoAlpha(m_imgLine, EZAnimation.ANIM_MODE.FromTo, 0.7f, 1f, EZAnimation.linear, -0.2f);
        pLoopAlpha.pingPong = true;
        pLoopAlpha.pingPongAmount = 0;
    }

    protected void AnimateHide()
    {
        EZAnimator.instance.Stop(m_imgLine, EZAnimation.ANIM_TYPE.Position | EZAnimation.ANIM_TYPE.EulerAngles, false);
        VelsaniaFade pHideAlpha = VelsaniaFade.DoAlpha(m_imgLine, EZAnimation.ANIM_MODE.To, 0f, EZAnimation.quadraticIn, 0.4f, 0f, null, OnEndAnimateHide);
    }

    protected void OnEndAnimateHide(EZAnimation pAnim)
    {
        // With the fade done, the line is deactivated without animation, which also ends the
        // growth loop at its next check.
        SetVisible(false, false);
    }
}
