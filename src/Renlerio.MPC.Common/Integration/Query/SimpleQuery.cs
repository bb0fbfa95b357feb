using System.Collections.Generic;

namespace Renlerio.MPC.Common.Integration.Query
{
	/// <summary>
	/// A plain query: the records of one entity whose attributes hold the given values, with the
	/// columns to return and the page to fetch.
	/// </summary>
	public class SimpleQuery
	{
		public SimpleQuery(string entityName)
		{
			EntityName = entityName;
		}

		/// <summary>
		/// The logical name of the entity.
		/// </summary>
		public string EntityName { get; }

		/// <summary>
		/// The columns to return; empty for all.
		/// </summary>
		public List<string> Columns { get; } = new List<string>();

		/// <summary>
		/// The attribute values that every record returned holds.
		/// </summary>
		public Dictionary<string, object> AttributeValues { get; } = new Dictionary<string, object>();

		/// <summary>
		/// The page to fetch, from 1.
		/// </summary>
		public int PageNumber { get; set; } = 1;

		/// <summary>
		/// The records in a page; 0 for all.
		/// </summary>
		public int PageSize { get; set; }
	}
}
