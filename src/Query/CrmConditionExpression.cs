/*
 * Holds one query condition: an attribute name, an operator and its operand values.
 */
using System;
using System.Collections;
using System.Linq;

namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmConditionExpression
	{
		public String AttributeName;

		public CrmConditionOperator Operator;

		public Object[] Values;

		public CrmConditionExpression()
		{

		}

		/// <summary>
		/// The typed null array binds to the params overload, so Values stays null rather than
		/// holding one null element.
		/// </summary>
		public CrmConditionExpression(String attributeName, CrmConditionOperator conditionOperator)
			: this(attributeName, conditionOperator, (Object[])null)
		{

		}

		/// <summary>
		/// Flattens an array or a non-string sequence into its elements, while a string, a scalar
		/// or null becomes one element; a List of 1 and 2 gives [1, 2], and "ab" stays whole.
		/// </summary>
		public CrmConditionExpression(String attributeName, CrmConditionOperator conditionOperator, Object value)
		{
			AttributeName = attributeName;
			Operator = conditionOperator;
			Values = value is Array
				? ((Array)value).Cast<Object>().ToArray()
				: !(value is String) && value is IEnumerable
				? ((IEnumerable)value).Cast<Object>().ToArray()
				: new[] { value };
		}

		public CrmConditionExpression(String attributeName, CrmConditionOperator conditionOperator, params Object[] values)
		{
			AttributeName = attributeName;
			Operator = conditionOperator;
			Values = values;
		}
	}
}
