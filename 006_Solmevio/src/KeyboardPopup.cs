/*
 * Full-screen text-entry popup. Show opens it through UIPopupManager, _Show seeds the edited
 * string and a close callback, and Instantiate builds the key grid once from five hard-coded rows.
 * Each key reports to OnClickKey, which handles "#Back", "#Shift" and "#OK" itself and appends
 * anything else through AddChar. Update blinks a '|' cursor by appending it to m_sCurrentString
 * and stripping it again every second, so each edit and the close path remove it first. OnClose
 * passes the final string to the callback and then drops it.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyboardPopup : BeltaroFullPopup
{
    /// <summary>
    /// Static, so it guards the grid build across instances; OnDestroy clears it so that a later
    /// popup builds its own keys.
    /// </summary>
    private static bool m_bInstantiated = false;

    [SerializeField]
    UIContainer[] m_LineContainer;

    [SerializeField]
    KeyboardKeyBtn m_KeyRef;

    [SerializeField]
    SpriteText m_FinalText;

    /// <summary>
    /// Every key created; ToggleUper walks this list to change their case.
    /// </summary>
    private List<KeyboardKeyBtn> m_KeyboardList = new List<KeyboardKeyBtn>();

    private float m_fLastDot = 0.0f;
    /// <summary>
    /// Cursor character, held inside m_sCurrentString while bHasDot is true.
    /// </summary>
    private char DOT = '|';
    private bool bHasDot = false;

    /// <summary>
    /// Called with the final text on close and then cleared, so it fires at most once per _Show.
    /// </summary>
    CommonDefs.StringParameterCommand m_CloseCallback;
    private string m_sCurrentString;

    private bool m_bIsShiftPressed;

    public static void Show(string sStartValue, CommonDefs.StringParameterCommand pCloseCallback)
    {
        KeyboardPopup pPopup = UIPopupManager.OpenPopup<KeyboardPopup>();
        if (pPopup != null)
            pPopup._Show(sStartValue, pCloseCallback);
    }

    void Awake()
    {
        Instantiate();
    }

    void OnEnable()
    {
        _Show(string.Empty, null);
    }
    
    protected override void OnClose()
    {
        base.OnClose();
        
        if (bHasDot)
            RemoveDot();
        if (m_CloseCallback != null)
            m_CloseCallback(m_sCurrentString);
        m_CloseCallback = null;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_bInstantiated = false;
    }


    void Instantiate()
    {
        if(!m_bInstantiated)
        {
            m_bInstantiated = true;

            // Keys are separated by ';' and row i goes to m_LineContainer[i], so at least five
            // containers must be assigned.
            string[] pLine = { "1;2;3;4;5;6;7;8;9;0;#Back",
                               "q;w;e;r;t;y;u;i;o;p;[;]",
                               "a;s;d;f;g;h;j;k;l;-;?;!;:",
                               "#Shift;z;x;c;v;b;n;m;_;(;)",
                               "#;@;&;.;,;#Space;#Enter;#OK"
                             };

            int iIndex = 0;

            foreach(string sLine in pLine)
            {
                string[] pKeys = sLine.Split(';');
                UIContainer pContainer = m_LineContainer[iIndex];

                List<GameObject> pKeyList = new List<GameObject>();

                foreach(string sKey in pKeys)
                {
                    // Each clone is placed at its row container's position and then handed to that
                    // container's layout.
                    GameObject pObj = Instantiate(m_KeyRef.gameObject, pContainer.transform.position, Quaternion.identity) as GameObject;
                    pObj.SetActive(true);

                    KeyboardKeyBtn pKeyboardKey = pObj.GetComponent<KeyboardKeyBtn>();
                    if(pKeyboardKey)
                    {
                        pKeyboardKey.Configure(sKey, OnClickKey);

                        m_KeyboardList.Add(pKeyboardKey);
                    }
                    else
                    {
                        Debug.LogError("Keyboard not instantiated!!");
                    }

                    pKeyList.Add(pObj);
                    pObj.transform.parent = pContainer.gameObject.transform;
                }

                // The container lays out exactly this row's clones, in label order.
                pContainer.m_uiObjects = pKeyList.ToArray();
                pContainer.UpdatePosition();

                ++iIndex;
            }
        }
    }

    public void Update()
    {
        // Toggles about once per second: a cursor shown at t=3.2 is removed on the first frame
        // after t=4.2.
        if(Time.time - m_fLastDot > 1.0f)
        {
            m_fLastDot = Time.time;

            if (bHasDot)
            {
                RemoveDot();
            }
            else
            {
                AddDot();
            }            
        }
    }

    private void RemoveDot()
    {
        // Strips the last character only when it is the cursor; otherwise only the label and the
        // flag are updated.
        if(m_sCurrentString.Length > 0 && m_sCurrentString[m_sCurrentString.Length - 1] == DOT)
        {
            m_sCurrentString = m_sCurrentString.Substring(0, m_sCurrentString.Length - 1);
        }
        
        m_FinalText.Text = m_sCurrentString;
        bHasDot = false;
    }

    private void AddDot()
    {
        // Appends the cursor to the edited string itself, which is why AddChar, RemoveLast and
        // OnClose strip it before changing or reporting the text.
        m_sCurrentString += DOT;
        m_FinalText.Text = m_sCurrentString;
        bHasDot = true;
    }

    public void _Show(string sStartValue, CommonDefs.StringParameterCommand pCloseCallback)
    {
        // Overwrites any earlier text and callback. Instantiate returns at once when the grid
        // already exists.
        m_sCurrentString = sStartValue;
        m_CloseCallback = pCloseCallback;

        Instantiate();

        Open();
    }

    public void _Close()
    {
        Close();
    }

    public void OnClickKey(string sValue, string sOriginal, KeyboardKeyBtn key)
    {
        // Special labels not handled here, such as "#Space", "#Enter" and the bare "#", fall
        // through and append the value their key already translated.
        if(sOriginal.Contains("#"))
        {
            switch(sOriginal)
            {
                case "#Back":
                    RemoveLast();
                    return;
                case "#Shift":
                    ToggleUper(key);
                    return;
                case "#OK":
                    Close();
                    return;
            }
        }

        AddChar(sValue);
    }

    public void AddChar(string sValue)
    {
        // Removing the cursor first keeps it out of the middle of the text: "ab|" plus "c" gives
        // "abc", not "ab|c".
        RemoveDot();
        m_sCurrentString += sValue;

        m_FinalText.Text = m_sCurrentString;
    }

    public void RemoveLast()
    {
        // Without this step, Back on "ab|" would delete the cursor instead of 'b'.
        RemoveDot();

        if (m_sCurrentString.Length > 0)
        {
            m_sCurrentString = m_sCurrentString.Substring(0, m_sCurrentString.Length - 1);

            m_FinalText.Text = m_sCurrentString;
        }
    }

    public void RemoveAll()
    {
        // Only the buffer is cleared; the label shows the change at the next cursor toggle or
        // edit.
        m_sCurrentString = string.Empty;
    }

    public void ToggleUper(KeyboardKeyBtn key)
    {
        // Shift stays on until it is pressed again, rather than applying to a single key.
        m_bIsShiftPressed = !m_bIsShiftPressed;

        key.SetColor(m_bIsShiftPressed ? KeyboardKeyBtn.ColorType.Upper : KeyboardKeyBtn.ColorType.Normal);

        foreach(KeyboardKeyBtn k in m_KeyboardList)
        {
            if (m_bIsShiftPressed)
                k.ToUpper();
            else
                k.ToLower();
        }
    }
}
