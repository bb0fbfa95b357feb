using System.Net;
using Renlerio.Common.Network;

namespace Renlerio.MPC.Common.Integration.MSCrm
{
	/// <summary>
	/// Identifies the configurator web site that works with a CRM organization.
	/// </summary>
	public class CrmConfiguratorIdentifier
	{
		/// <summary>
		/// The path of the offline sync service under the configurator web site.
		/// </summary>
		private const string OfflineServicesPath = "/site/services/CrmOfflineSync.asmx";

		private readonly string _cfgWebSiteUrl;

		public CrmConfiguratorIdentifier(string cfgWebSiteUrl, NetworkCredential serviceCredential = null, ProxyCredential proxyCredential = null)
		{
			_cfgWebSiteUrl = cfgWebSiteUrl;
			ServiceCredential = serviceCredential;
			ProxyCredential = proxyCredential;
		}

		/// <summary>
		/// The credentials for the configurator web site.
		/// </summary>
		public NetworkCredential ServiceCredential { get; }

		/// <summary>
		/// The outbound proxy server to reach the site through; null for none.
		/// </summary>
		public ProxyCredential ProxyCredential { get; }

		public string GetUrl(IdentifierPathUrl pathUrl)
		{
			// The site address is kept without a trailing slash, as callers append paths to it.
			return string.IsNullOrEmpty(_cfgWebSiteUrl) ? _cfgWebSiteUrl : _cfgWebSiteUrl.TrimEnd('/');
		}

		public string GetConfiguratorOfflineServicesUrl()
		{
			return GetUrl(IdentifierPathUrl.CfgWebSiteUrl) + OfflineServicesPath;
		}
	}
}
