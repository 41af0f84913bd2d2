/*
 * Analytics-style static calls that record nothing: each setup or logging method ignores its
 * arguments and writes the same fixed console line, and Dump returns a fixed string. No state is
 * kept, so calls need no order and null arguments are harmless.
 */
using System;
using Solmevio;

namespace Solmevio.WP
{
    public class FLurry
    {

        /// <summary>
        /// The returned text is constant and does not show whether Initialize has run.
        /// </summary>
        public static string Dump()
        {
            return "RenrenorFlurry Fake wrapper running.";
        }

        public static void Initialize(string sKey)
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

        public static void LogEvent(string sEventId)
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

        public static void LogEventWithParam(string sEventId, string sKey, string sValue)
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

        /// <summary>
        /// bTimed is never read, so no timed event starts and EndTimedEvent has nothing to close.
        /// </summary>
        public static void LogEventWithParams(string sEventId, bool bTimed, string[] sParams)
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

        public static void EndTimedEvent(string sEventId, string[] sParams)
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

        public static void LogError(string sErrorId, string sMessage)
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

        public static void SetUserProps(string sUserId, int iUserAge, string sUserGender)
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

        public static void Finish()
        {
            System.Console.WriteLine("Fake Flurry Lib");
        }

    }
}
