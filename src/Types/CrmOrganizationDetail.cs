/*
 * Holds one CRM organization's connection data: its version, web application URL, three service
 * URLs, id, three names and organization version. The constructor sets everything, and the private
 * setters keep the values read-only to callers.
 */
using System;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Types
{
    public class CrmOrganizationDetail
    {
        /// <summary>
        /// The parameter order differs from the property order. After orgId come the URL name, the
        /// friendly name and the unique name, so callers must pass the names in exactly that order,
        /// since all three are plain strings.
        /// </summary>
        public CrmOrganizationDetail(MSCrmVersion version, string webAppUrl, string crmServiceUrl, string crmMetadataServiceUrl, string crmDiscoveryServiceUrl, Guid orgId, string orgUrlName, string orgFriendlyName, string orgUniqueName, string organizationVersion)
        {
            CrmVersion = version;
            WebApplicationUrl = webAppUrl;
            CrmServiceUrl = crmServiceUrl;
            CrmMetadataServiceUrl = crmMetadataServiceUrl;
            CrmDiscoveryServiceUrl = crmDiscoveryServiceUrl;
            Id = orgId;
            UrlName = orgUrlName;
            FriendlyName = orgFriendlyName;
                UniqueName = orgUniqueName;
            OrganizationVersion  = organizationVersion;
        }

        public MSCrmVersion CrmVersion { get; private set; }

        public string CrmServiceUrl { get; private set; }

        public string CrmMetadataServiceUrl { get; private set; }

        public string CrmDiscoveryServiceUrl { get; private set; }

        public Guid Id { get; private set; }

        public string FriendlyName { get; private set; }

        public string UrlName { get; private set; }

        public string WebApplicationUrl { get; private set; }

        public string  UniqueName { get; private set; }

        public string OrganizationVersion { get; private set; }
    }
}
