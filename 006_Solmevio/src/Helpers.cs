/*
 * Small shared utilities: turning underscore-separated text into title case, and coroutines that
 * run an action after a delay or after a texture download finishes.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public static class Helpers
{
    public static TextInfo m_pTextInfo = new CultureInfo("en-US").TextInfo;

	public static void DisableAllCameras()
	{
	}

    public static string FormmatString(string sValue)
    {
        sValue = sValue.Replace("_", " ");
        sValue = sValue.ToLower();
        // Lower-casing first matters because ToTitleCase leaves all-capital words as they are:
        // "FIRE_BALL" becomes "fire ball", then "Fire Ball".
        sValue = m_pTextInfo.ToTitleCase(sValue);
        return sValue;
    }


    /// <summary>
    /// Runs only when started as a coroutine; WaitForSeconds counts scaled game time.
    /// </summary>
    public static IEnumerator WaitAction(float fWaitTime, System.Action pAction)
    {
        yield return new WaitForSeconds(fWaitTime);
        pAction();
    }

    public static IEnumerator load(string url, System.Action<Texture2D> pAction)
    {           
        Debug.Log("----- Start Loading");          
                      
               
        WWW www = new WWW(url); 
        
        while(!www.isDone)
        {
            yield return null;           
        }    
        
        if(www.texture != null)
        {
            Debug.Log("AEEEE completou!!!");
        }
        
        
        
        string sError = "----- Finish Loading  erro[" + www.error + "]";
       
        Debug.Log(sError);
        
        pAction(www.texture);
        

    }
    
}
