/*
 * Drives one on-screen keyboard key. Configure stores the key's raw label and click delegate, and
 * sizes the sprite, collider and text to fit that label. OnInput turns pointer events into
 * OnKeyDown calls, and holding the key repeats OnKeyDown through InvokeRepeating until release,
 * tap or disable. Each press punches the key's scale, tints its label, and hands the delegate both
 * the value to type and the raw label, so the owner can tell special keys from characters.
 */
using UnityEngine;

public class KeyboardKeyBtn : MonoBehaviour
{
    /// <summary>
    /// Receives the string to insert, the raw configured label and the key itself.
    /// </summary>
    public delegate void OnClickKeyDelegate(string value1, string value2, KeyboardKeyBtn pKey);

    public enum ColorType
    {
        Normal,
        Press,
        Upper
    }

    [SerializeField]
    UITiledSprite m_KeyImage;
    [SerializeField]
    SpriteText m_Text;
    [SerializeField]
    BoxCollider m_Collider;

    private OnClickKeyDelegate m_ClickCallback;

    private PunchScale m_pPunch;
    /// <summary>
    /// Time of the last punch; PunchKey ignores presses within 0.08 s of it.
    /// </summary>
    private float m_fLastPunch = 0;
    /// <summary>
    /// Scale offset used for the punch; a value of zero turns the punch off.
    /// </summary>
    private float m_UIAnimPunch = 0.1f;
    /// <summary>
    /// Resting scale captured in Awake and restored before every new punch.
    /// </summary>
    private Vector3 m_Scale;

    /// <summary>
    /// Raw label passed to Configure, such as "#Space"; a '#' anywhere in it marks a special key.
    /// </summary>
    public string sOriginalText;

    void Awake()
    {
        m_Scale = gameObject.transform.localScale;
    }

    void Start()
    {
        m_KeyImage.AddInputDelegate(OnInput);
    }

    void OnDisable()
    {
        CancelInvoke("SimulateInput");
    }

    public void OnInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            OnKeyDown();
            // The first repeat comes after 1.1 s and then one every 0.1 s while held, so holding
            // for 2 s gives the press plus about ten repeats.
            InvokeRepeating("SimulateInput", 1.1f, 0.1f);
        }

        if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
            ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF ||
            ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            SetColor(ColorType.Normal);
            CancelInvoke("SimulateInput");
        }
    }
    
    public void OnKeyDown()
    {
        if (m_ClickCallback != null)
        {
            string sSendString = Text;

            // "#Enter" and "#Space" swap the displayed text for a newline or a space. Other labels
            // with '#', such as "#Back" or the bare "#", send their displayed text and leave the
            // owner to act on the raw label.
            if (sOriginalText.Contains("#"))
            {
                switch(sOriginalText)
                {
                    case "#Enter":
                        sSendString = "\n";
                        break;
                    case "#Space":
                        sSendString = " ";
                        break;
                }
            }

            PunchKey();
            m_ClickCallback(sSendString, sOriginalText, this);
        }

        // The press tint is applied even when no delegate is set.
        SetColor(ColorType.Press);
    }

    public void PunchKey()
    {
        if(m_UIAnimPunch != 0 && Time.time - m_fLastPunch > 0.08f)
        {
            float fPunchTime = 0.5f;

            if(m_pPunch != null && m_pPunch.running)
            {
                m_pPunch.Stop();
            }
            // Restoring the captured scale before the new tween keeps overlapping punches from
            // growing the key.
            gameObject.transform.localScale = m_Scale;

            Vector3 vPunchScale = new Vector3( m_UIAnimPunch, m_UIAnimPunch,  m_UIAnimPunch) ;
            m_pPunch = PunchScale.Do(gameObject, vPunchScale, fPunchTime, 0);
            m_fLastPunch = Time.time;
        }
    }

    public void SimulateInput()
    {
        OnKeyDown();
    }

    public void SetColor(ColorType eType)
    {
        Color pColor = Color.white;

        switch(eType)
        {
            case ColorType.Normal:
                pColor = Color.white;
                break;
            case ColorType.Press:
                pColor = Color.yellow;
                break;
            case ColorType.Upper:
                pColor = Color.green;
                break;
        }

        m_Text.Color = pColor;
    }

    public void AddClickCallback(OnClickKeyDelegate pClickCallback)
    {
        m_ClickCallback = pClickCallback;
    }

    public void Configure(string sKey, OnClickKeyDelegate pClickCallback)
    {
        AddClickCallback(pClickCallback);
        sOriginalText = sKey;

        float fCS = m_Text.characterSize;

        // The width grows by one character size per label character beyond the first. With
        // characterSize 10, "q" gives 40 and "#Space" gives 40 - 10 + 60 = 90, because the '#'
        // still counts although Text strips it.
        float fKeyWidth = 40.0f - fCS + sKey.Length * fCS;
        m_KeyImage.width = fKeyWidth;

        Vector3 vColliderPos = m_Collider.size;
        vColliderPos.x = fKeyWidth;
        m_Collider.size = vColliderPos;

        // Leaves 2 units of padding inside the key.
        m_Text.maxWidth = fKeyWidth - 2.0f;
        Text = sKey;

    }

    public string Text
    {
        get
        {
            return m_Text.Text;
        }
        set
        {
            // Labels longer than one character lose every '#', so "#Back" shows "Back" while the
            // single-character "#" key keeps its symbol.
            if(value.Length > 1)
            {
                m_Text.Text = value.Replace("#", string.Empty);
            }
            else
            {
                m_Text.Text = value;
            }
        }
    }

    public void ToUpper()
    {
        // Special keys keep their casing when shift changes.
        if(!sOriginalText.Contains("#"))
        {
            Text = Text.ToUpper();
        }
    }

    public void ToLower()
    {
        if(!sOriginalText.Contains("#"))
        {
            Text = Text.ToLower();
        }
    }
}
