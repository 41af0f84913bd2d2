using UnityEngine;
using System.Collections.Generic;
using BridaBex.Wrappers.Util;

using xy;

public class DEBUG 
{

	public static string m_AllowedTag = "WS,b";
    public static bool IsEnabled()
    {        
        #if DEBUG && DEBUG_TRACE
        return true;
        #else
        return false;
        #endif
    }


	private static List<string> m_DebugTxts = new List<string>();

    [System.Diagnostics.Conditional("DEBUG")]
	public static void LogEvent(string msg)
	{
		#if DEBUG && DEBUG_TRACE
			Log("Event", msg);
		#endif
	}

	[System.Diagnostics.Conditional("DEBUG")]
	public static void LogError(string msg)
	{
		#if DEBUG && DEBUG_TRACE
			Log("Error", msg);
		#endif
	}
    
    [System.Diagnostics.Conditional("DEBUG")]
    public static void Log(string sMsg)
    {
    }

    [System.Diagnostics.Conditional("DEBUG")]
	public static void Log(string sTag,string sMsg)
	{
        RenrenorUtilWrapper.Log(sTag, sMsg);
	}

	[System.Diagnostics.Conditional("DEBUG")]
	public static void Dump(string sTag,string sMsg, bool append=true)
	{
		#if DEBUG && DEBUG_TRACE
			if(m_AllowedTag.Contains(sTag)){
			
				Log(sTag,sMsg);
				
				sMsg = sTag + ": "+Time.time+" : " + sMsg;	
				
				if(append){
					m_DebugTxts.Add(sMsg);
				}else{
					m_DebugTxts.Clear();
				}
				
				Debug.Log(sMsg);
			}
			
		#endif
	}


    public static string ToIntArray(int[] iList)
    {
        if (iList == null) return "{null}";

        string sRet = string.Empty;
        for (int i = 0; i < iList.Length; i++ )
        {
            sRet += iList[i] + ", ";
        }
        return "{ " + sRet + " }";
    }

    public static string ToStringArray(string[] iList)
    {
        if (iList == null) return "{null}";

        string sRet = string.Empty;
        for (int i = 0; i < iList.Length; i++)
        {
            sRet += iList[i] + ", ";
        }
        return "{ " + sRet + " }";
    }

}
