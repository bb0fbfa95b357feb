// Stand-in for the CRM server and its version-specific SDK binding: runs the library's query
// model against the records of an in-memory organization.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	internal static class QueryEngine
	{
		/// <summary>
		/// Runs the query and gives back the page it asks for.
		/// </summary>
		public static CrmEntityPage Run(Organization org, CrmQueryBase query)
		{
			var expression = query as CrmQueryExpression;
			var byAttribute = query as CrmQueryByAttribute;
			if (expression == null && byAttribute == null)
				throw new CrmException("Unsupported query type: " + (query == null ? "null" : query.GetType().FullName));

			var rows = org.Records(query.EntityName)
				.Where(r => expression != null
					? Matches(r, expression.Criteria) && expression.LinkEntities.All(l => l.JoinOperator == CrmJoinOperator.LeftOuter || linked(org, r, l).Any())
					: byAttribute.EnumAttributes().All(a => Compare(r.Get(a.First), a.Second) == 0))
				.ToList();

			// Sorting by the last order first, stably, leaves the records ordered by the first.
			foreach (var order in query.Orders.AsEnumerable().Reverse())
			{
				var name = order.AttributeName;
				var comparer = Comparer<object>.Create(Compare);
				rows = (order.OrderType == CrmOrderType.Descending ? rows.OrderByDescending(r => r.Get(name), comparer) : rows.OrderBy(r => r.Get(name), comparer)).ToList();
			}

			var columns = query.ColumnSet == null || query.ColumnSet.AllColumns ? null : query.ColumnSet.Columns;
			var results = rows.Select(r => Organization.ToReadOnly(r, columns, expression == null ? null : linkColumns(org, r, expression.LinkEntities))).ToList();
			if (expression != null && expression.Distinct)
				results = results.GroupBy(e => string.Join("|", e.EnumProperties().Where(p => p.Name != e.KeyPropertyName).OrderBy(p => p.Name).Select(p => p.Name + "=" + p.Value))).Select(g => g.First()).ToList();

			var page = query.PageInfo;
			if (page == null || page.Count <= 0)
				return new CrmEntityPage(results.ToArray(), false, null, results.Count);

			// The paging cookie holds the id of the last record of the page before; without one the
			// page number tells where the page starts.
			int start;
			Guid last;
			// The cookie read here and written below is a bare record id, whereas a CRM server's
			// paging cookie is an XML fragment that also carries the page number.
			if (!string.IsNullOrEmpty(page.PagingCookie) && Guid.TryParse(page.PagingCookie, out last))
				start = results.FindIndex(e => e.Id == last) + 1;
			else
				start = (Math.Max(page.PageNumber, 1) - 1) * page.Count;

			var pageResults = results.Skip(start).Take(page.Count).ToArray();
			var more = start + pageResults.Length < results.Count;
			var cookie = pageResults.Length == 0 ? null : pageResults[pageResults.Length - 1].Id.ToString();
			return new CrmEntityPage(pageResults, more, cookie, page.ReturnTotalRecordCount ? results.Count : 0);
		}

		/// <summary>
		/// The records of the link's entity that the record reaches through it, with its criteria
		/// and nested links.
		/// </summary>
		private static IEnumerable<Record> linked(Organization org, Record record, CrmLinkEntity link)
		{
			if (link.LinkFromEntityName != record.Name)
				throw new CrmException($"The link to {link.LinkToEntityName} starts from {link.LinkFromEntityName}, not from {record.Name}.");

			var from = record.Get(link.LinkFromAttributeName);
			return org.Records(link.LinkToEntityName)
				.Where(r => Compare(r.Get(link.LinkToAttributeName), from) == 0 && from != null)
				.Where(r => Matches(r, link.LinkCriteria) && link.LinkEntities.All(l => l.JoinOperator == CrmJoinOperator.LeftOuter || linked(org, r, l).Any()));
		}

		/// <summary>
		/// The requested columns of the first linked record, named "alias.attribute".
		/// </summary>
		private static IEnumerable<CrmProperty> linkColumns(Organization org, Record record, IEnumerable<CrmLinkEntity> links)
		{
			foreach (var link in links.Where(l => l.Columns != null))
			{
				// Only the first linked record's columns are added, so each record gives one row,
				// whereas a CRM server's join gives a row for each linked record that matches.
				var first = linked(org, record, link).FirstOrDefault();
				if (first == null)
					continue;

				var alias = link.EntityAlias ?? (string)link.LinkToEntityName;
				foreach (var p in first.Properties.Values.Where(p => link.Columns.AllColumns || link.Columns.Columns.Contains(p.Name)))
					yield return CrmProperty.ForTarget(alias + "." + p.Name, p.Value, p.DataType);
			}
		}

		/// <summary>
		/// Whether the record meets the filter; a null filter is met by every record.
		/// </summary>
		public static bool Matches(Record record, CrmFilterExpression filter)
		{
			if (filter == null)
				return true;

			var results = filter.Conditions.Where(c => c != null).Select(c => matches(record, c))
				.Concat(filter.Filters.Select(f => Matches(record, f)));
			return filter.FilterOperator == CrmLogicalOperator.Or ? !results.Any() || results.Any(b => b) : results.All(b => b);
		}

		private static bool matches(Record record, CrmConditionExpression condition)
		{
			var value = normalize(record.Get(condition.AttributeName));
			var values = condition.Values ?? new object[0];
			switch (condition.Operator)
			{
				case CrmConditionOperator.Null: return value == null;
				case CrmConditionOperator.NotNull: return value != null;
			}

			if (value == null || values.Length == 0)
				return false;

			switch (condition.Operator)
			{
				case CrmConditionOperator.Equal: return Compare(value, values[0]) == 0;
				case CrmConditionOperator.NotEqual: return Compare(value, values[0]) != 0;
				case CrmConditionOperator.GreaterThan: return Compare(value, values[0]) > 0;
				case CrmConditionOperator.GreaterEqual: return Compare(value, values[0]) >= 0;
				case CrmConditionOperator.LessThan: return Compare(value, values[0]) < 0;
				case CrmConditionOperator.LessEqual: return Compare(value, values[0]) <= 0;
				case CrmConditionOperator.In: return values.Any(v => Compare(value, v) == 0);
				case CrmConditionOperator.Like:
					var pattern = "^" + Regex.Escape(Convert.ToString(values[0], CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
					return Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				default:
					// Any operator not handled above throws here, while a CRM server also
					// evaluates others, such as Between and NotIn.
					throw new CrmException("Unsupported condition operator: " + condition.Operator);
			}
		}

		/// <summary>
		/// Compares a stored value with a given one, nulls first; text given for a typed value is
		/// read as that type, and text compares without regard to case.
		/// </summary>
		public static int Compare(object stored, object given)
		{
			stored = normalize(stored);
			given = normalize(given);
			if (stored == null || given == null)
				return stored == null ? (given == null ? 0 : -1) : 1;

			if (stored.GetType() != given.GetType())
			{
				if (given is string)
					given = parse((string)given, stored.GetType());
				else if (stored is string)
					stored = parse((string)stored, given.GetType());
			}

			if (stored is string)
				return string.Compare((string)stored, (string)given, StringComparison.OrdinalIgnoreCase);
			return Comparer.Default.Compare(stored, given);
		}

		private static object normalize(object value)
		{
			if (value is CrmEntityIdentifier)
				return ((CrmEntityIdentifier)value).HasId ? (object)((CrmEntityIdentifier)value).Id : null;
			if (value is CrmNamedValue)
				return ((CrmNamedValue)value).HasValue ? (object)(decimal)((CrmNamedValue)value).Value : null;
			if (value is CrmBooleanManagedProperty)
				return ((CrmBooleanManagedProperty)value).Value;
			if (value is int || value is long || value is short || value is double || value is float || value is decimal)
				return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			if (value is Enum)
				return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			return value;
		}

		private static object parse(string text, Type type)
		{
			if (type == typeof(Guid)) return Guid.Parse(text);
			if (type == typeof(decimal)) return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
			if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			if (type == typeof(bool)) return text == "1" || bool.Parse(text == "0" ? "false" : text);
			return text;
		}
	}
}
