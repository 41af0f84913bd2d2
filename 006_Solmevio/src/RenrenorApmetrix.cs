/*
 * Holds analytics event data and provides an obsolete static logging facade whose methods do
 * nothing. ApmetrixData stores named strings plus optional params and metrics, and GetValidParams
 * flattens the set ones into an array. RenrenorApmetrix accepts that data or loose strings, but
 * its bodies are empty and IsAvailable always reports false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;

public class ApmetrixData
{
    protected string m_sVerb                        = null;
    protected string m_sObject                      = null;
    protected string m_sLocation                    = null;
    protected string m_sValue                       = null;

    // ** Default params
    protected string m_sParam8                      = null;
    protected string m_sParam9                      = null;
    protected string m_sParam10                     = null;
    protected string m_sParam11                     = null;

    // ** Default metrics
    protected string m_sMetric2                     = null;
    protected string m_sMetric3                     = null;
    protected string m_sMetric4                     = null;

    public string Verb      { get { return m_sVerb; }           set { m_sVerb = value; }    }     
    public string _Object   { get { return m_sObject; }         set { m_sObject = value; }  }     
    public string Location  { get { return m_sLocation; }       set { m_sLocation = value; }}     
    public string Value     { get { return m_sValue; }          set { m_sValue = value; }   }

    public string Param8    { get { return m_sParam8; }         set { m_sParam8 = value; }  }
    public string Param9    { get { return m_sParam9; }         set { m_sParam9 = value; }  }
    public string Param10   { get { return m_sParam10; }        set { m_sParam10 = value; } }
    public string Param11   { get { return m_sParam11; }        set { m_sParam11 = value; } }

    /// <summary>
    /// The metric setters add a '#' prefix, so Metric2 = "5" stores "#5". Assigning null stores "#"
    /// instead of clearing the slot, and the slot then counts as set.
    /// </summary>
    public string Metric2   { get { return m_sMetric2; }        set { m_sMetric2 = "#"+value; } }
    public string Metric3   { get { return m_sMetric3; }        set { m_sMetric3 = "#"+value; } }
    public string Metric4   { get { return m_sMetric4; }        set { m_sMetric4 = "#"+value; } }



    /// <summary>
    /// Collects only the non-null slots, in a fixed order: params 8–11, then metrics 2–4. Example:
    /// Param9 = "a" and Metric3 = "5" give ["a", "#5"]; with nothing set the result is an empty
    /// array.
    /// </summary>
    public string[] GetValidParams()
    {
        List<string> p = new List<string>();

        if( m_sParam8   != null )    p.Add(m_sParam8);
        if( m_sParam9   != null )    p.Add(m_sParam9);
        if( m_sParam10  != null )    p.Add(m_sParam10);
        if( m_sParam11  != null )    p.Add(m_sParam11);

        if( m_sMetric2  != null )    p.Add(m_sMetric2);
        if( m_sMetric3  != null )    p.Add(m_sMetric3);
        if( m_sMetric4  != null )    p.Add(m_sMetric4);
    
        return p.ToArray();
    }
}

[System.Obsolete]
public class RenrenorApmetrix
{
    #region Public methods
    public static void Disable()
    {
    }
    
    #region Validations

    public static bool IsAvailable()
    {
        return false;
    }
    #endregion

    #region Events
    public static void OnRestart()
    {

    }
    #endregion

    #region Logs
    /// <summary>
    /// Because of Conditional, calls to this method are dropped from builds where the ENABLED
    /// symbol isn't defined at the call site.
    /// </summary>
    [Conditional("ENABLED")]
    public static void LogEvent(ApmetrixData pDatas)
    {
    }


    [Conditional("ENABLED")]
    public static void LogEvent(string ENABLED, string sObject, string sLocation, string sValue, params string[] sParams)
    {
    }

    /// <summary>
    /// Calls are dropped unless DEBUG is defined at the call site.
    /// </summary>
    [Conditional("DEBUG")]
    public static void LogPurchase(QuabeBex.StoreProduct pStoreProduct, string sPrice)
    {
    }

    #endregion

    #endregion
}
