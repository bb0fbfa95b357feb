/*
 * Produces key strings for CRM records: the Id as text, or alternate keys as comma-joined
 * name='value' pairs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Serialization
{
	public static class KeySerializer
	{
		public static string SerializeKey(this CrmEntity entity) => entity.Id.ToString();
		public static string SerializeKey(this CrmEntityIdentifier entityReference) => entityReference.Id.ToString();

		private static string SerializeAlternateKeys(IEnumerable<(string Key, object Value)> keys)
		{
			// Each value is URL-encoded inside single quotes, so ("name", "a b") becomes
			// name='a+b'.
			var keyValues = keys.Select(key => $"{key.Key}='{HttpUtility.UrlEncode(key.Value.ToString())}'");

			return string.Join(",", keyValues);
		}
	}
}
