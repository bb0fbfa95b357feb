using System.Collections.Generic;
using Renlerio.MSCrm.Core.Types;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// The CRM discovery service proxy interface.
    /// </summary>
    public interface ICrmDiscoveryServiceProxy : ICrmProxyBase
    {
        /// <summary>
        /// Gets organization details (online) for the organizations associated with the signed-in user.
        /// </summary>
        /// <returns>An array of crm organization detail objects.</returns>
        IEnumerable<CrmOrganizationDetail> GetOrganizations();

        /// <summary>
        /// Gets the crm organization details (online) for the specified organization by name.
        /// </summary>
        /// <param name="organizationName">Name of the organization.</param>
        /// <returns>The crm organization detail object, if found; null otherwise.</returns>
        CrmOrganizationDetail GetOrganization(string organizationName);
    }
}
