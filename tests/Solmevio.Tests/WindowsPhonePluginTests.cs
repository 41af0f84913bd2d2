/*
 * Checks that the Windows Phone plug-in fakes print a marker to the console, report ads as not
 * loaded and return empty device text.
 */
using System;
using System.IO;
using Solmevio.WP;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// What a caller of the Windows Phone plug-in fakes gets back.
	/// </summary>
	public class WindowsPhonePluginTests
	{
		[Fact]
		public void FakePluginsPrintReportNotLoadedAndGiveEmptyText()
		{
			// Console output is captured so the fakes' printed lines can be compared, and the
			// finally block restores it even if a call throws.
			TextWriter pOld = Console.Out;
			StringWriter pOut = new StringWriter();
			Console.SetOut(pOut);
			try
			{
				FLurry.Initialize("key");
				FLurry.LogEventWithParams("event", true, new string[] { "a", "b" });
			}
			finally
			{
				Console.SetOut(pOld);
			}
			// The two calls are expected to print one marker line each.
			Assert.Equal("Fake Flurry Lib" + Environment.NewLine + "Fake Flurry Lib" + Environment.NewLine, pOut.ToString());
			Assert.Equal("RenrenorFlurry Fake wrapper running.", FLurry.Dump());

			TalmeBexBanner pBanner = new TalmeBexBanner("key", RenrenorVerticalAlignment.Bottom, RenrenorAdFormats.SmartBanner);
			pBanner.LoadAd(new RenrenorAdRequest { ForceTesting = true });
			Assert.False(pBanner.IsLoaded());
			TalmeBexInterstitial pInterstitial = new TalmeBexInterstitial("key");
			pInterstitial.LoadAd();
			Assert.False(pInterstitial.IsLoaded());

			Assert.Equal("", ElriTec.GetDeviceInfo());
			Assert.Equal("", ElriTec.RequestInstalledApps());
		}
	}
}
