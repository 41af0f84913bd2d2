using System;
using UnityEngine;

/// <summary>
/// The start: does the Unity player's part and no more. It builds the first scene (Loadmap) with the
/// game's own classes, points the boot at the game server, then runs the engine loop until the game
/// quits or the frame count given on the command line is reached.
/// usage: Host [server url] [frames]
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string sServer = args.Length > 0 ? args[0] : "http://127.0.0.1:5055/";
		int iFrames = args.Length > 1 ? int.Parse(args[1]) : int.MaxValue;

		MapLoadScript pBoot = new GameObject("MapLoadScript").AddComponent<MapLoadScript>();
		pBoot.m_vServerList = new string[] { sServer };
		new GameObject("GameWebServiceSetup").AddComponent<GameWebServiceSetup>();

		EnginePlayer.RealTime = true;
		int iRun = EnginePlayer.Run(iFrames);
		Console.WriteLine("Host: " + iRun + " frames run");
		return 0;
	}
}
