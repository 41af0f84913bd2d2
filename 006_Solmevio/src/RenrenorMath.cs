using UnityEngine;

/// <summary>
/// Math helpers for the units' movement and the resources.
/// </summary>
public class RenrenorMath
{
	protected RenrenorMath() { }

	/// <summary>
	/// The vector scaled to length 1; the zero vector stays zero.
	/// </summary>
	public static Vector3 Normalize(Vector3 v)
	{
		float fLength = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
		if (fLength < 1E-05f)
			return Vector3.zero;
		return new Vector3(v.x / fLength, v.y / fLength, v.z / fLength);
	}

	/// <summary>
	/// The squared distance between a and b on the ground plane (y left out).
	/// </summary>
	public static float XZSqrMagnitude(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return dx * dx + dz * dz;
	}

	public static float GetAbs(float f)
	{
		return f < 0f ? -f : f;
	}

	public static float GetMaxf(float a, float b)
	{
		return a > b ? a : b;
	}

	public static int GetMinI(int a, int b)
	{
		return a < b ? a : b;
	}
}
