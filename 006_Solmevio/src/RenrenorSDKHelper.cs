/*
 * Debug logging entry points plus small formatting and reflection utilities. The logging methods
 * carry Conditional("DEBUG"), so their call sites, including argument evaluation, are dropped from
 * builds without that symbol. The remaining methods turn arrays into JSON or bracketed text and
 * list subtypes of a type.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;

/// <summary>
/// A small helper class to deal with sdk logging.
/// </summary>
[DefineInFile("SDK Helper", "SDK")]
public static class RenrenorSDKHelper
{
    #region Delegates

    public delegate void OnComplete();
    public delegate void OnCompleteIntParam(int iInt);

    #endregion

    #region Logging

    /// <summary>
    /// This overload, like the AvailableSDKs ones below, has an empty body, so even in DEBUG builds
    /// it does nothing.
    /// </summary>
    [Conditional("DEBUG")]
    public static void LogSDK(string sSdkName, string sLogMsg) { }

    [Conditional("DEBUG")]
    public static void ErrorSDK(string sSdkName, string sLogMsg)
    {
        // Returns early when DEBUG.IsEnabled() is true, so the error is written only when that
        // check is false.
        if (DEBUG.IsEnabled()) { return; }
        UnityEngine.Debug.LogError("[" + sSdkName + "_Error] " + sLogMsg);
    }

    [Conditional("DEBUG")]
    public static void LogSDK(AvailableSDKs eSdkName, string sLogMsg) { }

    [Conditional("DEBUG")]
    public static void ErrorSDK(AvailableSDKs eSdkName, string sLogMsg) { }

    #endregion

    public static string ToJsonArray(string[] sArray)
    {
        Hashtable pHashtable = new Hashtable();
        pHashtable["args"] = sArray;
        // Wraps the array under the single key "args", producing a JSON object rather than a bare
        // array.
        return MiniJSON.JsonEncode(pHashtable);
    }

    /// <summary>
    /// Null gives an empty string; each element becomes [x] plus two spaces, e.g. {"a","b"} gives
    /// "[a]  [b]  " with trailing spaces.
    /// </summary>
    public static string ArrayToString(string[] pParam)
    {
        if (pParam == null) { return string.Empty; }

        string sReturn = string.Empty;
        for (int i = 0; i < pParam.Length; i++)
        {
            sReturn += "[" + pParam[i] + "]  ";
        }

        return sReturn;
    }

    public static string ArrayToString(int[] pParam)
    {
        if (pParam == null) { return string.Empty; }

        string sReturn = string.Empty;
        for (int i = 0; i < pParam.Length; i++)
        {
            sReturn += "[" + pParam[i] + "]  ";
        }

        return sReturn;
    }

    public static IEnumerable<Type> GetClassList<T>()
    {
        // Keeps every loaded type assignable to T except T itself, so abstract and indirect
        // subtypes are included; the query is lazy and rescans the assemblies each time it is
        // enumerated.
        IEnumerable<Type> pTypeCollection = AppDomain.CurrentDomain.GetAssemblies()
                                                                    .SelectMany(assembly => assembly.GetTypes())
                                                                    .Where(type => typeof(T).IsAssignableFrom(type)
                                                                            && type != typeof(T));

        return pTypeCollection;
    }
}
