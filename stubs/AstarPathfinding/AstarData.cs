// Stand-in for the A* Pathfinding Project's `Pathfinding.AstarData`, `NavGraph` and `Progress`:
// the graph holder of the A* object, the graph base class and the scan progress value.
namespace Pathfinding
{
	/// <summary>The graphs of the A* object: one grid graph.</summary>
	public class AstarData
	{
		public GridGraph gridGraph = new GridGraph();
	}

	/// <summary>Base class of the graphs.</summary>
	public abstract class NavGraph
	{
		/// <summary>Builds the nodes from the scene.</summary>
		public abstract void ScanGraph();
	}

	/// <summary>Progress of a scan (0..1) and what it is doing.</summary>
	public struct Progress
	{
		public float progress;
		public string description;

		public Progress(float fProgress, string sDescription)
		{
			progress = fProgress;
			description = sDescription;
		}
	}
}
