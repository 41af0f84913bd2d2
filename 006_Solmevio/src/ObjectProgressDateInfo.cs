/*
 * Shows a value label and a suffix label, and asks a UIContainer on the same object to reposition
 * its layout when needed. SetInfo pads single-character values with a leading zero. Without
 * m_bAlwaysUpdate, it repositions only on the first call after Start or a disable, or when the
 * value ends in 0 or 9. With m_bAlwaysUpdate, it repositions whenever the text changes.
 */
using UnityEngine;
using System;

public class ObjectProgressDateInfo : MonoBehaviour 
{
    [SerializeField] private SpriteText m_labelDataInfo;
    [SerializeField] private SpriteText m_labelDataSuffix;
    protected UIContainer m_pContainer;
    
    /// <summary>
    /// When true, a reposition happens exactly when the shown text changes. When false, the 0/9
    /// rule below decides instead.
    /// </summary>
    public bool m_bAlwaysUpdate;
    /// <summary>
    /// Reset in Start and OnDisable, so the first SetInfo after the object is re-enabled always
    /// repositions.
    /// </summary>
    bool m_bHasUpdatedOnce; 

    // Use this for initialization
    void Start () 
    {
        Clear();
        m_bHasUpdatedOnce = false;
    }
    
    void OnDisable()
    {
        m_bHasUpdatedOnce = false;
    }
    //-------------------------------------------------------------------------
    public void SetSuffix(string suffix)
    {
        m_labelDataSuffix.Text = suffix;
    }
    //-------------------------------------------------------------------------
    public void SetInfo(string info)
    {
        bool bForceUpdate = false;
        
        // To improve text kerning, right-align text by inserting padding "0"
        // when showing a 2-digit value.
        if(info.Length <= 1) 
        {
            // For example, "5" becomes "05", while "12" is left unchanged.
            info = info.Insert(0, "0");
        }

        // Set value.
        if (m_labelDataInfo.Text != info)
            bForceUpdate = true;
        m_labelDataInfo.Text = info;

        if (m_bAlwaysUpdate)
        {
            // Update container.
        }        
        else
        {
            // Always update container if number ends in a 0.
            // Otherwise, update container at least 1 time on startup.
            int i = System.Convert.ToInt32(info);

            // Overrides the text-changed result. With values 18, 19, 20, 21, only 19 and 20
            // reposition once the first update has happened.
            if (!m_bHasUpdatedOnce || i % 10 == 0 || i % 10 == 9)
            {
                m_bHasUpdatedOnce = true;
                bForceUpdate = true;
            }
            else
                bForceUpdate = false;
        }

        if (bForceUpdate && GetContainer() != null)
            GetContainer().UpdatePosition();
    }
    //-------------------------------------------------------------------------
    protected UIContainer GetContainer()
    {
        if (m_pContainer == null) 
        {
            // Cached after the first lookup. A missing container stays null and is looked up again
            // on every call.
            m_pContainer = GetComponent<UIContainer>();
        }
        return m_pContainer;
    }

    //-------------------------------------------------------------------------
    public float Width
    {
        get
        {
            // The combined width of the value and suffix labels.
            return m_labelDataInfo.GetSize().x + m_labelDataSuffix.GetSize().x;
        }
    }

    
    //-------------------------------------------------------------------------
    public void Clear()
    {
        m_labelDataInfo.Text = string.Empty;
        m_labelDataSuffix.Text = string.Empty;
    }
}
