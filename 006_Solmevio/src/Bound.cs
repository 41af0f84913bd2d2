/*
 * Holds a square X/Z range, ±130 by default; Reset sets every limit to zero.
 */
using System;

[Serializable]
public class Bound
{
	public float bounds;

	public float maxX;

	public float minX;

	public float maxZ;

	public float minZ;

	public Bound()
	{
		bounds = 130f;
		maxX = bounds;
		minX = 0f - bounds;
		maxZ = bounds;
		minZ = 0f - bounds;
	}

	public void Reset()
	{
		maxX = (minX = (maxZ = (minZ = 0f)));
	}
}
