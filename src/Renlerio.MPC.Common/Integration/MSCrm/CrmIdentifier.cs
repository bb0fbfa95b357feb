using System.Net;

namespace Renlerio.MPC.Common.Integration.MSCrm
{
	/// <summary>
	/// Identifies a CRM organization by the address of its web application and its endpoints.
	/// </summary>
	public class CrmIdentifier : ICrmIdentifier
	{
		public CrmIdentifier(MSCrmVersion crmVersion, string crmUrl, string crmServiceUrl, string crmDiscoveryServiceUrl, NetworkCredential crmServiceCredentials, NetworkCredential proxyServerCredentials = null)
		{
			CrmVersion = crmVersion;
			CrmUrl = crmUrl;
			CrmServiceUrl = crmServiceUrl;
			CrmDiscoveryServiceUrl = crmDiscoveryServiceUrl;
			CrmServiceCredentials = crmServiceCredentials;
			ProxyServerCredentials = proxyServerCredentials;
		}

		public MSCrmVersion CrmVersion { get; }

		/// <summary>
		/// The address of the CRM web application.
		/// </summary>
		public string CrmUrl { get; }

		public string CrmServiceUrl { get; }
		public string CrmDiscoveryServiceUrl { get; }
		public NetworkCredential CrmServiceCredentials { get; }
		public NetworkCredential ProxyServerCredentials { get; }
	}
}
