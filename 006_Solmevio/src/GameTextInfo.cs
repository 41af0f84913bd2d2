/*
 * Floating text labels drawn from a pool: each follows a scene transform, or a fixed point,
 * converts that to a position under the UI panel manager and drifts a fixed amount per frame until
 * its real-time duration runs out, then returns itself to the pool. The Spawn methods set the
 * text, call Reset, which reparents and records the birth time and starting position, and then
 * apply the animation parameters, so a recycled label starts fresh each time.
 */
using UnityEngine;

public class GameTextInfo : SpriteText
{
    private static SpawnPool m_TextInfoPool = null;

    protected int m_iFrames;
    protected Transform m_tReference;
    protected Transform m_tParent;
    protected Vector3? m_vLatestTransformPosition;
    protected Vector3 m_vOffset;
    protected Vector3 m_vPreOffset;
    protected float m_fDuration;
    protected float m_fBornTime;
    protected Vector2 m_vSpeed;
    protected SpriteRoot m_imgBackground = null;

    public static SpawnPool GetTextInfoPool()
    {
        // The lookup is cached; if the pool is missing, the error is logged and the next call
        // searches again.
        if (m_TextInfoPool == null)
        {
            if (!PoolManager.Pools.TryGetValue("TextInfoPool", out m_TextInfoPool))
            {
                Debug.LogError("\"TextInfoPool\" not Found! game will bug with Null Ref Exceptions!");
            }
        }
        return m_TextInfoPool;
    }

    public static GameTextInfo Spawn(Transform tReference, string sText, float? fSpeed = null,
            float? fDuration = null, float? fFadeOut = null, Color? cColor = null, Vector3? vOffset = null)
    {
        if (GetTextInfoPool() != null)
        {
            // Returns null when the pool is missing or yields no label.
            GameTextInfo gInfo = GetTextInfoPool().Spawn<GameTextInfo>();
            if (gInfo == null)
            {
                return null;
            }
            gInfo.m_tReference = tReference;
            gInfo.Text = sText;
            gInfo.Reset();
            gInfo.SetAnimationParameters(fSpeed, fDuration, fFadeOut, cColor, vOffset);
            return gInfo;
        }
        return null;
    }

    public static GameTextInfo Spawn(Vector3 vPosition, string sText, float? fSpeed = null,
            float? fDuration = null, float? fFadeOut = null, Color? cColor = null, Vector3? vOffset = null)
    {
        if (GetTextInfoPool() != null)
        {
            GameTextInfo gInfo = GetTextInfoPool().Spawn<GameTextInfo>();
            if (gInfo == null)
            {
                return null;
            }
            gInfo.Text = sText;
            gInfo.Reset();
            // Clearing the reference here also drops any transform left from the label's previous
            // use.
            gInfo.SetFixedPosition(vPosition);
            gInfo.SetAnimationParameters(fSpeed, fDuration, fFadeOut, cColor, vOffset);
            return gInfo;
        }
        return null;
    }

    protected virtual void LateUpdate()
    {
        UpdatePosition();
        // Real time is used, so the lifetime does not stretch or shrink with Time.timeScale.
        if (Time.realtimeSinceStartup - m_fBornTime >= m_fDuration)
        {
            GetTextInfoPool().Despawn(gameObject);
        }
    }

    protected void UpdatePosition()
    {
        Vector3 vFinalPosition;
        // With the reference gone, including a destroyed one, which Unity compares equal to null,
        // the label keeps using the last position it saw; with none recorded it stays where it is.
        if (m_tReference == null)
        {
			if (m_vLatestTransformPosition.HasValue) {
				vFinalPosition = m_vLatestTransformPosition.Value;
			}
			else {
				return;
			}
        }
        else
        {
            vFinalPosition = m_tReference.position;
            m_vLatestTransformPosition = vFinalPosition;
        }
        // Drift is counted in frames, not seconds: speed 0.1 after 30 frames moves the label 3
        // units along y.
        m_iFrames++;
        // The pre-offset is applied in scene space before conversion, the text offset in GUI space
        // after it.
        vFinalPosition += m_vPreOffset;
        vFinalPosition = DorvenexUtility.GetSceneToGUIPos(vFinalPosition, m_tParent);
        vFinalPosition += new Vector3(m_vSpeed.x * m_iFrames, m_vSpeed.y * m_iFrames);
        vFinalPosition.z = 4.0F; // 텍스트가 객체 이펙트 등등의 객체들보다 더 앞에 나타나도록...
        vFinalPosition += m_vOffset;
        GetTransform().localPosition = vFinalPosition;
    }

