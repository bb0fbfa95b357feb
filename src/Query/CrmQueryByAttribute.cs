/*
 * Query that matches an entity by attribute values, stored as a name-to-value dictionary and
 * exposed as pairs, names or values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmQueryByAttribute : CrmQueryBase
	{
		private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

		public CrmQueryByAttribute(CrmName entityName, CrmColumnSet columnSet)
			: base(entityName, columnSet)
		{

		}

		public IEnumerable<Pair<string, object>> EnumAttributes()
		{
			return _attributes.Select(attribute => new Pair<string, object>(attribute.Key, attribute.Value));
		}

		public string[] Attributes
		{
			get { return _attributes.Select(attribute => attribute.Key).ToArray(); }
		}

		public Object[] Values
		{
			get { return _attributes.Select(attribute => attribute.Value).ToArray(); }
		}
		
		/// <summary>
		/// Assigning through the indexer replaces the value for a name already added instead of
		/// adding a duplicate; a null name throws ArgumentNullException.
		/// </summary>
		public void AddAttributeValue(String attributeName, Object value)
		{
			_attributes[attributeName] = value;
		}
	}
}
