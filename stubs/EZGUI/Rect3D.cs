// Stand-in for the EZ GUI asset (Above & Beyond Software): Rect3D, a rectangle in 3D space given
// by two opposite corners, used for clipping list items to a scroll list's view.
using UnityEngine;

public struct Rect3D
{
	public Vector3 topLeft;
	public Vector3 bottomRight;

	public Rect3D( Vector3 tl, Vector3 br )
	{
		topLeft = tl;
		bottomRight = br;
	}
}
