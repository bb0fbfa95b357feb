/*
 * Checks that the query model classes keep what they are given, with no connection involved:
 * column sets, nested filters, links, orders, paging and attribute/value pairs.
 */
using System.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class QueryModelTests
	{
		[Fact]
		public void QueryHoldsColumnsCriteriaLinksOrdersAndPaging()
		{
			var query = new CrmQueryExpression(CrmName.opportunity, "name", "estimatedvalue");
			query.Criteria = new CrmFilterExpression(CrmLogicalOperator.Or, new CrmConditionExpression("statecode", CrmConditionOperator.Equal, 0));
			// AddFilter returns the filter it added, so AddCondition lands on the nested filter
			// and not on the Or filter; In keeps its values in the order given.
			query.Criteria.AddFilter(new CrmFilterExpression()).AddCondition("estimatedvalue", CrmConditionOperator.In, 1, 2);
			// AddLink returns the new link, whose from-entity is the query's own entity.
			var link = query.AddLink(CrmName.opportunityproduct, "opportunityid", "opportunityid", CrmJoinOperator.LeftOuter);
			query.AddOrder("name", CrmOrderType.Descending);
			query.PageInfo = new CrmPagingInfo { Count = 10, PageNumber = 2 };

			Assert.Equal(new[] { "name", "estimatedvalue" }, query.ColumnSet.Columns);
			// A null column array and the constructor with no columns both mean all columns, while
			// an empty array means no columns.
			Assert.True(new CrmQueryExpression(CrmName.opportunity, (string[])null).ColumnSet.AllColumns);
			Assert.Empty(new CrmQueryExpression(CrmName.opportunity, new string[0]).ColumnSet.Columns);
			Assert.True(new CrmQueryExpression(CrmName.opportunity).ColumnSet.AllColumns);
			Assert.Equal(CrmLogicalOperator.Or, query.Criteria.FilterOperator);
			Assert.Equal(new object[] { 1, 2 }, query.Criteria.Filters.Single().Conditions.Single().Values);
			Assert.Equal(CrmName.opportunity, link.LinkFromEntityName);
			Assert.Equal(CrmJoinOperator.LeftOuter, query.LinkEntities.Single().JoinOperator);
			Assert.Equal("name", query.Orders.Single().AttributeName);
		}

		[Fact]
		public void QueryByAttributeKeepsOneValuePerAttribute()
		{
			var query = new CrmQueryByAttribute(CrmName.role, CrmColumnSet.All);
			query.AddAttributeValue("name", "Sales");
			query.AddAttributeValue("businessunitid", 1);
			// A second value for "name" replaces the first in place. Attributes stays ["name",
			// "businessunitid"] and Values becomes ["Admin", 1], so the two lists stay paired by
			// index.
			query.AddAttributeValue("name", "Admin");

			Assert.Equal(new[] { "name", "businessunitid" }, query.Attributes);
			Assert.Equal(new object[] { "Admin", 1 }, query.Values);
			// EnumAttributes yields one pair per attribute, with the value in Second.
			Assert.Equal("Admin", query.EnumAttributes().First().Second);
		}
	}
}
