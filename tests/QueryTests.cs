/*
 * Runs queries against a seeded organization and checks the rows that come back. xUnit builds a
 * new instance for each test, so each test gets its own organization and seed data. The query
 * forms covered are query expressions with filters, links, orders, paging and distinct; conditions
 * compared by stored type; SimpleQuery; and FetchXML with aggregates. Every expected count and
 * name below follows from the data the constructor saves.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.Query;
using Renlerio.MSCrm.Core.Query;
using Xunit;
using static Renlerio.MSCrm.Core.Tests.Organizations;

namespace Renlerio.MSCrm.Core.Tests
{
	public class QueryTests
	{
		private readonly CrmServiceProxy _proxy = Connect();
		private readonly CrmEntity _north;
		private readonly CrmEntity _south;

		/// <summary>
		/// Seeds North (50 employees), South (5) and West (no employee count). It also saves three
		/// opportunities: 10 and 30 for North and 7 for South, named "Deal 10", "Deal 30" and "Deal
		/// 7".
		/// </summary>
		public QueryTests()
		{
			_north = Record("account", ("name", "North Ltd"), ("numberofemployees", 50));
			_south = Record("account", ("name", "South Inc"), ("numberofemployees", 5));
			_proxy.SaveEntity(_north);
			_proxy.SaveEntity(_south);
			_proxy.SaveEntity(Record("account", ("name", "West Co")));
			foreach (var (account, amount) in new[] { (_north, 10m), (_north, 30m), (_south, 7m) })
				_proxy.SaveEntity(Record("opportunity", ("name", "Deal " + amount), ("estimatedvalue", amount), ("parentaccountid", account.GetIdentifier())));
		}

		/// <summary>
		/// Reads the name attribute of each result in result order.
		/// </summary>
		private string[] names(CrmEntity[] records) => records.Select(r => r.GetString("name")).ToArray();

		[Fact]
		public void QueryExpressionsFilterLinkOrderAndPage()
		{
			var query = new CrmQueryExpression(new CrmName("account"), "name");
			// The Or filter matches at least 50 employees (North), or the nested And filter of
			// name like "s%" with an employee count set (South). West matches neither. Descending
			// order by name puts South first.
			query.Criteria = new CrmFilterExpression(CrmLogicalOperator.Or, new CrmConditionExpression("numberofemployees", CrmConditionOperator.GreaterEqual, 50));
			query.Criteria.AddFilter(new CrmFilterExpression(new CrmConditionExpression("name", CrmConditionOperator.Like, "s%"), new CrmConditionExpression("numberofemployees", CrmConditionOperator.NotNull)));
			query.AddOrder("name", CrmOrderType.Descending);

			Assert.Equal(new[] { "South Inc", "North Ltd" }, names(_proxy.Query(query)));
			// Only the listed column comes back; the attribute used in the filter is not added to
			// the result.
			Assert.False(_proxy.Query(query)[0].ContainsProperty("numberofemployees"));

			var linked = new CrmQueryExpression(new CrmName("account"), "name");
			// The inner join runs from account.accountid to opportunity.parentaccountid, and the
			// link criteria keep only deals 30 and 7. West has no deal and drops out, and North
			// appears once with its 30 deal. The alias "deal" prefixes the linked column names.
			var link = linked.AddLink(new CrmName("opportunity"), "accountid", "parentaccountid");
			link.LinkCriteria = new CrmFilterExpression(new CrmConditionExpression("estimatedvalue", CrmConditionOperator.In, 30, 7));
			link.Columns = new CrmColumnSet("estimatedvalue");
			link.EntityAlias = "deal";
			linked.AddOrder("name", CrmOrderType.Ascending);
			var withDeals = _proxy.Query(linked);

			Assert.Equal(new[] { "North Ltd", "South Inc" }, names(withDeals));
			Assert.Equal(30m, withDeals[0].GetMoney("deal.estimatedvalue"));
			// A left outer join also keeps the account without a matching deal, so all three
			// accounts return.
			link.JoinOperator = CrmJoinOperator.LeftOuter;
			Assert.Equal(3, _proxy.Query(linked).Length);

			// Page 1 of size 2 in ascending value order holds deals 7 and 10. The total is 3 and
			// more records remain. The second call keeps PageNumber 1 but carries the first page's
			// cookie, and gets only Deal 30.
			var paged = new CrmQueryExpression(new CrmName("opportunity"), "name") { PageInfo = new CrmPagingInfo { Count = 2, PageNumber = 1, ReturnTotalRecordCount = true } };
			paged.AddOrder("estimatedvalue", CrmOrderType.Ascending);
			var first = _proxy.QueryPaged(paged);
			paged.PageInfo.PagingCookie = first.PagingCookie;
			var second = (CrmEntityPage)_proxy.QueryNative(paged);

			Assert.True(first.MoreRecords);
			Assert.Equal(3, first.TotalRecordCount);
			Assert.Equal(new[] { "Deal 7", "Deal 10" }, names(first.Results));
			Assert.Equal(new[] { "Deal 30" }, names(second.Results));
			Assert.False(second.MoreRecords);

			// The three deals belong to two accounts, so distinct parent accounts give two rows.
			var distinct = new CrmQueryExpression(new CrmName("opportunity"), "parentaccountid") { Distinct = true };
			Assert.Equal(2, _proxy.Query(distinct).Length);
		}

		[Fact]
		public void NestedLinksStartFromTheEntityTheOuterLinkReaches()
		{
			// Gives South's 7 deal a product line. The second link starts from opportunity, the
			// entity the outer link reaches, so only South comes back.
			var deal = _proxy.RetrieveWhere(new CrmName("opportunity"), new CrmConditionExpression("estimatedvalue", CrmConditionOperator.Equal, 7))[0];
			_proxy.SaveEntity(Record("opportunityproduct", ("opportunityid", deal.GetIdentifier())));
			var query = new CrmQueryExpression(new CrmName("account"), "name");
			query.AddLink(new CrmName("opportunity"), "accountid", "parentaccountid").AddLink(CrmName.opportunityproduct, "opportunityid", "opportunityid", CrmJoinOperator.Inner);

			Assert.Equal(new[] { "South Inc" }, names(_proxy.Query(query)));
		}

		[Fact]
		public void ConditionsCompareByTheStoredType()
		{
			// The account id passed as a string still matches the lookup, finding North's two
			// deals.
			var byId = _proxy.RetrieveWhere(new CrmName("opportunity"), new CrmConditionExpression("parentaccountid", CrmConditionOperator.Equal, _north.Id.ToString()));
			// The lower-case "north ltd" still excludes North Ltd, so this comparison ignores
			// case.
			var notEqual = _proxy.RetrieveWhere(new CrmName("account"), new CrmConditionExpression("name", CrmConditionOperator.NotEqual, "north ltd"), new[] { "name" });
			var nulls = _proxy.RetrieveWhere(new CrmName("account"), new[] { new CrmConditionExpression("numberofemployees", CrmConditionOperator.Null) });
			// "7" given as text is compared as a number. Greater than 7 and less than 30 leaves
			// only deal 10.
			var range = _proxy.RetrieveWhere(new CrmName("opportunity"), new CrmFilterExpression(new CrmConditionExpression("estimatedvalue", CrmConditionOperator.GreaterThan, "7"), new CrmConditionExpression("estimatedvalue", CrmConditionOperator.LessThan, 30)));
			var byAttribute = new CrmQueryByAttribute(new CrmName("account"), CrmColumnSet.All);
			byAttribute.AddAttributeValue("numberofemployees", 5);

			Assert.Equal(2, byId.Length);
			Assert.Equal(new[] { "South Inc", "West Co" }, names(notEqual).OrderBy(n => n));
			Assert.Equal(new[] { "West Co" }, names(nulls));
			Assert.Equal(new[] { "Deal 10" }, names(range));
			Assert.Equal(new[] { "South Inc" }, names(_proxy.Query(byAttribute)));
			// A plain query string is refused with CrmException.
			Assert.Throws<CrmException>(() => _proxy.Query("select * from account"));
		}

		[Fact]
		public void SimpleQueriesRunAsQueryExpressions()
		{
			// North has two deals, so page 2 at one row per page holds one row with a total of 2
			// and no more records.
			var query = new SimpleQuery("opportunity") { PageSize = 1, PageNumber = 2 };
			query.Columns.Add("name");
			query.AttributeValues["parentaccountid"] = _north.Id;

			// The attribute value becomes a single condition on the query expression's criteria.
			var native = (CrmQueryExpression)_proxy.Helper.BuildNativeQueryExpressionFromSimpleQuery(query);
			var page = _proxy.QueryPaged(query);

			Assert.Equal("parentaccountid", native.Criteria.Conditions.Single().AttributeName);
			Assert.Equal(2, page.TotalRecordCount);
			Assert.Single(page.Results);
			Assert.False(page.MoreRecords);
		}

		[Fact]
		public void FetchXmlQueriesAndAggregatesRun()
		{
			var fetch = "<fetch><entity name='opportunity'><attribute name='name' /><attribute name='estimatedvalue' />" +
				"<filter type='and'><condition attribute='estimatedvalue' operator='ge' value='10' /></filter>" +
				"<order attribute='estimatedvalue' descending='true' /></entity></fetch>";

			// The result document has one "result" element per row, with a child element for each
			// requested attribute that has a value.
			var results = XElement.Parse(_proxy.QueryFetch(fetch)).Elements("result").ToList();

			Assert.Equal(new[] { "Deal 30", "Deal 10" }, results.Select(r => (string)r.Element("name")));
			// Only requested attributes appear, so the parent account is absent.
			Assert.Null(results[0].Element("parentaccountid"));
			// Count gives 3 over all deals; the filtered sum gives North's 10 + 30 = 40; min and
			// max give the smallest and largest deals, 7 and 30.
			Assert.Equal(3, _proxy.Helper.RetrieveFirstAggregateValue("<fetch aggregate='true'><entity name='opportunity'><attribute name='opportunityid' aggregate='count' alias='n' /></entity></fetch>"));
			Assert.Equal(40, _proxy.Helper.RetrieveFirstAggregateValue("<fetch aggregate='true'><entity name='opportunity'><attribute name='estimatedvalue' aggregate='sum' alias='total' />" +
				"<filter><condition attribute='parentaccountid' operator='eq' value='" + _north.Id + "' /></filter></entity></fetch>"));
			Assert.Equal(15, _proxy.Helper.RetrieveFirstAggregateValue("<fetch aggregate='true'><entity name='opportunity'><attribute name='estimatedvalue' aggregate='avg' alias='a' /></entity></fetch>"));
			Assert.Equal(7, _proxy.Helper.RetrieveFirstAggregateValue("<fetch aggregate='true'><entity name='opportunity'><attribute name='estimatedvalue' aggregate='min' alias='a' /></entity></fetch>"));
			Assert.Equal(30, _proxy.Helper.RetrieveFirstAggregateValue("<fetch aggregate='true'><entity name='opportunity'><attribute name='estimatedvalue' aggregate='max' alias='a' /></entity></fetch>"));
		}
	}
}
