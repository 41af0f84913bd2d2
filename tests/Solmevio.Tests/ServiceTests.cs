/*
 * Tests for the config reader and the web service settings. Each test starts and ends with the
 * downloader's files cleared, so config data that one test sets does not reach the next.
 */
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// The game's service layer: its config and its store.
	/// </summary>
	public class ServiceTests : EngineTest
	{
		public ServiceTests()
		{
			GameDataDownloader.Clear();
		}

		public override void Dispose()
		{
			GameDataDownloader.Clear();
			base.Dispose();
		}

		[Fact]
		public void ConfigReaderReadsSectionsKeysStoreAndPublisherFromTheAppConfig()
		{
			// The file is asked for first. The loop then puts the XML into each AppConfig entry of
			// the dynamic file list.
			GameDataDownloader.GetInstance().GetFile(GameDataDownloader.FILES.AppConfig);
			foreach (DynamicFile pFile in GameDataDownloader.GetInstance().m_pDynamicFile)
				if (pFile.m_eFile == GameDataDownloader.FILES.AppConfig)
					pFile.SetData("<AppConfig><Config><AppName>Solmevio</AppName><Store>Samsung</Store><Publisher>Z2</Publisher></Config>"
						+ "<Flurry><appID> key-1 </appID></Flurry><Facebook><required>false</required></Facebook></AppConfig>");

			// The padded " key-1 " comes back trimmed. A missing key or a missing section gives an
			// empty string, not null.
			Assert.Equal("key-1", RenrenorConfigReader.GetValue("Flurry", "appID"));
			Assert.Equal(string.Empty, RenrenorConfigReader.GetValue("Flurry", "missing"));
			Assert.Equal(string.Empty, RenrenorConfigReader.GetValue("NoSection", "appID"));
			// Facebook's required entry is false, while Flurry has no required entry and still
			// counts as required.
			Assert.False(RenrenorConfigReader.IsRequired("Facebook"));
			Assert.True(RenrenorConfigReader.IsRequired("Flurry"));
			Assert.Equal(QuabeBex.AvailableStore.Samsung, RenrenorConfigReader.GetStore());
			Assert.Equal(Defs.Publisher_e.Z2, RenrenorConfigReader.GetPublisher());
		}

		[Fact]
		public void AWebServiceConfigWithoutAConnectionLimitSetsTheRestAndKeepsTheLimit()
		{
			WebServiceScript.Clear();
			WebServiceScript.SetWSEngine("BestHttp");
			try
			{
				// The JSON has no connection limit key, so the per-server limit must stay at 4
				// while the request timeout becomes 60 seconds.
				WebServiceScript.SetWSConfig("{\"ConnectTimeout\":20,\"RequestTimeout\":60,\"KeepAliveDefaultValue\":true,\"MaxConnectionIdleTime\":30}");
				Assert.Equal(System.TimeSpan.FromSeconds(60), BestHTTP.HTTPManager.RequestTimeout);
				Assert.Equal(4, BestHTTP.HTTPManager.MaxConnectionPerServer);
			}
			finally
			{
				// This runs in finally, so the BestHttp engine and its settings are cleared even
				// when an assertion fails.
				WebServiceScript.Clear();
			}
		}
	}
}
