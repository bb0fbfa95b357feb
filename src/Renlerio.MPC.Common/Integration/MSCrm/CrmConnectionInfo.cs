/*
 * Adds to an organization identifier the metadata service address, organization name and id that
 * discovery gives.
 */
using System;
using System.Net;

namespace Renlerio.MPC.Common.Integration.MSCrm
{
	/// <summary>
	/// The identifier of a discovered organization.
	/// </summary>
	public class CrmConnectionInfo : CrmIdentifier
	{
		/// <summary>
		/// The metadata address comes before the discovery address here, but only the discovery
		/// address goes to the base, and webApplicationUrl becomes CrmUrl.
		/// </summary>
		public CrmConnectionInfo(MSCrmVersion crmVersion, string webApplicationUrl, string crmServiceUrl, string crmMetadataServiceUrl, string crmDiscoveryServiceUrl, string organizationName, Guid organizationId, NetworkCredential crmServiceCredentials, NetworkCredential proxyServerCredentials)
			: base(crmVersion, webApplicationUrl, crmServiceUrl, crmDiscoveryServiceUrl, crmServiceCredentials, proxyServerCredentials)
		{
			CrmMetadataServiceUrl = crmMetadataServiceUrl;
			OrganizationName = organizationName;
			OrganizationId = organizationId;
		}

		public string CrmMetadataServiceUrl { get; }
		public string OrganizationName { get; }
		public Guid OrganizationId { get; }
	}
}
