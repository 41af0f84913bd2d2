/// <summary>
/// Text ids shared by several screens; each name ends with its id.
/// </summary>
public static class CommonStrings
{
	public const int POPUP_TITLE_ERROR_268				= 268;
	public const int AD_SYSTEM_NO_ADS_AVAILABLE_1637	= 1637;
	public const int AD_SYSTEM_ABORT_AD_1873			= 1873;
}
