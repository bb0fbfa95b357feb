using System;
using System.Net;

using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Types;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Methods to dynamically build <see cref="CrmConnectionInfo"/> instances.
    /// </summary>
    public static class CrmIdentifierBuilder
    {
        /// <summary>
        /// Returns build <see cref="CrmConnectionInfo"/> instance from dynamically discovered settings.
        /// </summary>
        /// <param name="version">The version of Microsoft CRM.</param>
        /// <param name="crmServiceUri">The base URL for the CRM server.</param>
        /// <param name="organizationName">The organization unique name.</param>
        /// <returns>A <see cref="CrmConnectionInfo"/> instance.</returns>
        public static CrmConnectionInfo Build(MSCrmVersion version, Uri crmServiceUri, string organizationName)
        {
            // Uses the credentials of the current process or thread identity.
            return Build(version, crmServiceUri, organizationName, CredentialCache.DefaultNetworkCredentials);
        }

        /// <summary>
        /// Returns build <see cref="CrmConnectionInfo"/> instance from dynamically discovered settings.
        /// </summary>
        /// <param name="version">The version of Microsoft CRM.</param>
        /// <param name="crmServiceUri">The base URL for the CRM server.</param>
        /// <param name="organizationName">The organization unique name.</param>
        /// <param name="crmServiceCredentials">Supplies credentials used to authenticate with the web server for the CRM service.</param>
        /// <param name="proxyServerCredentials">Supplies credentials used to authenticate with a proxy server.  Optional.</param>
        /// <returns>A <see cref="CrmConnectionInfo"/> instance.</returns>
        public static CrmConnectionInfo Build(MSCrmVersion version, Uri crmServiceUri, string organizationName, NetworkCredential crmServiceCredentials, NetworkCredential proxyServerCredentials = null)
        {
            // Checked before the discovery proxy is created, so no network call happens for an
            // empty name.
            if (string.IsNullOrEmpty(organizationName)) throw new ArgumentException("Invalid Organization Name.");

            var proxy = CrmServiceProxyFactory.CreateDiscoveryServiceProxy(version, crmServiceUri, crmServiceCredentials, proxyServerCredentials);
            var org = proxy.GetOrganization(organizationName);
            // The discovery URL is included in the message to show which endpoint was queried.
            if (org == null) throw new ArgumentException(string.Format("Organization '{0}' not found.  Discovery URL: {1}.", organizationName, proxy.ActualProxy.ServiceUri));
            // The credentials passed for discovery are reused for the organization connection.
            return Build(org, crmServiceCredentials, proxyServerCredentials);
        }

        /// <summary>
        /// Returns build <see cref="CrmConnectionInfo"/> instance from an organization instance.
        /// </summary>
        /// <param name="org">The organization instance.</param>
        /// <param name="crmServiceCredentials">Supplies credentials used to authenticate with the web server for the CRM service.</param>
        /// <param name="proxyServerCredentials">Supplies credentials used to authenticate with a proxy server.  Optional.</param>
        /// <returns>A <see cref="CrmConnectionInfo"/> instance.</returns>
        public static CrmConnectionInfo Build(CrmOrganizationDetail org, NetworkCredential crmServiceCredentials, NetworkCredential proxyServerCredentials = null)
        {
            // All endpoints and the version come from the discovered organization, not from the
            // caller's URI.
            if (org == null) throw new ArgumentNullException("org", "Organization not specified.");

            return new CrmConnectionInfo(
                org.CrmVersion,
                org.WebApplicationUrl,
                org.CrmServiceUrl,
                org.CrmMetadataServiceUrl,
                org.CrmDiscoveryServiceUrl,
                org.UrlName,
                org.Id,
                crmServiceCredentials,
                proxyServerCredentials
            );
        }
    }
}
