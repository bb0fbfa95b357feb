// Stand-in for the CRM server and its version-specific SDK binding: runs FetchXml queries
// (entity, attributes, filters, orders, aggregates) against an in-memory organization.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	internal static class FetchXml
	{
		/// <summary>
		/// Only these eleven operator names are accepted, and any other one throws a CrmException.
		/// The CRM server's FetchXml also supports others, such as not-like, between and not-in.
		/// </summary>
		private static readonly Dictionary<string, CrmConditionOperator> _operators = new Dictionary<string, CrmConditionOperator>
		{
			{ "eq", CrmConditionOperator.Equal }, { "ne", CrmConditionOperator.NotEqual }, { "neq", CrmConditionOperator.NotEqual },
			{ "gt", CrmConditionOperator.GreaterThan }, { "ge", CrmConditionOperator.GreaterEqual },
			{ "lt", CrmConditionOperator.LessThan }, { "le", CrmConditionOperator.LessEqual },
			{ "like", CrmConditionOperator.Like }, { "in", CrmConditionOperator.In },
			{ "null", CrmConditionOperator.Null }, { "not-null", CrmConditionOperator.NotNull },
		};

		/// <summary>
		/// Runs the query and gives back its result set as XML: a result element per record (or one
		/// for an aggregate) holding an element per attribute or alias.
		/// </summary>
		public static string Run(Organization org, string fetchXml)
		{
			var fetch = XElement.Parse(fetchXml);
			var entity = fetch.Element("entity") ?? throw new CrmException("FetchXml without an entity element.");
			// Only the attribute, all-attributes, filter and order children of the entity are
			// read. Any link-entity element is skipped, so no join is made, unlike the CRM server,
			// which joins the linked entity into the query.
			var attributes = entity.Elements("attribute").ToList();

			var query = new CrmQueryExpression(new CrmName((string)entity.Attribute("name")),
				entity.Element("all-attributes") != null || attributes.Count == 0 ? CrmColumnSet.All : new CrmColumnSet(attributes.Select(a => (string)a.Attribute("name")).ToArray()));
			query.Criteria = filter(entity.Element("filter"));
			foreach (var order in entity.Elements("order"))
				query.AddOrder((string)order.Attribute("attribute"), (string)order.Attribute("descending") == "true" ? CrmOrderType.Descending : CrmOrderType.Ascending);
			var page = (int?)fetch.Attribute("page");
			var count = (int?)fetch.Attribute("count");
			if (count.HasValue)
				query.PageInfo = new CrmPagingInfo { Count = count.Value, PageNumber = page ?? 1 };

			var result = QueryEngine.Run(org, query);
			var resultSet = new XElement("resultset", new XAttribute("morerecords", result.MoreRecords ? 1 : 0));
			// The groupby flag is never read, so an aggregate query always yields a single result
			// over all matched records; the CRM server gives one result per group. An attribute
			// that is grouped and has no aggregate function reaches the default case in aggregate
			// and throws here.
			if ((string)fetch.Attribute("aggregate") == "true")
			{
				resultSet.Add(new XElement("result", attributes.Select(a => new XElement((string)a.Attribute("alias") ?? (string)a.Attribute("name"),
					aggregate((string)a.Attribute("aggregate"), result.Results.Select(e => value(e, (string)a.Attribute("name"))).ToList())))));
			}
			else
			{
				foreach (var e in result.Results)
					resultSet.Add(new XElement("result", e.EnumProperties().Where(p => p.Value != null).Select(p => new XElement(p.Name, text(p.Value)))));
			}
			return resultSet.ToString(SaveOptions.DisableFormatting);
		}

		private static CrmFilterExpression filter(XElement element)
		{
			if (element == null)
				return null;

			var result = new CrmFilterExpression((string)element.Attribute("type") == "or" ? CrmLogicalOperator.Or : CrmLogicalOperator.And);
			foreach (var condition in element.Elements("condition"))
			{
				CrmConditionOperator op;
				if (!_operators.TryGetValue((string)condition.Attribute("operator") ?? "eq", out op))
					throw new CrmException("Unsupported FetchXml operator: " + (string)condition.Attribute("operator"));

				var values = condition.Attribute("value") != null ? new object[] { (string)condition.Attribute("value") } : condition.Elements("value").Select(v => (object)v.Value).ToArray();
				result.AddCondition(new CrmConditionExpression((string)condition.Attribute("attribute"), op, values));
			}
			foreach (var nested in element.Elements("filter"))
				result.AddFilter(filter(nested));
			return result;
		}

		private static decimal? value(CrmEntity entity, string attributeName)
		{
			CrmProperty p;
			if (!entity.TryGetProperty(attributeName, out p) || p.Value == null)
				return null;
			if (p.Value is CrmNamedValue)
				return ((CrmNamedValue)p.Value).Value;
			return p.Value is string || p.Value is Guid || p.Value is CrmEntityIdentifier ? 1 : Convert.ToDecimal(p.Value, CultureInfo.InvariantCulture);
		}

		private static string aggregate(string function, List<decimal?> values)
		{
			var present = values.Where(v => v.HasValue).Select(v => v.Value).ToList();
			switch (function)
			{
				case "count": return values.Count.ToString(CultureInfo.InvariantCulture);
				case "countcolumn": return present.Count.ToString(CultureInfo.InvariantCulture);
				case "sum": return present.Sum().ToString(CultureInfo.InvariantCulture);
				case "min": return present.Count == 0 ? string.Empty : present.Min().ToString(CultureInfo.InvariantCulture);
				case "max": return present.Count == 0 ? string.Empty : present.Max().ToString(CultureInfo.InvariantCulture);
				case "avg": return present.Count == 0 ? string.Empty : present.Average().ToString(CultureInfo.InvariantCulture);
				default: throw new CrmException("Unsupported FetchXml aggregate: " + function);
			}
		}

		private static string text(object value)
		{
			if (value is CrmEntityIdentifier) return ((CrmEntityIdentifier)value).Id.ToString("B");
			if (value is CrmNamedValue) return ((CrmNamedValue)value).Value.ToString(CultureInfo.InvariantCulture);
			if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The first value of the first result of an aggregate query.
		/// </summary>
		public static int FirstAggregateValue(Organization org, string fetchXml)
		{
			var first = XElement.Parse(Run(org, fetchXml)).Elements("result").Elements().FirstOrDefault();
			return first == null || first.Value.Length == 0 ? 0 : (int)decimal.Parse(first.Value, CultureInfo.InvariantCulture);
		}
	}
}
