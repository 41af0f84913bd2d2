/// <summary>
/// The analytics services an IRenrenorAnalytics behaviour can be.
/// </summary>
public enum AvailableAnalytics
{
	Flurry,
	MarlinMobile,
}
