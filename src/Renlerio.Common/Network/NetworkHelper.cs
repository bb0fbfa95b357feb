using System.Net;

namespace Renlerio.Common.Network
{
	public static class NetworkHelper
	{
		/// <summary>
		/// The web proxy that the proxy credential describes.
		/// </summary>
		public static IWebProxy GetProxyServer(ProxyCredential proxyCredential)
		{
			return new WebProxy(proxyCredential.ProxyServerUrl) { Credentials = proxyCredential.Credentials };
		}
	}
}
