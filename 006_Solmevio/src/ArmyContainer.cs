/// <summary>
/// Army container constants.
/// </summary>
public static class ArmyContainer
{
	/// <summary>
	/// Which troops of an army to list. READY_TO_FIGHT is all of them, so it is 0, no limit.
	/// </summary>
	public enum CONTAINER_STATE
	{
		READY_TO_FIGHT = 0,
	}
}
