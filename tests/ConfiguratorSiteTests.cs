/*
 * Runs the configurator site as a separate process on a loopback port and drives it over HTTP. One
 * test runs a whole offline synchronization session through the OfflineServiceWse proxy, the other
 * invalidates caches through CacheInvalidator. Through IClassFixture the test class shares one
 * fixture, so the process starts once. Its temporary site folder holds the two files the session
 * lists, and Dispose removes both the process and the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.OfflineSync;
using Renlerio.MSCrm.Core.Web;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	/// <summary>
	/// Starts the configurator site stand-in on a free port of 127.0.0.1 for a site folder of its
	/// own, and stops it after the tests.
	/// </summary>
	public sealed class ConfiguratorSiteFixture : IDisposable
	{
		private readonly Process _site;

		public ConfiguratorSiteFixture()
		{
			// A new GUID in the folder name keeps separate runs from sharing a site folder.
			Folder = Path.Combine(Path.GetTempPath(), "configuratorsite" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Folder, "images"));
			File.WriteAllText(Path.Combine(Folder, "index.aspx"), "<html>offline</html>");
			// The binary content is later compared byte for byte with what RetrieveFile returns
			// after base64 decoding.
			File.WriteAllBytes(Path.Combine(Folder, "images", "logo.png"), new byte[] { 137, 80, 78, 71, 0, 255 });

			// Listening on port 0 makes the system choose a free port. The listener is stopped
			// straight away so that the site process can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			var start = new ProcessStartInfo("mono", "ConfiguratorSite.exe " + port + " " + Folder) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
			_site = Process.Start(start);
			// Reading one line waits for the process's first output before any test uses the
			// address; the text itself is ignored.
			_site.StandardOutput.ReadLine();
			Identifier = new CrmConfiguratorIdentifier("http://127.0.0.1:" + port);
		}

		public string Folder { get; }
		public CrmConfiguratorIdentifier Identifier { get; }

		public void Dispose()
		{
			// The process is killed and awaited before the folder is deleted, so it no longer
			// holds the folder's files.
			_site.Kill();
			_site.WaitForExit();
			Directory.Delete(Folder, true);
		}
	}

	public class ConfiguratorSiteTests : IClassFixture<ConfiguratorSiteFixture>
	{
		private readonly ConfiguratorSiteFixture _site;

		public ConfiguratorSiteTests(ConfiguratorSiteFixture site)
		{
			_site = site;
		}

		[Fact]
		public void OfflineSyncRunsAClientsWholeSession()
		{
			var init = new StringWriter();
			new XmlSerializer(typeof(OfflineServiceInitData)).Serialize(init, new OfflineServiceInitData { InitDateTime = DateTime.UtcNow, CrmOrganizationName = "contoso", MachineName = "laptop" });

			using (var service = OfflineServiceWse.CreateProxy(_site.Identifier.GetConfiguratorOfflineServicesUrl(), null))
			{
				Assert.Equal("Ready", service.GetOfflineSyncServiceState());
				Assert.Equal("9.0.1", service.GetOfflineSyncVersion());
				Assert.Equal("Contoso", service.GetProperty("CompanyName"));
				Assert.Null(service.GetProperty("Missing"));

				// InitializeSync takes the init data as serialized XML text, not as the object.
				var data = service.InitializeSync(init.ToString());
				Assert.True(data.SyncAllowed);
				Assert.Equal("EUR", data.GetSettings().Single(s => s.Name == "Currency").Value);
				// Files are looked up by their path relative to the site folder. index.aspx and
				// the logo are the two files counted next.
				var logo = data[Path.Combine("images", "logo.png")];
				Assert.Equal(2, data.GetFiles().Length);
				Assert.Equal(File.ReadAllBytes(Path.Combine(_site.Folder, "images", "logo.png")), Convert.FromBase64String(service.RetrieveFile(data.SessionToken, logo.FileId)));

				// The returned configuration is expected to carry the version, the organization
				// from the init data and the site's property names.
				var site = service.UpdateWebConfiguration(data.SessionToken, new ConfigExchange("<client/>", "<settings/>"));
				Assert.Contains("version=\"9.0.1\"", site.SiteConfiguration);
				Assert.Contains("organization=\"contoso\"", site.SiteConfiguration);
				Assert.Contains("name=\"CompanyName\"", site.SiteSettingsConfiguration);
				service.SubmitOfflineConfiguration(data.SessionToken, "quote.xml");
				service.KeepAlive();
				service.Done(data.SessionToken);

				// After Done the token is no longer known. Fetching a file with it faults with
				// that message, and ending a session that never existed faults as well.
				Assert.Contains("Unknown synchronization session", Assert.Throws<SoapException>(() => service.RetrieveFile(data.SessionToken, logo.FileId)).Message);
				Assert.Throws<SoapException>(() => service.Done(Guid.NewGuid()));
			}
			// A string that is not a URL is rejected when the proxy is created, before any call is
			// made.
			Assert.Throws<ArgumentException>(() => OfflineServiceWse.CreateProxy("not a url", null));
		}

		[Fact]
		public void CacheInvalidatorAsksTheSiteAndReportsItsRefusal()
		{
			CacheInvalidator.InvalidateCache(_site.Identifier, CacheInvalidatorToken.ConfigurableEntities);
			// The token's name is what the address carries, so each must name itself.
			Assert.Equal(Enum.GetNames(typeof(CacheInvalidatorToken)), Enum.GetValues(typeof(CacheInvalidatorToken)).Cast<CacheInvalidatorToken>().Select(t => t.ToString()));

			// 42 is not one of the enum's names, so its ToString is the number itself. The site is
			// expected to refuse the address with 400.
			var error = Assert.Throws<Exception>(() => CacheInvalidator.InvalidateCache(_site.Identifier, (CacheInvalidatorToken)42));
			Assert.Contains("(400) BadRequest", error.Message);
		}
	}
}
