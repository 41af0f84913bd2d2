/*
 * Holds two pathfinding graph nodes and a unit given to the constructor, plus a distance field the
 * constructor leaves unset.
 */
using Pathfinding;

public class RegionStorege
{
	// Constructor
	public RegionStorege(GraphNode nodeIn, GraphNode nodeOut, BaseUnity unity)
	{
		pNodeIn = nodeIn;
		pNodeOut = nodeOut;
		pUnity = unity;
	}

    public GraphNode pNodeIn;
    public GraphNode pNodeOut;
    public BaseUnity pUnity;
    public float fDistance;
}
