/*
 * Test enemy for path seeking: Start initializes the assigned TargetSeeker, and an on-screen
 * "Test" button calls DoPath. Update and FixedUpdate are overridden without calling the base, so
 * the BaseEnemy per-frame behaviour does not run.
 */
using System.Collections.Generic;

public class PathTest : BaseEnemy
{
    public TargetSeeker TSeek;
    public List<UnityEngine.GameObject> Objs;

    private void Start()
    {
        this.TSeek.Initialize();
    }

    private void OnGUI()
    {
        if (UnityEngine.GUI.Button(new UnityEngine.Rect(0, 150, 150, 50), "Test"))
        {
            this.DoPath();
        }
    }

    private void DoPath()
    {
    }

    public void OnSeekFinish()
    {
        UnityEngine.Debug.Log("OnSeekFinish");
    }

    public override void Update()
    {

    }

    public override void FixedUpdate()
    {

    }
}
