/*
 * Base class for a tag whose begin and end markers wrap a value. It finds the first such pair at
 * or after a start position, records where it was found and the full matched text, and leaves it
 * to subclasses to parse the value. An offset added to the stored positions lets callers shift a
 * tag when the text before it grows, and CompareTo sorts tags by that shifted begin index.
 * VelsaniaColorTag reads a value of the form "RGBA(r,g,b,a)" into a Color.
 */
using System;
using UnityEngine;

abstract internal class VelsaniaSpriteTextTagInfo : IComparable
{
    private int m_iFoundBeginIndex = -1;
    private int m_iFoundEndIndex = -1;

    protected string m_sFoundTag;
    protected object m_Value;
    protected int m_iOffset;

    public bool Match(string str, int iStartIndex, bool bProcessValue = true)
    {
        // Positions are cleared first, so a failed match reports −1 for both, but the offset is
        // not reset.
        m_iFoundBeginIndex = -1;
        m_iFoundEndIndex = -1;

        int iBeginIndex = str.IndexOf(GetBeginTag(), iStartIndex);
        if (iBeginIndex != -1)
        {
            int iValueIndex = iBeginIndex + GetBeginTag().Length;

            // The end marker is searched only after the begin marker.
            int iEndIndex = str.IndexOf(GetEndTag(), iValueIndex);
            if (iEndIndex != -1)
            {
                // Runs before ProcessValue so a subclass can reset its value before parsing.
                OnMatch();

                if (bProcessValue)
                {
                    string sValueString = str.Substring(iValueIndex, iEndIndex - iValueIndex);

                    m_sFoundTag = GetBeginTag() + sValueString + GetEndTag();

                    ProcessValue(sValueString);
                }

                m_iFoundBeginIndex = iBeginIndex;
                // Stores where the end marker begins, not where it ends.
                m_iFoundEndIndex = iEndIndex;

                return true;
            }
        }
        return false;
    }

    protected abstract string GetBeginTag();
    protected abstract string GetEndTag();

    #region Tag data getter methods

    // return the character index where the tag starts.
    public int GetFoundBeginTagIndex()
    {
        return m_iFoundBeginIndex + m_iOffset;
    }

    // return character index where the end tag begins.
    public int GetFoundEndTagIndex()
    {
        return m_iFoundEndIndex + m_iOffset;
    }

    // return character length of the begin tag.
    public int GetBeginTagLength()
    {
        return GetBeginTag().Length;
    }

    // return character length of the end tag.
    public int GetEndTagLength()
    {
        return GetEndTag().Length;
    }


    // return whatever value that may be inside this tag. null if none.
    public virtual object GetValue()
    {
        return m_Value;
    }

    // Sets the character offset. Used to ignore the tag itself.
    public void SetOffset(int iOffset)
    {
        m_iOffset = iOffset;
    }

    // Get character offset.
    public int GetOffset()
    {
        return m_iOffset;
    }
    #endregion

    abstract public void ProcessValue(string str);

    #region Comparable methods

    public int CompareTo(object obj)
    {
        if (obj is VelsaniaSpriteTextTagInfo)
        {
            VelsaniaSpriteTextTagInfo pOther = (VelsaniaSpriteTextTagInfo)obj;
            // Example: begins 5 and 9 give −(9.CompareTo(5)) = −1, so 5 sorts first.
            return -pOther.GetFoundBeginTagIndex().CompareTo(GetFoundBeginTagIndex());
        }
        return -1;
    }

    #endregion
    #region Debug Methods

    public string GetFoundTag()
    {
        return m_sFoundTag;
    }

    public override string ToString()
    {
        return string.Format("{0}, {1}", GetFoundTag(), GetFoundBeginTagIndex());
    }
    #endregion

    abstract protected void OnMatch();
}

internal class VelsaniaColorTag : VelsaniaSpriteTextTagInfo
{
    protected override string GetBeginTag()
    {
        return "RGBA(";
    }

    protected override string GetEndTag()
    {
        return ")";
    }

    protected override void OnMatch()
    {
        m_Value = null;
    }

    public override void ProcessValue(string str)
    {
        string[] vParts = str.Split(',');
        // Needs exactly four comma-separated parts; otherwise m_Value stays null, as set by
        // OnMatch.
        if (vParts.Length != 4)
            return;
        m_Value = new Color(vParts[0].ToFloat(), vParts[1].ToFloat(), vParts[2].ToFloat(), vParts[3].ToFloat());
    }

    public override object GetValue()
    {
        return m_Value;
    }
}
