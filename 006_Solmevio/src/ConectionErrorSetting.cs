/// <summary>
/// What WebServiceBase does when a request fails: ask the player to retry, retry by itself, ask to
/// reload the game, or reload it at once.
/// </summary>
public enum ConectionErrorSetting
{
	ASK_RETRY,
	AUTO_RETRY,
	ASK_RELOAD,
	RELOAD,
}
