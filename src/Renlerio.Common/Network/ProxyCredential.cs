using System.Net;

namespace Renlerio.Common.Network
{
	/// <summary>
	/// An outbound proxy server and the credentials to pass it.
	/// </summary>
	public class ProxyCredential
	{
		public ProxyCredential(string proxyServerUrl, NetworkCredential credentials = null)
		{
			ProxyServerUrl = proxyServerUrl;
			Credentials = credentials;
		}

		public string ProxyServerUrl { get; }
		public NetworkCredential Credentials { get; }
	}
}
