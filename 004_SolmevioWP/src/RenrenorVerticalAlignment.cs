/*
 * Names the vertical placements that the TalmeBexBanner constructor accepts as its alignment
 * argument.
 */
using Google.AdMob;

namespace Solmevio.WP
{
    public enum RenrenorVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }
}
