// Stand-in for the CRM server and its version-specific SDK binding: the discovery service of the
// stand-in server, listing the in-memory organizations it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Types;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	public class CrmDiscoveryServiceProxyImpl : ICrmDiscoveryServiceProxy
	{
		private static readonly string[] _versionNumbers = { "5.0", "6.0", "7.0", "8.0", "9.0" };

		public CrmDiscoveryServiceProxyImpl(Uri discoveryUri, NetworkCredential credentials, NetworkCredential proxyCredentials)
		{
			ServiceUri = discoveryUri;
		}

		public MSCrmVersion CrmVersion => MSCrmVersion.Unknown;
		public ICrmIdentifier CrmIdentifier => null;
		public Uri ServiceUri { get; }

		public void Dispose()
		{
		}

		/// <summary>
		/// The organizations of the server at the discovery address, with their addresses built from
		/// the server's address and their names.
		/// </summary>
		public IEnumerable<CrmOrganizationDetail> GetOrganizations()
		{
			var server = ServiceUri.GetLeftPart(UriPartial.Authority);
			return Organization.OnServer(ServiceUri).Select(org =>
			{
				var version = org.Version - MSCrmVersion.Crm2011;
				return new CrmOrganizationDetail(org.Version, server + "/" + org.Name, org.ServiceUri.AbsoluteUri, org.ServiceUri.AbsoluteUri, server + "/XRMServices/2011/Discovery.svc",
					org.Id, org.Name, org.Name, org.Name, version >= 0 && version < _versionNumbers.Length ? _versionNumbers[version] : null);
			}).ToList();
		}

		public CrmOrganizationDetail GetOrganization(string organizationName)
		{
			return GetOrganizations().FirstOrDefault(o => string.Equals(o.UniqueName, organizationName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
