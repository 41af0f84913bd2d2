using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solmevio.Tests
{
	/// <summary>
	/// Each test that runs game code starts from an empty engine, with its own saved-data folder.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected EngineTest()
		{
			EnginePlayer.Reset();
			EnginePlayer.RealTime = false;
			EnginePlayer.PersistentDataPath = Path.Combine(Path.GetTempPath(), "solmevio-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(EnginePlayer.PersistentDataPath);
		}

		/// <summary>
		/// Runs frames until bDone holds, failing after iMaxFrames.
		/// </summary>
		protected static void RunUntil(Func<bool> bDone, int iMaxFrames = 600)
		{
			for (int i = 0; i < iMaxFrames && !bDone(); i++)
				EnginePlayer.Step();
			Assert.True(bDone(), "condition not reached in " + iMaxFrames + " frames");
		}

		public virtual void Dispose()
		{
			EnginePlayer.Reset();
		}
	}
}