    public void Reset()
    {
        m_tParent = UIPanelManager.instance.transform;
        // Reparenting under the panel manager matches the parent used for the scene-to-GUI
        // conversion.
        GetTransform().parent = m_tParent;
        GetTransform().localScale = Vector3.one;
        m_iFrames = 0;
        m_fBornTime = Time.realtimeSinceStartup;
        if (m_tReference != null)
        {
            m_vLatestTransformPosition = m_tReference.position;
        }
        else
        {
            m_vLatestTransformPosition = null;
        }
        // Any background kept from earlier use goes back to its pool.
        SetBackgroundVisible(false);
    }

    public void SetAnimationParameters(float? fSpeed = null, float? fDuration = null,
        float? fFadeOut = null, Color? cColor = null, Vector3? vOffset = null)
    {
        // Defaults: speed 0.1 along y, 1-second life, white, no offset.
        if (!fSpeed.HasValue)
        {
            fSpeed = 0.1f;
        }
        if (!fDuration.HasValue)
        {
            fDuration = 1f;
        }
        if (!cColor.HasValue)
        {
            cColor = Color.white;
        }
        if (!vOffset.HasValue)
        {
            vOffset = Vector3.zero;
        }

        SetSpeed(fSpeed.Value);
        SetColor(cColor.Value);
        SetTextOffset(vOffset.Value);

        m_fDuration = fDuration.Value;

        if (fFadeOut.HasValue)
        {
            // The fade ends with the label's life: duration 1 with fade 0.3 starts fading after
            // 0.7 seconds, while a fade of 1 with duration 1 leaves no lead time and no fade is
            // started.
            float fStart = fDuration.Value - fFadeOut.Value;
            if (fStart >= 0.01f)
            {
                VelsaniaFade.DoAlpha(this, EZAnimation.ANIM_MODE.To, 0f, EZAnimation.linear, fFadeOut.Value, fStart);
            }
        }
    }

    public void SetReference(Transform tReference)
    {
        m_tReference = tReference;
    }

    public void SetSpeed(float fSpeed)
    {
        // A single speed drifts along y only; sideways drift needs the Vector2 overload.
        SetSpeed(new Vector2(0f, fSpeed));
    }

    public void SetSpeed(Vector2 vSpeed)
    {
        m_vSpeed = vSpeed;
    }

    public void SetTextOffset(Vector3 vOffset)
    {
        m_vOffset = vOffset;
    }

    public void SetPreOffset(Vector3 vOffset)
    {
        m_vPreOffset = vOffset;
    }

    public void SetFixedPosition(Vector3 vPos)
    {
        m_tReference = null;
        m_vLatestTransformPosition = vPos;
    }

    public void SetBackgroundVisible(bool bVisible)
    {
        SpawnPool pPool = DorvenexPools.GetGameTextInfoShadowPool();
        if (pPool == null)
        {
            return;
        }
        if (bVisible)
        {
            if (m_imgBackground == null)
            {
                // Reused if already spawned, so repeated calls keep one background.
                m_imgBackground = pPool.Spawn<SpriteRoot>();
            }
            if (m_imgBackground != null)
            {
                m_imgBackground.transform.parent = transform;
                m_imgBackground.transform.localScale = Vector3.one;
                m_imgBackground.transform.localPosition = Vector3.zero;
                // Padded 6 units beyond the text size: 100 by 20 text gets a 106 by 26 background.
                Vector3 vSize = GetSize() + new Vector3(6f, 6f);
                m_imgBackground.SetSize(vSize);
                m_imgBackground.SetColorAlpha(1f);
            }
        }
        else
        {
            if (m_imgBackground != null)
            {
                pPool.Despawn(m_imgBackground.gameObject);
                m_imgBackground = null;
            }
        }
    }
}
