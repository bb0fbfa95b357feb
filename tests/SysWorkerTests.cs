/*
 * Runs the system worker against a live organization obtained through Connect. The tests cover
 * resolving security roles and associating users with them, creating annotations from text, files
 * and bytes, loading and committing settings, and storing, reading and deleting configuration XML
 * attached to a record. Each test creates its own records through the proxy, then reads them back
 * with RetrieveEntity or RetrieveWhere to check what was stored.
 */
using System;
using System.IO;
using System.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;
using Renlerio.MSCrm.Core.Sys;
using Xunit;
using static Renlerio.MSCrm.Core.Tests.Organizations;

namespace Renlerio.MSCrm.Core.Tests
{
	public class SysWorkerTests
	{
		/// <summary>
		/// xUnit creates a fresh class instance for each test method, so each test gets a newly
		/// connected proxy.
		/// </summary>
		private readonly CrmServiceProxy _proxy = Connect();

		[Fact]
		public void SecurityRolesResolveWithinTheBusinessUnitAndAreAssociated()
		{
			var me = _proxy.Helper.WhoAmI();
			var role = Record("role", ("name", "Salesperson"), ("businessunitid", me.BusinessUnit));
			_proxy.SaveEntity(role);
			// A role with the same name in a different business unit must not affect resolution
			// within the caller's unit.
			_proxy.SaveEntity(Record("role", ("name", "Salesperson"), ("businessunitid", new CrmEntityIdentifier(new CrmName("businessunit"), Guid.NewGuid()))));

			Assert.Equal(role.Id, _proxy.Sys.ResolveSecurityRoleId(me.BusinessUnit.Id, "Salesperson"));
			// Association and disassociation accept either a bare user id or the whole WhoAmI
			// result, and the test alternates between them.
			_proxy.Sys.AssociateUserWithSecurityRole(me.UserId, "Salesperson");
			// Roles are requested with IncludeRoles so that HasRole has role data to check.
			Assert.True(_proxy.Helper.WhoAmI(me.UserId, CrmWhoAmIFlags.IncludeRoles).HasRole(role.Id));
			_proxy.Sys.DisassociateUserFromSecurityRole(me, "Salesperson");
			Assert.False(_proxy.Helper.WhoAmI(me.UserId, CrmWhoAmIFlags.IncludeRoles).HasRole(role.Id));
			_proxy.Sys.AssociateUserWithSecurityRole(me, "Salesperson");
			Assert.True(_proxy.Helper.WhoAmI(me.UserId, CrmWhoAmIFlags.IncludeRoles).HasRole(role.Id));

			Assert.Contains("Unable to resolve", Assert.Throws<ArgumentException>(() => _proxy.Sys.ResolveSecurityRoleId(me.BusinessUnit.Id, "Auditor")).Message);
			// A second role with this name in the same business unit makes the name ambiguous, so
			// the call below fails with a message about multiple matches.
			_proxy.SaveEntity(Record("role", ("name", "Salesperson"), ("businessunitid", me.BusinessUnit)));
			Assert.Contains("multiple", Assert.Throws<ArgumentException>(() => _proxy.Sys.DisassociateUserFromSecurityRole(me.UserId, "Salesperson")).Message);
			// An empty role name is rejected.
			Assert.Throws<ArgumentException>(() => _proxy.Sys.AssociateUserWithSecurityRole(me, ""));
		}

