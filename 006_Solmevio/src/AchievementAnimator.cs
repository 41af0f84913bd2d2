/*
 * Pulses the shine sprite's scale every frame as 1 minus m_fPulseScale times a sine of level time;
 * with 0.15 it swings between 0.85 and 1.15.
 */
using UnityEngine;

public class AchievementAnimator : MonoBehaviour
{
    [SerializeField]
    private UISimpleSprite m_pSpriteShine;

    public float m_fSpeed = 0.5f;

    public float m_fPulseScale = 0.15f;

    public float m_fMinScale = 0.9f;

    private void Start()
    {
    }

    private void Update()
    {
        float d = 1f - m_fPulseScale * Mathf.Sin(Time.timeSinceLevelLoad / m_fSpeed);
        if (m_pSpriteShine != null)
        {
            m_pSpriteShine.transform.localScale = Vector3.one * d;
        }
    }

    private void OnDestroy()
    {
        m_pSpriteShine = null;
    }
}
