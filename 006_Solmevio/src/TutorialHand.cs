/*
 * Plays a looping tutorial gesture. A hand sprite slides, turns and shrinks onto a target point,
 * then waits while a burst of pooled circle sprites grows and fades there. After that it slides
 * back out and fades. Two coroutines run side by side, one moving the hand and one spawning
 * circles, and they stay in step only because their waits add up to the same cycle length. Create
 * builds an instance from a bundled prefab.
 */
using UnityEngine;
using System.Collections;

public class TutorialHand : MonoBehaviour
{
    private const string IMAGE_PATH = "TutorialHand";

    [SerializeField] protected UISimpleSprite m_imgHand = null;
    [SerializeField] protected SpawnPool m_pCirclePool = null;
    [SerializeField] protected float m_fHandMoveDuration = 0f;
    [SerializeField] protected int m_iCircleExplosions = 0;
    [SerializeField] protected float m_fCircleSize = 0f;
    [SerializeField] protected float m_fCircleExplosionInterval = 0f;
    [SerializeField] protected float m_fCircleExplosionDuration = 0f;
    [SerializeField] protected float m_fAnimationLoopInterval = 0f;

    /// <summary>
    /// This is the point both loops aim at. The hand reads it once per cycle and each circle reads
    /// it when spawned, so SetTarget while visible moves the gesture mid-loop.
    /// </summary>
    protected Vector3 m_vTarget = Vector3.zero;
    protected bool m_bVisible = false;

    protected void Awake()
    {
        if(m_pCirclePool != null && m_pCirclePool.GetPrefab() != null)
        {
            m_pCirclePool.GetPrefab().SetActive(false);
        }
    }

    protected void OnDestroy()
    {
        Clear();
    }

    public void Clear()
    {
        if(m_pCirclePool != null)
        {
            m_pCirclePool.Clear();
        }
    }

    public void SetTarget(Vector3 vTarget)
    {
        m_vTarget = vTarget;
    }

    public void SetVisible(bool bVisible, bool bAnimate = false)
    {
        if(bVisible)
        {
            // The loops start only when the hand goes from hidden to shown, so repeated
            // SetVisible(true) calls never start a second pair of coroutines.
            if(!m_bVisible)
            {
                StartCoroutine(DoHandAnimation());
                StartCoroutine(DoExplosionAnimation());
                m_bVisible = true;
            }
            m_imgHand.gameObject.SetActive(true);
        }
        else
        {
            // Both loops stop mid-cycle, and the next show restarts them together from the
            // beginning, which keeps them in phase.
            StopAllCoroutines();
            m_bVisible = false;
            m_imgHand.gameObject.SetActive(false);
        }
    }