		[Fact]
		public void AnnotationsCarryTextFilesAndBytes()
		{
			var account = Record("account", ("name", "A"));
			_proxy.SaveEntity(account);
			// The .pdf extension lets the stored mime type be checked.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
			File.WriteAllText(path, "%PDF");
			try
			{
				// Four variants are used: text only, text plus a file path, text plus a file name
				// and bytes, and CreateAnnotation with zero bytes.
				var plain = _proxy.Sys.SaveAnnotation(account.GetIdentifier(), "Call", "Called back");
				var file = _proxy.Sys.SaveAnnotation(account.GetIdentifier(), "Offer", "Attached", path);
				var bytes = _proxy.Sys.SaveAnnotation(account.GetIdentifier(), "Logo", "Image", "logo.png", new byte[] { 1, 2, 3 });
				var empty = _proxy.Sys.CreateAnnotation(account.GetIdentifier(), "Empty", "None", "empty.txt", new byte[0]);

				Assert.Equal("Called back", _proxy.RetrieveEntity(CrmName.annotation, plain).GetString("notetext"));
				// A text-only note carries no filename attribute.
				Assert.False(_proxy.RetrieveEntity(CrmName.annotation, plain).ContainsProperty("filename"));
				var saved = _proxy.RetrieveEntity(CrmName.annotation, file);
				Assert.Equal(Path.GetFileName(path), saved.GetString("filename"));
				Assert.Equal("application/pdf", saved.GetString("mimetype"));
				// The file content is stored Base64-encoded in documentbody, so decoding it
				// returns the original text.
				Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(saved.GetString("documentbody"))));
				Assert.Equal("image/png", _proxy.RetrieveEntity(CrmName.annotation, bytes).GetString("mimetype"));
				Assert.Equal(account.GetIdentifier(), _proxy.RetrieveEntity(CrmName.annotation, bytes).GetLookup("objectid"));
				// CreateAnnotation returns the entity itself, and with an empty byte array no
				// documentbody is set on it.
				Assert.False(empty.ContainsProperty("documentbody"));
			}
			finally
			{
				// Removes the temporary file even when an assertion fails.
				File.Delete(path);
			}
		}

		[Fact]
		public void SettingsAreLoadedCommittedAndRetrieved()
		{
			var settings = _proxy.Sys.LoadSettings();
			// The two indexer assignments plus the quote flag are the three settings that the
			// first commit reports as created.
			settings["exp.cpq.pageSize"] = "25";
			settings["exp.cpq.theme"] = "blue";
			settings.SetEntityConfigurableFlag(new CrmName("quote"));
			_proxy.Sys.CommitSettings(settings, out var created);

			var loaded = _proxy.Sys.LoadSettings();
			Assert.Equal(3, created);
			Assert.True(loaded.IsEntityConfigurable(new CrmName("quote")));
			// After a reload, every setting comes back clean.
			Assert.All(loaded.EnumSettings(), s => Assert.False(s.IsDirty));
			// RetrieveSetting converts the stored text to the default's type, so "25" becomes 25;
			// a missing key returns the default, 10.
			Assert.Equal(25, _proxy.Sys.RetrieveSetting("exp.cpq.pageSize", 10));
			Assert.Equal(10, _proxy.Sys.RetrieveSetting("exp.cpq.missing", 10));

			loaded["exp.cpq.theme"] = "green";
			loaded.TryGetSetting("exp.cpq.pageSize", out var pageSize);
			// One change plus one deletion make the second commit report 2, and the deleted key is
			// also removed from the in-memory collection.
			pageSize.IsMarkedForDeletion = true;
			_proxy.Sys.CommitSettings(loaded, out var changed);

			Assert.Equal(2, changed);
			Assert.False(loaded.Contains("exp.cpq.pageSize"));
			Assert.Equal("green", _proxy.Sys.RetrieveSetting("exp.cpq.theme", ""));
			// Two records remain: the theme and the quote flag.
			Assert.Equal(2, _proxy.RetrieveWhere(CrmName.exp_setting, new CrmConditionExpression[0]).Length);
		}

		[Fact]
		public void ConfigurationsAreSavedReadAndDeleted()
		{
			var quote = Record("quote", ("name", "Q"));
			_proxy.SaveEntity(quote);
			// The data element's attributes and children are what GetConfigurationEx and
			// GetConfigurationHeader return as the header.
			var configuration = "<configuration><data model='chair' version='3'><price>120</price></data><items><item id='1' /></items></configuration>";

			Assert.Null(_proxy.Sys.GetConfiguration(quote));
			_proxy.Sys.SaveConfiguration(quote, configuration);
			var stored = _proxy.RetrieveWhere(new CrmName("exp_configuration"), new CrmConditionExpression[0]).Single();
			// The stored exp_config text differs from the input, yet the worker returns the
			// original, so it transforms the text on save and reverses that on read.
			Assert.NotEqual(configuration, stored.GetString("exp_config"));
			Assert.Equal(configuration, _proxy.Sys.GetConfiguration(quote.GetIdentifier()));

			// Saving again for the same record replaces the stored configuration rather than
			// adding another, as the single-record check below confirms.
			_proxy.Sys.SaveConfiguration(quote.Name, quote.Id, configuration.Replace("chair", "desk"), false);
			var text = _proxy.Sys.GetConfigurationEx(quote, out var header);
			Assert.Contains("desk", text);
			Assert.Equal("desk", header.Attributes.Single(a => a.Name == "model").Value);
			Assert.Equal("120", _proxy.Sys.GetConfigurationHeader(quote).Elements.Single().InnerText);
			Assert.Single(_proxy.RetrieveWhere(new CrmName("exp_configuration"), new CrmConditionExpression[0]));

			_proxy.Sys.DeleteConfiguration(quote);
			// The second delete does not throw when nothing is left to delete.
			_proxy.Sys.DeleteConfiguration(quote);
			Assert.Null(_proxy.Sys.GetConfigurationHeader(quote.GetIdentifier()));
			// An empty record id is rejected.
			Assert.Throws<ArgumentException>(() => _proxy.Sys.SaveConfiguration(new CrmName("quote"), Guid.Empty, configuration));
		}
	}
}
