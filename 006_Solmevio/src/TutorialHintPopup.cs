/*
 * A hint popup whose message block can be shifted from its authored position, resized to fit its
 * text, and faded in or out as a whole. Fading acts on every IColorable found under the message
 * transform. An animated fade-out ends by deactivating the whole popup object through a scheduled
 * command named after the instance ID, and a later fade-in cancels that command. Open fades the
 * message in, while Close and Finish fade it out.
 */
using UnityEngine;

public class TutorialHintPopup : UIPopup
{
    [SerializeField] protected SpriteText m_labelMessage = null;
    [SerializeField] protected SpriteRoot m_imgMessageLeft = null;
    [SerializeField] protected SpriteRoot m_imgMessageRight = null;
    [SerializeField] protected Transform m_tMessage = null;

    /// <summary>
    /// The authored position is captured in Awake, so offsets replace each other rather than add
    /// up. Two calls with (0,10,0) leave the message 10 above it, not 20.
    /// </summary>
    protected Vector3 m_vPositionMessage;

    protected IColorable[] m_vSpritesMessage;

    protected override void Awake()
    {
        base.Awake();
        if(m_tMessage != null)
        {
            m_vPositionMessage = m_tMessage.localPosition;   
        }
    }

    public void SetMessageOffset(Vector3 vOffset)
    {
        if(m_tMessage != null)
        {
            m_tMessage.localPosition = m_vPositionMessage + vOffset;
        }
    }

    public bool Finish()
    {
        SetMessageVisible(false, true);
        return true;
    }

    public override Color GetShadowColor()
    {
        return new Color(0f, 0f, 0f, 0f);
    }

    protected override Vector3 GetInitialSize()
    {
        return Vector3.one;
    }

    public override void Open()
    {
        base.Open();
        SetMessageVisible(true, true);
    }

    public override bool Close()
    {
        SetMessageVisible(false, true);
        return base.Close();
    }

    public void SetMessageVisible(bool bVisible, bool bAnimate = false)
    {
        if(bAnimate)
        {
            float fFrom = 0f;
            float fTo = 1f;
            float fDur = GetShowAnimDur();
            if(bVisible)
            {
                // A deactivation still pending from a close is dropped, so it cannot hide the popup
                // opened again.
                Scheduler.CancelManagedCommand("TutorialHintPopup.Hide." + GetInstanceID());
                gameObject.SetActive(true);
                gameObject.SetActive(true);
            }
            else
            {
                UtilityScript.Swap(ref fFrom, ref fTo);
                // The this != null check is Unity's destroyed-object test, so a popup destroyed
                // before the delay ends is left alone.
                Scheduler.ManagedExecute("TutorialHintPopup.Hide." + GetInstanceID(), delegate() { if(this != null) gameObject.SetActive(false); }, fDur);
            }    
            VelsaniaFade.DoAlpha(GetSpritesMessage(), EZAnimation.ANIM_MODE.FromTo, fFrom, fTo, EZAnimation.linear, fDur);
        }
        else if(bVisible)
        {
            gameObject.SetActive(true);

            // Alphas are forced to 1 because an earlier animated hide leaves every sprite at 0.
            IColorable[] iSprites = GetSpritesMessage();
            for(int i = 0; i < iSprites.Length; i++)
            {
                if(iSprites[i] != null)
                {
                    iSprites[i].SetColorAlpha(1f);
                }
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void SetMessageText(string sText)
    {
        if(m_labelMessage == null)
        {
            return;
        }

        m_labelMessage.Text = sText;
        float fMessageHeight = 0f;
        // Null or empty text skips measuring and leaves only BaseHeight. For example, rendered
        // bounds of 40 and a BaseHeight of 12 give a background height of 52.
        if(!string.IsNullOrEmpty(sText))
        {
            fMessageHeight = m_labelMessage.GetComponent<Renderer>().bounds.size.y;
        }

        fMessageHeight += m_labelMessage.BaseHeight;
        SetMessageBackgroundHeight(fMessageHeight);
    }

    protected void SetMessageBackgroundHeight(float fHeight)
    {
        if(m_imgMessageLeft == null || m_imgMessageRight == null)
        {
            return;
        }
       
        m_imgMessageLeft.SetSize(m_imgMessageLeft.width, fHeight);
        m_imgMessageRight.SetSize(m_imgMessageRight.width, fHeight);
    }

    public IColorable[] GetSpritesMessage()
    {
        if(m_vSpritesMessage == null)
        {
            if(m_tMessage != null)
            {
                // The list is built once, including inactive children, and cached, so sprites
                // added under the message later are not picked up. Without a message transform an
                // empty array is cached and fades do nothing.
                Component[] vCsColorable = m_tMessage.GetComponentsInChildren(typeof(IColorable), true);
                m_vSpritesMessage = new IColorable[vCsColorable.Length];
                for(int i = 0; i < vCsColorable.Length; i++)
                {
                    m_vSpritesMessage[i] = (IColorable)vCsColorable[i];
                }
            }
            else
            {
                m_vSpritesMessage = new IColorable[0];
            }
        }

        return m_vSpritesMessage;
    }
}
