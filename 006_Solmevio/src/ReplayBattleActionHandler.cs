/*
 * Base for the handlers that replay one kind of recorded action. ReproduceAction stores the action
 * and the recording being played, then calls OnHandleAction, which a subclass overrides to read
 * the action's parameters by position through the typed getters. Several getters return a fallback
 * when the index is past the end of the list (-1, a marker string, an empty list, null or the zero
 * vector). GetEnumParam and GetListParam index the list directly.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public abstract class ReplayBattleActionHandler
{
    //----------------------------- VARIABLES -----------------------------//

    protected ReplayBattleAction m_pCurrentAction = null;

    //-------------------------- ENCAPSULATION ---------------------------//

    protected ReplayRecording m_pCurrentlyPlayingRecording { get; private set; }

    //---------------------------- METHODS ------------------------------//

    public void ReproduceAction(ReplayRecording pCurrRecording, ReplayBattleAction pAction)
    {
        // Both fields must be set before OnHandleAction, since every getter reads
        // m_pCurrentAction.
        m_pCurrentAction = pAction;
        m_pCurrentlyPlayingRecording = pCurrRecording;

        OnHandleAction();
    }

    protected T GetEnumParam<T>(int pParamIndex)
    {
        // Parsing the string form accepts either a stored name or a stored number, since
        // Enum.Parse takes both.
        return (T)Enum.Parse(typeof(T), m_pCurrentAction.m_lData[pParamIndex].ToString());
    }

    protected float GetFloatParam(int pParamIndex)
    {
        if (pParamIndex >= m_pCurrentAction.m_lData.Count)
        {
            return -1f;
        }

        return m_pCurrentAction.m_lData[pParamIndex].toFloat();
    }

    protected int GetIntParam(int pParamIndex)
    {
        if (pParamIndex >= m_pCurrentAction.m_lData.Count)
        {
            return -1;
        }

        // Goes through ToString, so a stored 3 or "3" gives 3, while text such as "3.5" makes
        // int.Parse throw.
        return int.Parse(m_pCurrentAction.m_lData[pParamIndex].ToString());
    }

    protected string GetStringParam(int pParamIndex)
    {
        if (pParamIndex >= m_pCurrentAction.m_lData.Count)
        {
            return "PARAM_INDEX_DOESNT_EXIST"; 
        }

        return m_pCurrentAction.m_lData[pParamIndex].ToString();
    }

    /// <summary>
    /// Expects the parameter to be an array of at least three numbers, read as x, y, z: [1, 2, 3]
    /// gives (1, 2, 3). A null list or an index outside the list gives the zero vector.
    /// </summary>
    protected Vector3 GetVector3Param(int pParamIndex)
    {
        Vector3 pRetValue = Vector3.zero;

        if (m_pCurrentAction.m_lData != null)
        {
            if (pParamIndex >= 0 && pParamIndex < m_pCurrentAction.m_lData.Count)
            {
                ArrayList pParamData = (ArrayList)m_pCurrentAction.m_lData[pParamIndex];
                for (int i = 0; i < 3; i++)
                {
                    pRetValue[i] = pParamData[i].toFloat();
                }
            }
        }

        return pRetValue;
    }

    protected List<T> GetListParam<T>(int pParamIndex)
    {
        ArrayList pList = (ArrayList)m_pCurrentAction.m_lData[pParamIndex];
        List<T> pRetValue = new List<T>();

        for (int i = 0; i < pList.Count; i++)
        {
            object pValue = pList[i];
            // For int, each element goes through ToString and TryParse, so any numeric form stored
            // in the array becomes an int, and null or text that does not parse becomes 0. Other
            // types are cast directly and must already match T.
            if (typeof(T) == typeof(int))
            {
                int pValueInt = 0;
                if (pValue != null)
                {
                    int.TryParse(pValue.ToString(), out pValueInt);
                }
                pValue = pValueInt;
                pRetValue.Add((T)pValue);
            }
            else
            {
                pRetValue.Add((T)pList[i]);
            }
        }

        return pRetValue;
    }

    protected ArrayList GetArrayListParam(int pParamIndex)
    {
        if (pParamIndex >= m_pCurrentAction.m_lData.Count)
        {
            // Callers can loop over the result without a null check when the index is past the
            // end.
            return new ArrayList();
        }

        ArrayList pList = (ArrayList)m_pCurrentAction.m_lData[pParamIndex];

        return pList;
    }

    protected Hashtable GetHashtableParam(int pParamIndex)
    {
        if (pParamIndex >= m_pCurrentAction.m_lData.Count)
        {
            return null;
        }

        Hashtable pData = (Hashtable)m_pCurrentAction.m_lData[pParamIndex];

        return pData;
    }

    /// <summary>
    /// Empty by default; a subclass does its work here.
    /// </summary>
    protected virtual void OnHandleAction()
    {
    }
}
