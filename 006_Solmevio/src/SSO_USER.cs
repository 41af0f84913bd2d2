/// <summary>
/// The account kind that the server definitions' SSO value gives: OLD waits for the server's
/// answer (SSO_SERVER), TRANSITION sends the request and applies it at once (SSO_PUSH), NEW applies
/// it on the device alone (SSO_LOCAL).
/// </summary>
public enum SSO_USER
{
	NEW = 0,
	OLD = 1,
	TRANSITION = 2,
}
