/*
 * Tests the quote configurable entity against organizations reached through Connect and Record. An
 * example program, built into this folder, runs as a child process and must print the loaded
 * definitions. Access levels must follow the quote's status code and its price list lookup.
 * Duplicate quote detail lines must be deleted through the overload that takes the configurable
 * entity. Every record is saved through the proxy before the assertions read it back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Renlerio.Common.Security;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.ConfigurableEntities;
using Renlerio.MSCrm.Core.Query;
using Xunit;
using static Renlerio.MSCrm.Core.Tests.Organizations;

namespace Renlerio.MSCrm.Core.Tests
{
	public class ConfigurableEntityTests
	{
		[Fact]
		public void ProgramFindsTheDefinitionsBesideIt()
		{
			// Under the test host there is no entry assembly, so the example program does the
			// loading from this folder, where its build put it beside the definitions.
			var start = new ProcessStartInfo("mono", "Quickstart.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
			using (var program = Process.Start(start))
			{
				// The output is read to its end before WaitForExit, so a full output pipe cannot
				// hold the child back from exiting.
				var output = program.StandardOutput.ReadToEnd();
				program.WaitForExit();

				Assert.Equal(0, program.ExitCode);
				// The child must print the children, link field, priority and icon size of the
				// quote definition it loaded, and must report invoice as not configurable.
				Assert.Contains("Configurable entity: quote (children: quotedetail by quoteid, priority 0, icon 16x16)", output);
				Assert.Contains("Invoice configurable: False", output);
				Assert.Contains("Reloaded: quote (children: quotedetail by quoteid", output);
			}
		}

		[Fact]
		public void AccessFollowsTheStatusAndThePriceList()
		{
			var proxy = Connect();
			var quote = new QuoteEntity(MSCrmVersion.Crm2016);
			var priceList = new CrmEntityIdentifier(new CrmName("pricelevel"), proxy.SaveEntity(Record("pricelevel", ("name", "Retail"))));
			// Turns a saved record into the loader that GetAccessLevel calls with the columns it
			// wants. Each call reads the record back through the proxy, not from the copy held
			// here.
			Func<CrmEntity, Func<System.Collections.Generic.IEnumerable<string>, CrmEntity>> retrieve = record => columns => proxy.RetrieveEntity(record.GetIdentifier(), columns);
			// Status 1 with a price list is expected to give full control. Status 3 is expected to
			// be read-only. Status 1 without a price list is expected to be refused for the
			// missing price list.
			var draft = Record("quote", ("statuscode", new CrmNamedValue(1)), ("pricelevelid", priceList));
			var closed = Record("quote", ("statuscode", new CrmNamedValue(3)), ("pricelevelid", priceList));
			var unpriced = Record("quote", ("statuscode", new CrmNamedValue(1)));
			foreach (var record in new[] { draft, closed, unpriced })
				proxy.SaveEntity(record);

			// The out value is the record as the loader returned it, which lets the test confirm
			// the price list lookup was among the columns read.
			Assert.Same(UserAccess.FullControl, quote.GetAccessLevel(retrieve(draft), out var loaded));
			Assert.Equal(priceList, loaded.GetLookup("pricelevelid"));
			Assert.Equal(":CRM_ACCESSRULE_RO", quote.GetAccessLevel(retrieve(closed), out _).Reason);
			Assert.Equal(":CRM_NOPRICELIST", quote.GetAccessLevel(retrieve(unpriced), out _).Reason);
			// Once 3 is among the editable status values, the closed quote is expected to get
			// read-write access.
			quote.EditableStatusValues = new[] { 1, 3 };
			Assert.Equal(AccessLevel.CreateReadReadWrite, quote.GetAccessLevel(retrieve(closed), out _).Level);

			Assert.Equal("quoteid", quote.ChildLinkFieldName);
			Assert.True(quote.SupportsChildren);
			Assert.Equal(16, quote.ChildImage16x16.Width);
			Assert.Equal(new[] { "quotenumber" }, quote.GetFieldsExcludedFromCopy());
			Assert.Empty(quote.GetChildFieldsExcludedFromCopy());
			Assert.Equal(draft.Id, quote.GetParentEntity(proxy, draft.GetIdentifier()).Id);
		}

		[Fact]
		public void DuplicateDetailLinesOfTheQuoteAreDeleted()
		{
			var proxy = Connect();
			var quote = Record("quote", ("name", "Q"));
			proxy.SaveEntity(quote);
			// Lines are keyed by record id and line number. The two a:1 lines are duplicates,
			// while a:2 and b:1 each differ from them in one part, so exactly one line should go.
			foreach (var (recordId, line) in new[] { ("a", 1), ("a", 1), ("b", 1), ("a", 2) })
				proxy.SaveEntity(Record("quotedetail", ("exp_recordid", recordId), ("exp_linenumber", line), ("quoteid", quote.GetIdentifier())));

			// Passes the QuoteEntity itself with batch size 10, whereas DataEngineTests passes the
			// detail entity name and link field directly.
			Assert.True(CrmEntityDataEngine.DeleteDuplicateDetails(new CrmSaveParameters { Proxy = proxy }, 10, new QuoteEntity(MSCrmVersion.Crm2016), quote.GetIdentifier(), 1));
			var left = proxy.RetrieveWhere(new CrmName("quotedetail"), new CrmConditionExpression[0]);
			Assert.Equal(new[] { "a:1", "a:2", "b:1" }, left.Select(d => d.GetString("exp_recordid") + ":" + d.GetInt("exp_linenumber")).OrderBy(s => s));
		}
	}
}
