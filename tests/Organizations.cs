/*
 * Builds connection identifiers for new, uniquely addressed CRM organizations, and typed records
 * from name/value pairs. NewIdentifier makes the URLs, Connect passes them to the proxy factory,
 * and Record fills a CrmEntity through its typed setters.
 */
using System;
using System.Net;
using Renlerio.MPC.Common.Integration.MSCrm;
using Xunit;

// The CRM settings are process-wide, so the tests that change them must not overlap others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renlerio.MSCrm.Core.Tests
{
	/// <summary>
	/// Connections to new organizations of the CRM stand-in, one per call.
	/// </summary>
	internal static class Organizations
	{
		public static readonly NetworkCredential Admin = new NetworkCredential("admin", "secret", "CONTOSO");

		public static CrmIdentifier NewIdentifier(MSCrmVersion version = MSCrmVersion.Version60)
		{
			// A new GUID in "N" form (32 hex digits, no dashes) makes each URL distinct, so each
			// call addresses a different organization.
			var url = "http://crm.test/org" + Guid.NewGuid().ToString("N");
			return new CrmIdentifier(version, url, url + "/XRMServices/2011/Organization.svc", null, Admin);
		}

		public static CrmServiceProxy Connect(MSCrmVersion version = MSCrmVersion.Version60)
		{
			return CrmServiceProxyFactory.CreateServiceProxy(NewIdentifier(version));
		}

		public static CrmEntity Record(string name, params (string Name, object Value)[] values)
		{
			var entity = new CrmEntity(new CrmName(name));
			foreach (var v in values)
			{
				// The runtime type of each value picks the setter: string, int, decimal as money,
				// identifier as lookup, or named value as picklist. Any other type, null included,
				// throws ArgumentException carrying the attribute name.
				if (v.Value is string) entity.SetString(v.Name, (string)v.Value);
				else if (v.Value is int) entity.SetInt(v.Name, (int)v.Value);
				else if (v.Value is decimal) entity.SetMoney(v.Name, (decimal)v.Value);
				else if (v.Value is CrmEntityIdentifier) entity.SetLookup(v.Name, (CrmEntityIdentifier)v.Value);
				else if (v.Value is CrmNamedValue) entity.SetPicklist(v.Name, (CrmNamedValue)v.Value);
				else throw new ArgumentException(v.Name);
			}
			return entity;
		}
	}
}
