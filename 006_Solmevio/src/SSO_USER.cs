/// <summary>
/// The account kind that the server definitions' SSO value gives.
/// </summary>
public enum SSO_USER
{
	OLD = 0,
	TRANSITION = 1,
	NEW = 2,
}
