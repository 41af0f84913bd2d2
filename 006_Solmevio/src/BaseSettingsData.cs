/*
 * Turns raw string settings into typed values. A subclass supplies GetKeyValue, and each getter
 * parses that text or falls back to the caller's default when the text is null or does not parse.
 * The array getters reuse GetString and split its result on commas.
 */
using System;
using UnityEngine;

public abstract class BaseSettingsData
{
   /// <summary>
   /// Returns the raw text stored for a key; the getters below read null as "no value" and fall
   /// back to their defaults.
   /// </summary>
   protected abstract string GetKeyValue(string sKey);

   protected int GetInt(string sKey, int iDefault = 0)
   {
      int iValue;
      string sValue = GetKeyValue(sKey);
      if (sValue != null && int.TryParse(sValue, out iValue))
      {
         return iValue;
      }
      return iDefault;
   }
   
   protected float GetFloat(string sKey, float fDefault = 0.0f)
   {
      float fValue = 0;
      string sValue = GetKeyValue(sKey);
      fValue = sValue.ToFloat(fDefault);
      return fValue;
   }
   
   protected string GetString(string sKey, string fDefault = "")
   {
      string sValue = GetKeyValue(sKey);
      if (sValue != null)
      {
         return sValue;
      }
      return fDefault;
   }

   /// <summary>
   /// Accepts "true" or "false" in any letter case, and also "1" as true; any other text, including
   /// "0", yields vDefault, so "0" with vDefault true returns true.
   /// </summary>
   protected bool GetBool(string sKey, bool vDefault = false)
   {
      bool bValue = false;
      string sValue = GetKeyValue(sKey);
      if (sValue != null && bool.TryParse(sValue, out bValue))
      {
         return bValue;
      }
      else if (sValue == "1")
      {
         return true;
      }
      return vDefault;
   }

   protected float[] GetFloatArray(string sKey, float[] vDefault = null)
   {
      string sValues = GetString(sKey, null);

      if(string.IsNullOrEmpty(sValues))
      {
         return vDefault;
      }

      string[] vStrings = sValues.Split(',');
      float[] vFloats = new float[vStrings.Length];
      for(int iCont = 0; iCont < vStrings.Length; iCont++)
      {
         float fValue = vStrings[iCont].ToFloat(0.0f);
         vFloats[iCont] = fValue;
      }
      return vFloats;
   }

   /// <summary>
   /// Missing or empty text returns vDefault; each comma-separated item that fails int.TryParse
   /// becomes 0, so "1,x,,3" gives [1,0,0,3].
   /// </summary>
   protected int[] GetIntArray(string sKey, int[] vDefault = null)
   {
      string sValues = GetString(sKey, null);
      
      if(string.IsNullOrEmpty(sValues))
      {
         return vDefault;
      }
      
      string[] vStrings = sValues.Split(',');
      int[] vInts = new int[vStrings.Length];
      for(int iCont = 0; iCont < vStrings.Length; iCont++)
      {
         int iValue;
         if(int.TryParse( vStrings[iCont], out iValue))
         {
            vInts[iCont] = iValue;   
         }
         else
         {
            vInts[iCont] = 0;
         }

      }
      return vInts;
   }
}
