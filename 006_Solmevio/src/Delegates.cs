using UnityEngine;
using Pathfinding;

/// <summary>Delegate for scan callbacks</summary>
public delegate void OnScanDelegate (AstarPath script);

/// <summary>
/// This reports scan progress while graphs are being scanned.
/// </summary>
public delegate void OnScanStatus (Progress progress);

/// <summary>Delegate type for callbacks for nodes</summary>
public delegate void NodeDelegate (GraphNode node);

/// <summary>Delegate for recieving graphs</summary>
public delegate void OnGraphDelegate (NavGraph graph);

/// <summary>Delegate type for callbacks on paths</summary>
public delegate void OnPathDelegate (Path p);

/// <summary>Delegate type for void callbacks</summary>
public delegate void OnVoidDelegate ();
