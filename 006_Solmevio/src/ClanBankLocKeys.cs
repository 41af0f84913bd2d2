/// <summary>
/// Text ids of the clan bank's messages.
/// </summary>
public enum ClanBankLocKeys
{
	BANK_LABEL_WELCOME				= 1077,
	BANK_LABEL_THANKS				= 1078,
	BANK_LABEL_GAINED_REPUTATION	= 1085,
	BANK_LABEL_NEXT_DONATION_TIME	= 1087,
	WAR_LABEL_READY_NEXT_WAR_TIME	= 1089,
}
