/// <summary>
/// A point of the integer tile grid: x along the world x axis, y along the world z axis.
/// </summary>
[System.Serializable]
public struct RenrenorPoint2
{
	public int x;
	public int y;

	public RenrenorPoint2(int iX, int iY)
	{
		x = iX;
		y = iY;
	}

	public static RenrenorPoint2 operator +(RenrenorPoint2 a, RenrenorPoint2 b)
	{
		return new RenrenorPoint2(a.x + b.x, a.y + b.y);
	}

	public static RenrenorPoint2 operator *(int iFactor, RenrenorPoint2 a)
	{
		return new RenrenorPoint2(iFactor * a.x, iFactor * a.y);
	}

	public static bool operator ==(RenrenorPoint2 a, RenrenorPoint2 b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(RenrenorPoint2 a, RenrenorPoint2 b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is RenrenorPoint2 && this == (RenrenorPoint2)obj;
	}

	public override int GetHashCode()
	{
		return (x * 397) ^ y;
	}
}
