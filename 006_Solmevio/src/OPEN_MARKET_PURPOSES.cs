/// <summary>
/// Why the resource market was opened; the purpose popup takes it as text.
/// </summary>
public static class OPEN_MARKET_PURPOSES
{
	public const string Train = "Train";
}
