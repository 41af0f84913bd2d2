/// <summary>
/// Base of WebServiceHandler, the client of the game's web service.
/// </summary>
public abstract class WebServiceHandlerBase
{
	#region Server service options

	/// <summary>
	/// Where purchases made with game currency are decided, as ServerDefs.GetSSO gives it: on the
	/// device and saved later, by the server before they apply, or on the device and pushed to
	/// the server at once.
	/// </summary>
	public const int SSO_LOCAL = 0;
	public const int SSO_SERVER = 1;
	public const int SSO_PUSH = 2;

	#endregion

	/// <summary>
	/// The first handler made since the application started; WebServiceHandler.Clear does not drop it.
	/// </summary>
	protected static WebServiceHandlerBase m_pFirstInstance = null;

	/// <summary>
	/// Called when a cheat is found (speed hack, memory edit, a server's cheat answer).
	/// </summary>
	public abstract void OnCheatDetected();

	/// <summary>
	/// Sends a log to the server; sLogType names a Defs.LogType.
	/// </summary>
	public abstract void StoreLog(string sLogType, string sOperation, string sLogDescription, string raw);
}
