/// <summary>
/// The unit a duration is written in.
/// </summary>
public enum TimeUnit
{
	e_HOUR,
}
