/// <summary>
/// The eight octants around a point, clockwise from UP.
/// </summary>
public enum DIRECTION
{
	UP,
	UP_RIGHT,
	RIGHT,
	DOWN_RIGHT,
	DOWN,
	DOWN_LEFT,
	LEFT,
	UP_LEFT,
}
