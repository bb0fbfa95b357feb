/*
 * Exercises CrmEntityDataEngine against organizations from Connect while varying the CRM version,
 * batch size, retry and concurrency limits, and API preference. These settings are static on
 * MSCrmSettings, so Dispose resets them after each test; xUnit creates and disposes one instance
 * per test. Creates, updates and deletes go in as three separate arrays. A failure is provoked by
 * updating an account with a fresh id that was never saved.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.MSCrm.Configuration;
using Renlerio.MSCrm.Core.Query;
using Xunit;
using static Renlerio.MSCrm.Core.Tests.Organizations;

namespace Renlerio.MSCrm.Core.Tests
{
	public class DataEngineTests : IDisposable
	{
		private static readonly CrmName account = new CrmName("account");

		public void Dispose()
		{
			MSCrmSettings.SdkSettings.RetryLimit = 0;
			MSCrmSettings.SdkSettings.ConcurrencyLimit = 0;
			MSCrmSettings.CrmVersion = MSCrmVersion.Unknown;
			MSCrmSettings.ApiPreference = ApiPreference.Soap;
		}

		private static CrmEntity[] records(CrmServiceProxy proxy, CrmName name) => proxy.RetrieveWhere(name, new CrmConditionExpression[0]);

		/// <summary>
		/// Builds one unsaved account record per name.
		/// </summary>
		private static CrmEntity[] accounts(params string[] names) => names.Select(n => Record("account", ("name", n))).ToArray();

		[Fact]
		public void BatchesResendFromTheFaultAndStopThere()
		{
			MSCrmSettings.SdkSettings.RetryLimit = 1;
			var proxy = Connect(MSCrmVersion.Version40);
			var old = Record("account", ("name", "old"));
			proxy.SaveEntity(old);
			var parameters = new CrmSaveParameters { Proxy = proxy };

			// Batch size 3 holds the create, the failing update and the delete of old. The batch
			// is expected to fail only in part and to leave no account at all, so old is gone and
			// new was not kept.
			var failed = CrmEntityDataEngine.SaveMultiple(parameters, 3, accounts("new"), new[] { new CrmEntity(account, Guid.NewGuid()) }, new[] { old });

			Assert.False(failed.Success);
			Assert.True(failed.PartialSuccess);
			Assert.Empty(records(proxy, account));

			// With batch size 2 the three creates go as batches of two and one, and all three are
			// expected to be saved.
			var saved = CrmEntityDataEngine.SaveMultiple(parameters, 2, accounts("a", "b", "c"), null, null);
			Assert.True(saved.Success);
			Assert.Equal(3, records(proxy, account).Length);
		}

		[Fact]
		public void TransactionBatchesSaveAllOrNothing()
		{
			var proxy = Connect(MSCrmVersion.Version60);
			var parameters = new CrmSaveParameters { Proxy = proxy };

			// With Version60 a failure is expected to roll back the whole batch of five. Neither a
			// nor b from this call remains, so the two accounts counted come from the second call.
			var failed = CrmEntityDataEngine.SaveMultiple(parameters, 5, accounts("a", "b"), new[] { new CrmEntity(account, Guid.NewGuid()) }, null);
			var saved = CrmEntityDataEngine.SaveMultiple(parameters, 5, accounts("a", "b"), null, null);

			Assert.False(failed.Success);
			Assert.False(failed.PartialSuccess);
			Assert.True(saved.Success);
			Assert.Equal(2, records(proxy, account).Length);
		}

		[Fact]
		public void OneAtATimeStopsAtTheFirstFailure()
		{
			var proxy = Connect();
			var parameters = new CrmSaveParameters { Proxy = proxy };

			var saved = CrmEntityDataEngine.SaveMultiple(parameters, 1, accounts("a", "b"), null, null);
			// Batch size 0 is passed here. Because of the failing update, c is expected not to be
			// saved, which leaves only a and b.
			var failed = CrmEntityDataEngine.SaveMultiple(parameters, 0, accounts("c"), new[] { new CrmEntity(account, Guid.NewGuid()) }, null);

			Assert.True(saved.Success);
			Assert.False(failed.Success);
			Assert.False(failed.PartialSuccess);
			Assert.Equal(2, records(proxy, account).Length);
			// With nothing to save, the call counts as a success even without a proxy.
			Assert.True(CrmEntityDataEngine.SaveMultiple(new CrmSaveParameters(), 1, null, null, null).Success);
			// PartialSuccess is expected because the delete of an existing account can go through
			// while the update fails.
			var afterDelete = CrmEntityDataEngine.SaveMultiple(parameters, 1, null, new[] { new CrmEntity(account, Guid.NewGuid()) }, new[] { records(proxy, account)[0] });
			Assert.False(afterDelete.Success);
			Assert.True(afterDelete.PartialSuccess);
		}

		[Fact]
		public void ConcurrentSavesReportAFailureAmongThem()
		{
			MSCrmSettings.SdkSettings.ConcurrencyLimit = 4;
			var proxy = Connect();
			var parameters = new CrmSaveParameters { Proxy = proxy };

			var saved = CrmEntityDataEngine.SaveMultiple(parameters, 1, accounts("a", "b", "c", "d"), null, null);
			var existing = records(proxy, account);
			// Only existing[0] and existing[1] can be deleted, so at least two of the four
			// accounts remain, whatever order the concurrent deletes run in.
			var failed = CrmEntityDataEngine.SaveMultiple(parameters, 1, null, null, new[] { existing[0], new CrmEntity(account, Guid.NewGuid()), existing[1] });

			Assert.True(saved.Success);
			Assert.Equal(4, existing.Length);
			Assert.False(failed.Success);
			Assert.True(records(proxy, account).Length >= 2);
		}

		[Fact]
		public void WebApiSavesWhenPreferred()
		{
			MSCrmSettings.CrmVersion = MSCrmVersion.Crm2016;
			MSCrmSettings.ApiPreference = ApiPreference.WebApi;
			var proxy = Connect();
			var notes = new[] { Record("annotation", ("subject", "one")), Record("annotation", ("subject", "two")) };

			var result = CrmEntityDataEngine.SaveMultiple(new CrmSaveParameters { Proxy = proxy }, 1, notes, null, null);

			Assert.True(result.Success);
			Assert.Equal(new[] { "one", "two" }, records(proxy, CrmName.annotation).Select(n => n.GetString("subject")).OrderBy(s => s));
			// After the Web API save no note reports itself as new, so the entities passed in are
			// updated in place.
			Assert.All(notes, n => Assert.False(n.IsNew));
		}

		[Fact]
		public void DuplicateDetailsAreDeletedKeepingOne()
		{
			var proxy = Connect();
			var quote = Record("quote", ("name", "Q"));
			proxy.SaveEntity(quote);
			var details = new[] { "r1", "r1", "r1", "r2" }.Select(recordId => Record("quotedetail", ("exp_recordid", recordId), ("exp_linenumber", 1), ("quoteid", quote.GetIdentifier()))).ToArray();
			foreach (var detail in details)
				proxy.SaveEntity(detail);
			// Resaving details[0] after a short pause makes it the most recently saved of the
			// three r1 lines, and it is the one expected to survive.
			Thread.Sleep(20);
			proxy.SaveEntity(details[0]);

			Assert.True(CrmEntityDataEngine.DeleteDuplicateDetails(new CrmSaveParameters { Proxy = proxy }, 1, new CrmName("quotedetail"), "quoteid", quote.GetIdentifier(), 1));
			// Ordering by a boolean puts details[0] (false) ahead of details[3] (true), so the
			// comparison does not depend on storage order.
			Assert.Equal(new[] { details[0].Id, details[3].Id }, records(proxy, new CrmName("quotedetail")).Select(d => d.Id).OrderBy(id => id == details[3].Id));
		}

		[Fact]
		public void SingleSavesReportTheirOutcome()
		{
			var proxy = Connect();
			var parameters = new CrmSaveParameters { Proxy = proxy };
			var readOnly = CrmEntity.CreateReadOnly(account, Guid.NewGuid(), new CrmProperty[0]);

			Assert.True(CrmEntityDataEngine.SaveEntity(parameters, Record("account", ("name", "a")), CrmOperationType.Create).Success);
			Assert.True(CrmEntityDataEngine.SaveEntityAsync(parameters, Record("account", ("name", "b")), CrmOperationType.Create, CancellationToken.None).Result.Success);
			// Saving a read-only entity is expected to fail and to set DuplicateDetectionNeeded.
			var failed = CrmEntityDataEngine.SaveEntity(parameters, readOnly, CrmOperationType.Create);
			// A token that is already cancelled makes the save fail without adding c. Together
			// with the failed read-only saves, this leaves two accounts at the end.
			var cancelled = CrmEntityDataEngine.SaveEntityAsync(parameters, Record("account", ("name", "c")), CrmOperationType.Create, new CancellationToken(true)).Result;

			Assert.False(failed.Success);
			Assert.True(failed.DuplicateDetectionNeeded);
			Assert.False(cancelled.Success);
			Assert.False(CrmEntityDataEngine.SaveEntityAsync(parameters, readOnly, CrmOperationType.Delete, CancellationToken.None).Result.Success);
			Assert.Equal(2, records(proxy, account).Length);
		}

		[Fact]
		public void PriceIsRecalculatedFromTheLines()
		{
			var proxy = Connect();
			var opportunity = Record("opportunity", ("name", "Deal"));
			proxy.SaveEntity(opportunity);
			proxy.SaveEntity(Record("opportunityproduct", ("opportunityid", opportunity.GetIdentifier()), ("priceperunit", 2.5m), ("quantity", 4)));
			proxy.SaveEntity(Record("opportunityproduct", ("opportunityid", opportunity.GetIdentifier()), ("priceperunit", 10m), ("quantity", 1)));

			CrmEntityDataEngine.RecalculatePrice(new CrmSaveParameters { Proxy = proxy }, opportunity);

			var watch = Stopwatch.StartNew();
			decimal? total;
			// Polls every 20 ms for up to 5 seconds until the total appears. The lines give 2.5 ×
			// 4 + 10 × 1 = 20.
			while ((total = proxy.RetrieveEntity(opportunity.GetIdentifier()).GetMoney("totalamount")) == null && watch.ElapsedMilliseconds < 5000)
				Thread.Sleep(20);
			Assert.Equal(20m, total);
		}
	}
}
