using System.Net;

namespace Renlerio.MPC.Common.Integration.MSCrm
{
	/// <summary>
	/// Identifies a CRM organization and how to connect to it.
	/// </summary>
	public interface ICrmIdentifier
	{
		MSCrmVersion CrmVersion { get; }
		string CrmServiceUrl { get; }
		string CrmDiscoveryServiceUrl { get; }
		NetworkCredential CrmServiceCredentials { get; }
		NetworkCredential ProxyServerCredentials { get; }
	}
}
