/*
 * Builds a filter tree: a list of conditions plus optional child filters, all combined by
 * FilterOperator, which is And unless given. Conditions and child filters are kept in call order
 * and returned as copied arrays, so editing a returned array leaves the filter unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmFilterExpression
	{
		private readonly List<CrmConditionExpression> _conditions = new List<CrmConditionExpression>();

		/// <summary>
		/// Created on first add, so Filters returns an empty array until then.
		/// </summary>
		private List<CrmFilterExpression> _filters;

		public CrmLogicalOperator FilterOperator;

		public CrmFilterExpression()
			: this(CrmLogicalOperator.And)
		{

		}

		public CrmFilterExpression(CrmLogicalOperator logicalOperator)
		{
			FilterOperator = logicalOperator;
		}

		public CrmFilterExpression(params CrmConditionExpression[] conditions)
			: this(CrmLogicalOperator.And, conditions)
		{
			
		}

		public CrmFilterExpression(IEnumerable<CrmConditionExpression> conditions)
			: this(CrmLogicalOperator.And, conditions)
		{

		}

		/// <summary>
		/// Both sequence constructors set the operator before adding conditions; a null condition
		/// list leaves the filter empty.
		/// </summary>
		public CrmFilterExpression(CrmLogicalOperator logicalOperator, params CrmConditionExpression[] conditions)
		{
			FilterOperator = logicalOperator;

			AddConditions(conditions);
		}

		public CrmFilterExpression(CrmLogicalOperator logicalOperator, IEnumerable<CrmConditionExpression> conditions)
		{
			FilterOperator = logicalOperator;

			AddConditions(conditions);
		}

		public CrmConditionExpression[] Conditions
		{
			get { return _conditions.ToArray(); }
		}

		public CrmFilterExpression[] Filters
		{
			get { return _filters == null ? new CrmFilterExpression[0] : _filters.ToArray(); }
		}

		/// <summary>
		/// A null sequence is ignored; null entries inside it are stored as given.
		/// </summary>
		public void AddConditions(IEnumerable<CrmConditionExpression> conditions)
		{
			if (conditions == null) return;

			_conditions.AddRange(conditions);
		}

		public void AddConditions(params CrmConditionExpression[] conditions)
		{
			if (conditions == null) return;

			_conditions.AddRange(conditions);
		}

		/// <summary>
		/// Returns the same condition object, so the caller can keep editing it after adding.
		/// </summary>
		public CrmConditionExpression AddCondition(CrmConditionExpression condition)
		{
			_conditions.Add(condition);

			return condition;
		}

		public CrmConditionExpression AddCondition(String attributeName, CrmConditionOperator conditionOperator)
		{
			return AddCondition(new CrmConditionExpression(attributeName, conditionOperator));
		}

		public CrmConditionExpression AddCondition(String attributeName, CrmConditionOperator conditionOperator, Object value)
		{
			return AddCondition(new CrmConditionExpression(attributeName, conditionOperator, value));
		}

		public CrmConditionExpression AddCondition(String attributeName, CrmConditionOperator conditionOperator, params Object[] values)
		{
			return AddCondition(new CrmConditionExpression(attributeName, conditionOperator, values));
		}

		/// <summary>
		/// Unlike AddConditions there is no null check here; List.AddRange throws
		/// ArgumentNullException for a null sequence.
		/// </summary>
		public void AddFilters(IEnumerable<CrmFilterExpression> filters)
		{
			if (_filters == null) _filters = new List<CrmFilterExpression>();

			_filters.AddRange(filters);
		}

		public void AddFilters(params CrmFilterExpression[] filters)
		{
			if (_filters == null) _filters = new List<CrmFilterExpression>();

			_filters.AddRange(filters);
		}

		/// <summary>
		/// Returns the child filter, so conditions can be added to it after it is attached.
		/// </summary>
		public CrmFilterExpression AddFilter(CrmFilterExpression filter)
		{
			if (_filters == null) _filters = new List<CrmFilterExpression>();

			_filters.Add(filter);

			return filter;
		}
	}
}
