/*
 * Names the ad formats that the TalmeBexBanner constructor accepts as its format argument.
 */
using Google.AdMob;

namespace Solmevio.WP
{
    public enum RenrenorAdFormats
    {
        Banner,
        SmartBanner
    }

    
}
