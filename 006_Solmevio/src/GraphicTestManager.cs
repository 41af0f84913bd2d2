/*
 * Screen-capture test helper that toggles a GraphicsTest component and runs a timed coroutine.
 */
using UnityEngine;
using System.Collections;

public class GraphicTestManager : MonoBehaviour 
{
	public GraphicsTest 		Test;
	
	private string				sDir;
	private float				WaitTime = 0.2f;
	
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	public void TakeScreens()
	{
		// Starts the coroutine by name, so the string must match _TakeScreens exactly.
		StartCoroutine("_TakeScreens");
	}

	public IEnumerator _TakeScreens()
	{
		Debug.Log ("_TakeScreens 1");
		// Pauses for WaitTime seconds between the two log lines.
		yield return new WaitForSeconds(WaitTime);
		Debug.Log ("_TakeScreens 2");
	}

	void Screenshot(string sName)
	{
	}

	void ToggleAll()
	{
	}
	
	void ToggleUI()
	{
		// Switches the GraphicsTest component on or off.
		Test.enabled = !Test.enabled;
	}
}
