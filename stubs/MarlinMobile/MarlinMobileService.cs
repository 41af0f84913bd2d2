// Stand-in for the MarlinMobile analytics SDK's service object (`Segment.Intelligence.Services`),
// which the game only holds a field of.
namespace Segment.Intelligence.Services
{
	public class MarlinMobileService
	{
	}
}
