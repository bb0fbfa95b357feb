using System.Net;

namespace Renlerio.Common.Network
{
	public static class WebHelper
	{
		/// <summary>
		/// Sends a GET request to the address and gives back the response's status code.
		/// </summary>
		public static HttpStatusCode InvokeWebRequest(string url, NetworkCredential credentials, ProxyCredential proxyCredential)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Credentials = credentials;
			if (proxyCredential != null)
				request.Proxy = NetworkHelper.GetProxyServer(proxyCredential);

			try
			{
				using (var response = (HttpWebResponse)request.GetResponse())
					return response.StatusCode;
			}
			catch (WebException ex) when (ex.Response is HttpWebResponse)
			{
				// An error status is an answer too.
				using (var response = (HttpWebResponse)ex.Response)
					return response.StatusCode;
			}
		}
	}
}
