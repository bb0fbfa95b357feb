/*
 * Checks the XML-driven access rules and the filter XML conversions they rely on. One test parses
 * a rules document grouped by organization and looks up rules by organization name and entity,
 * including the default for a missing access level and the rejection of duplicate rules. The other
 * converts a filter expression to XML and back, and also reads an older layout with capitalized,
 * namespaced element names.
 */
using System;
using System.Linq;
using Renlerio.Common.Security;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;
using Renlerio.MSCrm.Core.Web.Configuration;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class UserAccessRulesTests
	{
		/// <summary>
		/// One organization with two rules: quote has a nested Or/And filter and explicit access
		/// settings, while order has only its entity type.
		/// </summary>
		private const string RulesXml =
			"<orgs>" +
			"<org name='Contoso'><rules>" +
			"<rule entityType='quote' accessLevelIfTrue='ReadOnly' reasonIfReadOnly='closed'>" +
			"<filter><filterOperator>Or</filterOperator><conditions>" +
			"<condition><attributeName>statecode</attributeName><operator>In</operator><values><value>1</value><value>2</value></values></condition>" +
			"</conditions><filters><filter><filterOperator>And</filterOperator><conditions>" +
			"<condition><attributeName>name</attributeName><operator>Null</operator><values /></condition>" +
			"</conditions></filter></filters></filter>" +
			"</rule>" +
			"<rule entityType='order' />" +
			"</rules></org>" +
			"</orgs>";

		[Fact]
		public void RulesAreFoundByOrganizationAndEntity()
		{
			var rules = new UserAccessRules(RulesXml);
			var rule = rules.GetRule("Contoso", new CrmName("quote"));

			Assert.Equal(AccessLevel.ReadOnly, rule.AccessLevelIfTrue);
			// AccessLevelIfFalse is absent from the XML and comes back as CreateReadReadWrite.
			Assert.Equal(AccessLevel.CreateReadReadWrite, rule.AccessLevelIfFalse);
			Assert.Equal("closed", rule.ReasonIfReadOnly);
			Assert.Equal(CrmLogicalOperator.Or, rule.FilterExpression.FilterOperator);
			// Condition values are read as strings, not converted to numbers.
			Assert.Equal(new object[] { "1", "2" }, rule.FilterExpression.Conditions.Single().Values);
			Assert.Equal(CrmConditionOperator.Null, rule.FilterExpression.Filters.Single().Conditions.Single().Operator);
			// A rule without a filter has a null FilterExpression, while an unknown entity or
			// organization yields no rule at all.
			Assert.Null(rules.GetRule("Contoso", new CrmName("order")).FilterExpression);
			Assert.Null(rules.GetRule("Contoso", new CrmName("invoice")));
			Assert.Null(rules.GetRule("Fabrikam", new CrmName("quote")));
			// Two rules for the same entity in one organization make the constructor throw.
			Assert.Throws<ArgumentException>(() => new UserAccessRules("<orgs><org><rules><rule entityType='quote' /><rule entityType='quote' /></rules></org></orgs>"));
		}

		[Fact]
		public void FiltersRoundTripThroughXmlAndReadTheOlderLayout()
		{
			var filter = new CrmFilterExpression(new CrmConditionExpression("name", CrmConditionOperator.Like, "A%"));
			// AddFilter returns the added child filter, so the condition lands inside the nested
			// Or filter.
			filter.AddFilter(new CrmFilterExpression(CrmLogicalOperator.Or)).AddCondition("statecode", CrmConditionOperator.NotEqual, 1);

			var parsed = filter.ToFilterXml().ToString().ToCrmFilterExpression();

			Assert.Equal("name", parsed.Conditions.Single().AttributeName);
			Assert.Equal(CrmConditionOperator.Like, parsed.Conditions.Single().Operator);
			Assert.Equal(CrmLogicalOperator.Or, parsed.Filters.Single().FilterOperator);
			// After the round trip, the integer 1 comes back as the string "1".
			Assert.Equal(new object[] { "1" }, parsed.Filters.Single().Conditions.Single().Values);

			// Capitalized element names in a namespace are still parsed.
			var older = ("<Filter xmlns='http://schemas.microsoft.com/crm/2006/Query'><FilterOperator>And</FilterOperator><Conditions>" +
				"<Condition><AttributeName>ownerid</AttributeName><Operator>NotNull</Operator><Values /></Condition></Conditions></Filter>").ToCrmFilterExpression();

			Assert.Equal(CrmConditionOperator.NotNull, older.Conditions.Single().Operator);
			Assert.Empty(older.Conditions.Single().Values);
			Assert.Empty("<filter />".ToCrmFilterExpression().Conditions);
			// An empty filter element yields no conditions, but an empty string yields null.
			Assert.Null("".ToCrmFilterExpression());
		}
	}
}
