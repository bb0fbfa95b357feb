/*
 * Sends requests through the proxy, each test against its own organization. It covers single
 * messages, batches that stop or go on after a fault, all-or-nothing transactions, WhoAmI with
 * roles, teams and settings, and saves through the Web API proxy. The request helper wraps a
 * Target parameter, and count reads how many records of an entity exist, which is how side effects
 * are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Renlerio.Common.Configurator;
using Renlerio.MPC.Common.Integration.MSCrm;
using Newtonsoft.Json;
using Xunit;
using static Renlerio.MSCrm.Core.Tests.Organizations;

namespace Renlerio.MSCrm.Core.Tests
{
	public class RequestTests
	{
		/// <summary>
		/// A new organization for each test instance, so account counts start at zero.
		/// </summary>
		private readonly CrmServiceProxy _proxy = Connect();

		private static CrmRequest request(string name, object target)
		{
			var request = new CrmRequest(name);
			request.Set("Target", target);
			return request;
		}

		/// <summary>
		/// An empty condition array retrieves every record of the entity.
		/// </summary>
		private int count(string entityName) => _proxy.RetrieveWhere(new CrmName(entityName), new Query.CrmConditionExpression[0]).Length;

		[Fact]
		public void ExecuteRunsCreateUpdateDeleteAndRefusesOtherMessages()
		{
			var account = Record("account", ("name", "A"));
			// Create returns the new id under "id"; Update reuses the same record with its changed
			// name.
			var id = _proxy.Execute(request("Create", account)).Get<Guid>("id");
			account.SetString("name", "B");
			_proxy.Execute(request("Update", account));

			Assert.Equal("B", _proxy.RetrieveEntity(account.Name, id).GetString("name"));
			// Delete takes an identifier as its target, not the record.
			Assert.IsType<CrmResponse>(_proxy.ExecuteNative(request("Delete", account.GetIdentifier())));
			Assert.Equal(0, count("account"));
			// Messages other than these are refused with CrmException.
			Assert.Throws<CrmException>(() => _proxy.Execute(new CrmRequest("RetrieveMultiple")));
		}

		[Fact]
		public void ExecuteMultipleStopsAtTheFirstFaultUnlessToldToGoOn()
		{
			// This id was never saved, so updating it faults.
			var missing = new CrmEntity(new CrmName("account"), Guid.NewGuid());
			var requests = new object[] { request("Create", Record("account", ("name", "1"))), request("Update", missing), request("Create", Record("account", ("name", "2"))) };

			// Without ContinueOnError the batch stops at the faulted second request. Responses
			// cover index 0 (success, since ReturnResponses is set) and index 1 (fault), and the
			// third create never runs, leaving one account.
			var stopped = _proxy.ExecuteMultiple(requests, new CrmExecuteMultipleSettings { ReturnResponses = true });
			var items = stopped.Get<List<CrmExecuteMultipleResponseItem>>("Responses");

			Assert.True(stopped.Get<bool>("IsFaulted"));
			Assert.Equal(new[] { 0, 1 }, items.Select(i => i.RequestIndex));
			Assert.Null(items[0].Fault);
			Assert.NotNull(items[1].Fault);
			Assert.Equal(1, count("account"));

			// With ContinueOnError but no ReturnResponses, only the fault at index 0 of the
			// shorter list is reported. The create after it still runs, making two accounts.
			var goneOn = _proxy.ExecuteMultiple(requests.Skip(1), new CrmExecuteMultipleSettings { ContinueOnError = true });
			Assert.Equal(new[] { 0 }, goneOn.Get<List<CrmExecuteMultipleResponseItem>>("Responses").Select(i => i.RequestIndex));
			Assert.Equal(2, count("account"));
		}

		[Fact]
		public void ExecuteTransactionUndoesEverythingOnAFailure()
		{
			var kept = Record("account", ("name", "kept"));
			_proxy.SaveEntity(kept);
			kept.SetString("name", "changed");

			// The delete at index 2 targets a missing id. The whole transaction fails with a
			// message naming that index, and the earlier update and create are undone.
			var error = Assert.Throws<CrmException>(() => _proxy.ExecuteTransaction(new object[] { request("Update", kept), request("Create", Record("account", ("name", "new"))), request("Delete", new CrmEntityIdentifier(kept.Name, Guid.NewGuid())) }));
			Assert.Contains("index 2", error.Message);
			Assert.Equal(1, count("account"));
			Assert.Equal("kept", _proxy.RetrieveEntity(kept.GetIdentifier()).GetString("name"));

			// With no failing request, both run, and a response comes back for each index.
			var done = _proxy.ExecuteTransaction(new object[] { request("Update", kept), request("Create", Record("account", ("name", "new"))) });
			Assert.Equal(new[] { 0, 1 }, done.Get<List<CrmExecuteTransactionResponseItem>>("Responses").Select(i => i.RequestIndex));
			Assert.Equal(2, count("account"));
		}

		[Fact]
		public void WhoAmIReadsTheUserRolesTeamsAndSettings()
		{
			// WhoAmI without flags leaves out roles and login.
			var me = _proxy.Helper.WhoAmI();
			var salesRole = _proxy.SaveEntity(Record("role", ("name", "Salesperson")));
			var team = _proxy.SaveEntity(Record("team", ("name", "North")));
			var settings = new CrmEntity(new CrmName("usersettings"), me.UserId);
			settings.SetInt("localeid", 1031);
			settings.SetInt("uilanguageid", 1033);
			_proxy.SaveEntity(new CrmEntity(settings.Name));
			_proxy.Execute(request("Create", settings));
			// Links the user to the new role and team by relationship name, which is what the full
			// WhoAmI later reads.
			foreach (var (relationship, related) in new[] { ("systemuserroles_association", new CrmEntityIdentifier(CrmName.role, salesRole)), ("teammembership_association", new CrmEntityIdentifier(new CrmName("team"), team)) })
			{
				var associate = request("Associate", new CrmEntityIdentifier(new CrmName("systemuser"), me.UserId));
				associate.Set("Relationship", relationship);
				associate.Set("RelatedEntities", new[] { related });
				_proxy.Execute(associate);
			}

			// All flags load roles, teams and user settings. HasRole takes a name or an id, and
			// HasTeam matches "north" to "North".
			var full = _proxy.Helper.WhoAmI(me.UserId, CrmWhoAmIFlags.BasicInformation | CrmWhoAmIFlags.IncludeRoles | CrmWhoAmIFlags.IncludeTeams | CrmWhoAmIFlags.IncludeUserSettings);
			// The login lookup matches "contoso\ADMIN" to the admin user regardless of case.
			var byName = _proxy.Helper.WhoAmI("contoso\\ADMIN", CrmWhoAmIFlags.Simple);

			Assert.False(me.HasRoleInformation);
			Assert.Equal(CrmAccessMode.ReadWrite, me.AccessMode);
			Assert.Equal("businessunit", me.BusinessUnit.LogicalName.Value);
			Assert.Null(me.UserLogin);
			Assert.Equal("CONTOSO\\admin", full.FullName);
			Assert.True(full.HasRole("System Administrator"));
			Assert.True(full.HasRole(salesRole));
			Assert.True(full.HasTeam("north"));
			// The two ids stored in usersettings come back as the formatting and language cultures
			// asserted here.
			Assert.Equal("de-DE", full.UserSettings.FormattingCulture.Name);
			Assert.Equal("en-US", full.UserSettings.LanguageCulture.Name);
			Assert.Equal(me.UserId, byName.UserId);
			// An unknown login throws CrmException.
			Assert.Throws<CrmException>(() => _proxy.Helper.WhoAmI("CONTOSO\\nobody"));
		}

		[Fact]
		public void LicenceServerRefuses()
		{
			Assert.Throws<CrmException>(() => _proxy.Helper.GetLicense());
		}

		[Fact]
		public void WebApiProxySavesTheJsonBodyOfTheRecord()
		{
			var opportunity = Record("opportunity", ("name", "Deal"));
			_proxy.SaveEntity(opportunity);
			// The server knows its option sets from the records it holds.
			_proxy.SaveEntity(Record("opportunityproduct", ("producttypecode", new CrmNamedValue(1))));
			var line = Record("opportunityproduct", ("quantity", 3), ("priceperunit", 2.5m));
			line.SetPicklist("producttypecode", new CrmNamedValue(2));
			line.SetLookup("opportunityid", opportunity.GetIdentifier());
			line.SetDateTime("scheduledon", new DateTime(2026, 5, 1, 8, 0, 0, DateTimeKind.Utc));
			var webApi = _proxy.ActualProxy.WebApiProxy;

			// The outer proxy refuses OAuth tokens; the Web API proxy takes one.
			Assert.Throws<NotSupportedException>(() => _proxy.ApplyOAuthHeaderToken("token"));
			webApi.ApplyOAuthHeaderToken("token");
			// Save returns the new id and also writes it into the record.
			var id = webApi.Save(line);
			var saved = _proxy.RetrieveEntity(new CrmName("opportunityproduct"), id);

			Assert.Equal(id, line.Id);
			Assert.Equal(opportunity.GetIdentifier(), saved.GetLookup("opportunityid"));
			Assert.Equal(3, saved.GetInt("quantity"));
			Assert.Equal(2.5m, saved.GetDecimal("priceperunit"));
			Assert.Equal(new DateTime(2026, 5, 1, 8, 0, 0, DateTimeKind.Utc), saved.GetDateTime("scheduledon"));

			// An update sending only the changed picklist.
			var update = new CrmEntity(line.Name, id);
			update.SetPicklist("producttypecode", new CrmNamedValue(4));
			webApi.Save(update);
			Assert.Equal(4, _proxy.RetrieveEntity(line.GetIdentifier()).GetPicklist("producttypecode").Value);
		}

		[Fact]
		public void WebApiProxySavesReferencesToCommonEntitiesAndClearedLookups()
		{
			var account = Record("account", ("name", "A"));
			_proxy.SaveEntity(account);
			var deal = Record("opportunity", ("name", "Deal"), ("parentaccountid", account.GetIdentifier()));
			_proxy.SaveEntity(deal);

			// The retrieved read-only record is made writable with the version's type converter
			// before the Web API save.
			var copy = _proxy.RetrieveEntity(deal.GetIdentifier()).MakeWritable(CrmEntity.GetPropTypeConverterFn(MSCrmVersion.Crm2016));
			copy.SetCustomer("customerid", account.GetIdentifier());
			copy.SetLookup("parentaccountid", null);
			_proxy.ActualProxy.WebApiProxy.Save(copy);
			var saved = _proxy.RetrieveEntity(deal.GetIdentifier());

			Assert.Equal(account.GetIdentifier(), saved.GetLookup("customerid"));
			// The cleared lookup is saved as empty, while the owner stays the calling user.
			Assert.False(saved.GetLookup("parentaccountid").HasId);
			Assert.Equal(_proxy.UserId, saved.GetLookup("ownerid").Id);
		}
	}
}