    protected IEnumerator DoHandAnimation()
    {
        while(true)
        {
            // The hand enters from 115 left and 220 below the target, tilted 45 degrees and at
            // 2.25 times its start size.
            Vector3 vStartPos = m_vTarget + new Vector3(-115f, -220f);
            Vector3 vFinalPos = m_vTarget;
            Vector3 vStartRotation = new Vector3(0f, 0f, 45f);
            Vector3 vFinalRotation = Vector3.zero;
            Vector2 vStartSize = m_imgHand.GetStartSizeScale() * 2.25f;
            Vector2 vFinalSize = m_imgHand.GetStartSizeScale();

            AnimatePosition.Do(m_imgHand.gameObject, EZAnimation.ANIM_MODE.FromTo, vStartPos, vFinalPos, EZAnimation.linear, m_fHandMoveDuration);
            AnimateRotation.Do(m_imgHand.gameObject, EZAnimation.ANIM_MODE.FromTo, vStartRotation, vFinalRotation, EZAnimation.linear, m_fHandMoveDuration);
            AnimateSpriteSizeScale.Do(m_imgHand, EZAnimation.ANIM_MODE.FromTo, vStartSize, vFinalSize, EZAnimation.linear, m_fHandMoveDuration);
            // Alpha is reset to 0 so each cycle fades in from fully transparent.
            m_imgHand.SetColorAlpha(0f);
            VelsaniaFade.DoAlpha(m_imgHand, EZAnimation.ANIM_MODE.To, 1f, EZAnimation.quadraticIn, m_fHandMoveDuration);

            yield return new WaitForSeconds(m_fHandMoveDuration);

            // These waits match the spawn loop, so the hand leaves when the last circle is three
            // quarters through its fade.
            for(int i = 0; i < m_iCircleExplosions; i++)
            {
                yield return new WaitForSeconds(m_fCircleExplosionInterval);
            }
            yield return new WaitForSeconds(m_fCircleExplosionDuration * 0.75f);

            AnimatePosition.Do(m_imgHand.gameObject, EZAnimation.ANIM_MODE.To, vStartPos, EZAnimation.linear, m_fHandMoveDuration);
            AnimateRotation.Do(m_imgHand.gameObject, EZAnimation.ANIM_MODE.To, vStartRotation, EZAnimation.linear, m_fHandMoveDuration);
            AnimateSpriteSizeScale.Do(m_imgHand, EZAnimation.ANIM_MODE.To, vStartSize, EZAnimation.linear, m_fHandMoveDuration);
            VelsaniaFade.DoAlpha(m_imgHand, EZAnimation.ANIM_MODE.To, 0f, EZAnimation.quadraticOut, m_fHandMoveDuration);

            yield return new WaitForSeconds(m_fHandMoveDuration);
            yield return new WaitForSeconds(m_fAnimationLoopInterval);
        }
    }

    protected IEnumerator DoExplosionAnimation()
    {
        while(true)
        {
            yield return new WaitForSeconds(m_fHandMoveDuration);

            for(int i = 0; i < m_iCircleExplosions; i++)
            {
                // A null spawn skips the circle but still waits the interval, which keeps the
                // timing equal to the hand loop.
                SpriteRoot pCircle = m_pCirclePool.Spawn<SpriteRoot>();
                if(pCircle != null)
                {
                    Vector2 vStartSize = pCircle.GetStartSizeScale();
                    Vector2 vFinalSize = vStartSize * m_fCircleSize;

                    pCircle.GetTransform().localPosition = m_vTarget;
                    AnimateSpriteSizeScale.Do(pCircle, EZAnimation.ANIM_MODE.FromTo, vStartSize, vFinalSize, EZAnimation.linear, m_fCircleExplosionDuration);
                    m_pCirclePool.Despawn(pCircle.gameObject, m_fCircleExplosionDuration);
                    // A circle reused from the pool may still be at the alpha of 0 its earlier
                    // fade left it at.
                    pCircle.SetColorAlpha(1f);
                    VelsaniaFade.DoAlpha(pCircle, EZAnimation.ANIM_MODE.To, 0f, EZAnimation.quadraticIn, m_fCircleExplosionDuration);
                }

                yield return new WaitForSeconds(m_fCircleExplosionInterval);
            }
            yield return new WaitForSeconds(m_fCircleExplosionDuration * 0.75f);
            yield return new WaitForSeconds(m_fHandMoveDuration);
            yield return new WaitForSeconds(m_fAnimationLoopInterval);
        }
    }

    /// <summary>
    /// Returns null if the prefab fails to load, instantiation fails or the instance has no
    /// TutorialHand, so callers must check the result.
    /// </summary>
    public static TutorialHand Create()
    {
        GameObject pPrefab = DorvenexBundles.Load<GameObject>(DorvenexBundles.BUNDLES.Popups, IMAGE_PATH);
        if(pPrefab != null)
        {
            GameObject pInstance = (GameObject)GameObject.Instantiate(pPrefab);
            if(pInstance)
            {
                return pInstance.GetComponent<TutorialHand>();
            }
        }

        return null;
    }
}
