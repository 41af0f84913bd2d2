/// <summary>
/// The SDKs a build can carry. BaseSDKBehaviour.GetXmlKey uses the name as the SDK's section in
/// the AppConfig file.
/// </summary>
public enum AvailableSDKs
{
	// Stores
	GoogleIAB,
	AppleStore,
	NStore,
	SamsungStore,
	WPStore,
	Movile,
	Anyi,
	Anyi360,
	Fortumo,
	PCTest,

	// Social
	Facebook,
	GooglePlayGames,

	// Ads
	ChartBoost,

	// Analytics
	Flurry,
	MarlinMobile,

	// Other services
	Coin,
	Elvotor,
	TestFairy,
	TestFlight,
	UnityPerformance,
}
