/*
 * Two parameterless static methods, each returning an empty string on every call.
 */
namespace Solmevio.WP
{
    public class ElriTec
    {
        public static string GetDeviceInfo()
        {
            return "";
        }

        public static string RequestInstalledApps()
        {
            return "";
        }
    }
}
