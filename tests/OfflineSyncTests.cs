/*
 * Checks the offline synchronization parts that work on a folder tree. These are the server and
 * client FileHeaderBrowser listings, SynchronizationData lookups and header removal, and XML round
 * trips of the exchanged types. Each test instance builds a fresh temporary tree in its
 * constructor and deletes it in Dispose, so tests never see each other's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Renlerio.Common.DataAccess;
using Renlerio.MSCrm.Core.OfflineSync;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class OfflineSyncTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "offlinesync" + Guid.NewGuid().ToString("N"));

		public OfflineSyncTests()
		{
			// The browser matches its special folders by Windows-style names; on this machine a
			// folder whose own name holds the backslashes reaches those branches.
			write("index.aspx", "<html/>");
			write("web.config", "<configuration/>");
			write("tool.exe", "MZ");
			write(Path.Combine("images", "logo.PNG"), "png");
			// The two rules files differ only in their database part, and that part decides which
			// one the server listing keeps.
			write(Path.Combine("renlerio\\site\\config", "rules_crmdb_main.xml"), "<rules/>");
			write(Path.Combine("renlerio\\site\\config", "rules_otherdb_main.xml"), "<rules/>");
			write(Path.Combine("renlerio\\site\\scripts", "crmdb_DependentLists.js"), "var a;");
			// hidden.gif sits under a deeper backslash-named folder and is expected to be left out
			// of the client listing.
			write(Path.Combine("app\\renlerio\\site\\images", "hidden.gif"), "gif");
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		private void write(string relativePath, string content)
		{
			var path = Path.Combine(_root, relativePath);
			// Creates any missing parent folders before the file is written.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
		}

		[Fact]
		public void ServerListingRenamesTheDatabaseFilesAndLeavesOutExcludedOnes()
		{
			// The server listing swaps this database name in file names. crmdb_DependentLists.js
			// becomes Renlerio_Offline_DependentLists.js, and rules_crmdb_main.xml becomes
			// rules_Renlerio_Offline_main.xml.
			DataContext.Current.DatabaseName = "crmdb";

			// The exclusion list names *.exe after a leading separator. With the same list plus a
			// trailing separator, the listing is expected to be the same size.
			var headers = FileHeaderBrowser.ServerBrowser(";*.exe", "Default", new List<Guid>()).GetFileHeaders(_root);

			// Ordinal order puts upper case before lower case, which is why the R name comes ahead
			// of index, logo and rules.
			Assert.Equal(new[] { "Renlerio_Offline_DependentLists.js", "index.aspx", "logo.PNG", "rules_Renlerio_Offline_main.xml" }, headers.Select(h => h.ClientFileName).OrderBy(n => n, StringComparer.Ordinal));
			var page = headers.Single(h => h.FileName == "index.aspx");
			Assert.Equal("text/html", page.FileType);
			Assert.Equal(string.Empty, page.TargetFolder);
			// "<html/>" is seven ASCII characters, which are written as seven bytes.
			Assert.Equal(7, page.FileSize);
			Assert.Equal("application/other", headers.Single(h => h.FileName == "logo.PNG").FileType);
			Assert.Equal(Path.Combine("images", "logo.PNG"), headers.Single(h => h.FileName == "logo.PNG").GetServerFilePath());
			Assert.Equal(page.FileId, page.FileId);
			Assert.Equal(headers.Length, FileHeaderBrowser.ServerBrowser(";*.exe;", "Default", new List<Guid>()).GetFileHeaders(_root).Length);
			// Listing from the root with a trailing separator must give the same relative paths,
			// so the root is cut off the same way in both cases.
			var fromRootWithSeparator = FileHeaderBrowser.ServerBrowser(";*.exe", "Default", new List<Guid>()).GetFileHeaders(_root + Path.DirectorySeparatorChar);
			Assert.Equal(headers.Select(h => h.GetServerFilePath()).OrderBy(n => n), fromRootWithSeparator.Select(h => h.GetServerFilePath()).OrderBy(n => n));
		}

		[Fact]
		public void ClientListingSkipsTheSiteFoldersAndExecutables()
		{
			var browser = FileHeaderBrowser.ClientBrowser();

			var headers = browser.GetFileHeaders(_root);

			Assert.Equal(FileHeaderBrowserMode.Client, browser.Mode);
			var names = headers.Select(h => h.FileName).ToList();
			Assert.Contains("index.aspx", names);
			Assert.Contains("logo.PNG", names);
			// The client listing is expected to leave out web.config, executables and files under
			// the site's special folders.
			Assert.DoesNotContain("web.config", names);
			Assert.DoesNotContain("tool.exe", names);
			Assert.DoesNotContain("hidden.gif", names);
			// A folder that does not exist gives an empty listing, not an exception.
			Assert.Empty(browser.GetFileHeaders(Path.Combine(_root, "missing")));
		}

		[Fact]
		public void SynchronizationDataRoundTripsThroughXmlAndHidesRemovedFiles()
		{
			var headers = FileHeaderBrowser.ClientBrowser().GetFileHeaders(_root);
			var data = new SynchronizationData(Guid.NewGuid(), headers, new[] { new ServerSetting("version", "9") }) { SyncAllowed = true };
			var serializer = new XmlSerializer(typeof(SynchronizationData));
			var text = new StringWriter();
			serializer.Serialize(text, data);

			var copy = (SynchronizationData)serializer.Deserialize(new StringReader(text.ToString()));
			// The lookup by path is expected to ignore case: IMAGES and logo.png find
			// images/logo.PNG.
			var logo = copy[Path.Combine("IMAGES", "logo.png")];

			Assert.Equal(data.SessionToken, copy.SessionToken);
			Assert.True(copy.SyncAllowed);
			Assert.Equal("9", copy.GetSettings().Single(s => s.Name == "version").Value);
			Assert.Same(logo, copy[logo.FileId]);
			// Removing a header hides it from the id lookup, GetFiles and GetFileList, but
			// FileCount still counts it.
			copy.RemoveHeader(logo);
			Assert.Null(copy[logo.FileId]);
			Assert.Equal(headers.Length, copy.FileCount);
			Assert.Equal(headers.Length - 1, copy.GetFiles().Length);
			Assert.DoesNotContain(logo.FileId, copy.GetFileList());
			Assert.Null(copy[5]);
			var kept = copy.GetFiles()[0];
			// A null slot in the header array is skipped by GetFiles, GetFileList and the id
			// lookup.
			var withEmptySlot = new SynchronizationData(Guid.NewGuid(), new[] { null, kept }, new ServerSetting[0]);
			Assert.Equal(new[] { kept }, withEmptySlot.GetFiles());
			Assert.Equal(new[] { kept.FileId }, withEmptySlot.GetFileList());
			Assert.Same(kept, withEmptySlot[kept.FileId]);
		}

		[Fact]
		public void ConfigExchangeAndInitDataTravelAsXml()
		{
			var config = new ConfigExchange("<site a='1'/>", "<settings/>");
			var serializer = new XmlSerializer(typeof(ConfigExchange));
			var text = new StringWriter();
			serializer.Serialize(text, config);
			var copy = (ConfigExchange)serializer.Deserialize(new StringReader(text.ToString()));

			// The site XML does not appear as raw markup in the serialized text, yet it comes back
			// unchanged.
			Assert.DoesNotContain("<site a", text.ToString());
			Assert.Equal("<site a='1'/>", copy.SiteConfiguration);
			Assert.Equal("<settings/>", copy.SiteSettingsConfiguration);

			var init = new OfflineServiceInitData { InitDateTime = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), CrmOrganizationName = "Contoso", MachineName = "laptop" };
			var initSerializer = new XmlSerializer(typeof(OfflineServiceInitData));
			var initText = new StringWriter();
			initSerializer.Serialize(initText, init);
			var initCopy = (OfflineServiceInitData)initSerializer.Deserialize(new StringReader(initText.ToString()));

			// The organization name is written as a crmOrganizationName element.
			Assert.Contains("<crmOrganizationName>Contoso</crmOrganizationName>", initText.ToString());
			// The read-back time is converted to UTC before the comparison, so only the instant
			// has to survive the round trip, not its kind.
			Assert.Equal(init.InitDateTime, initCopy.InitDateTime.ToUniversalTime());
			Assert.Equal("laptop", initCopy.MachineName);
		}
	}
}
