/*
 * Keeps the IPausable recording API callable while doing nothing: every method is empty or returns
 * null or false, so callers compile and run but no recording, dashboard or metadata work ever
 * takes place.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Obsolete]
public class RenrenorEveryplay : IPausable
{
    /// <summary>
    /// Always returns null, so a caller that chains instance calls off this result must check for
    /// null first.
    /// </summary>
    public static RenrenorEveryplay GetInstance() { return null; }
    public static void Init() { }
    public static bool CanRecord() { return false; }
    public static void SetCanRecord(bool bCanRecord) { }
    public static bool IsOpen() { return false; }
    public void SetClosedDashboard() { }
    public void StopRecordingInTime(float fTime = 0.6f) { }
    public void Show() { }
    public void PlayLastRecording() { }
    public void StartRecording() { }
    public void StopRecording() { }
    public void SetMetadata(string key, object val) { }
    public void SetMetadata(Dictionary<string, object> dict) { }
    public void EnableTestGuis() { }
    public void OnApplicationPauses(bool bPause) { }
    public void InitializePausable() { }
    public bool IsExecuting() { return false; }
}
