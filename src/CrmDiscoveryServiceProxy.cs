using System;
using System.Collections.Generic;

using Renlerio.MSCrm.Core.Types;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Provides common implementation for Microsoft CRM proxy object management.
    /// </summary>
    public sealed class CrmDiscoveryServiceProxy : IDisposable
    {
        /// <summary>
        /// Every call on this wrapper forwards here; the wrapper owns the proxy and disposes it.
        /// </summary>
        private readonly ICrmDiscoveryServiceProxy _actualProxy;

        /// <summary>
        /// Internal so instances come only from this assembly; a null proxy is not checked and
        /// fails on first use.
        /// </summary>
        internal CrmDiscoveryServiceProxy(ICrmDiscoveryServiceProxy proxy)
        {
            _actualProxy = proxy;
        }

        public void Dispose()
        {
            // Disposal is forwarded each time; repeat calls depend on the inner proxy tolerating
            // them.
            _actualProxy.Dispose();
        }

        /// <summary>
        /// Returns the actual proxy upon which all functions are based and called.
        /// </summary>
        /// <returns>The actual proxy.</returns>
        public ICrmDiscoveryServiceProxy ActualProxy { get { return _actualProxy; } }

        /// <summary>
        /// Retrieves a list of all organizations accessible by the current user.
        /// </summary>
        /// <returns>The current user's organizations.</returns>
        public IEnumerable<CrmOrganizationDetail> GetOrganizations()
        {
            return _actualProxy.GetOrganizations();
        }

        /// <summary>
        /// Retrieves a specific organization by its name.
        /// </summary>
        /// <param name="organizationName">The name of the organization to retrieve.</param>
        /// <returns>The specified organization, if found; otherwise null.</returns>
        public CrmOrganizationDetail GetOrganization(string organizationName)
        {
            // Matching and the null-when-absent result come from the inner proxy.
            return _actualProxy.GetOrganization(organizationName);
        }
    }
}
