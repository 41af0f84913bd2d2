using System;
using UnityEngine;

/// <summary>
/// The start: does the Unity player's part and no more. It builds the first scene (Loadmap) with the
/// game's own classes, points the boot at the game server, then runs the engine loop until the game
/// quits or the frame count given on the command line is reached. A session that ends at the frame
/// count ends as a device's does when the player leaves the game: the game is paused (it saves),
/// given a moment for its last requests, then closed.
/// usage: Host [server url] [frames]
/// </summary>
public static class Program
{
	/// <summary>
	/// Frames (one second) the paused game keeps running so its last requests reach the server.
	/// </summary>
	private const int LEAVE_FRAMES = 30;

	public static int Main(string[] args)
	{
		string sServer = args.Length > 0 ? args[0] : "http://127.0.0.1:5055/";
		int iFrames = args.Length > 1 ? int.Parse(args[1]) : int.MaxValue;

		Scenes.ServerList = new string[] { sServer };
		EnginePlayer.BuildLevel = Scenes.BuildLevel;
		Scenes.BuildLevel("Loadmap");

		EnginePlayer.RealTime = true;
		int iRun = EnginePlayer.Run(iFrames);
		Console.WriteLine("Host: " + iRun + " frames run");
		Scenes.PrintState();

		if (iRun >= iFrames)
		{
			Console.WriteLine("Host: the player leaves the game");
			foreach (GameObject pObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
			{
				if (pObject.transform.parent == null)
					pObject.BroadcastMessage("OnApplicationPause", true, SendMessageOptions.DontRequireReceiver);
			}
			EnginePlayer.Run(LEAVE_FRAMES);
			Application.Quit();
			EnginePlayer.Run(1);
		}
		return 0;
	}
}
