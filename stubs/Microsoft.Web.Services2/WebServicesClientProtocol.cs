// Stand-in for the WSE 2.0 client base class (Microsoft.Web.Services2), which no registry serves.
// It is the plain SOAP client of the framework, which already has every member the proxies call.
using System.Web.Services.Protocols;

namespace Microsoft.Web.Services2
{
	/// <summary>
	/// Base class of WSE 2.0 SOAP client proxies.
	/// </summary>
	public class WebServicesClientProtocol : SoapHttpClientProtocol
	{
	}
}
