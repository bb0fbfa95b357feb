/*
 * Builds the wrapped CRM service, discovery and metadata proxies by choosing an implementation
 * type from the CRM version and creating it by reflection. Versions 4.0 through 6.0 map to one
 * implementation assembly and the online version to another; any other version throws
 * ArgumentException. The type is loaded by its assembly-qualified name, so the implementation
 * assembly only has to be present at run time. If it is absent, the factory throws
 * InvalidOperationException naming the expected type. Service proxies also receive a user
 * identification mode resolved from the credentials, and the shorter overloads fill in credentials
 * from the identifier.
 */
using System; 
using System.Net;
using System.Reflection;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.MSCrm.Configuration;

namespace Renlerio.MSCrm.Core {
    /// <summary>
    /// The central static factory library which creates the proxy implementations for all supported CRM versions.
    /// </summary>
    /// <remarks>
    /// This class is thread-safe.
    /// </remarks>
    public static class CrmServiceProxyFactory {
        /// <summary>
        /// Uses the credentials stored on the identifier; a null mode is later resolved to WhoAmI.
        /// </summary>
        public static CrmServiceProxy CreateServiceProxy(ICrmIdentifier crmIdentifier, CrmUserIdentificationMode identificationMode = null) { return CreateServiceProxy(crmIdentifier, crmIdentifier.CrmServiceCredentials, identificationMode); }

        /// <summary>
        /// Creates a proxy to access the Microsoft CRM objects.
        /// </summary>
        public static CrmServiceProxy CreateServiceProxy(ICrmIdentifier crmIdentifier, NetworkCredential credentials, CrmUserIdentificationMode identificationMode = null) {
            try {
                string assemblyQualifiedTypeName;
                switch (crmIdentifier.CrmVersion) {
                    case MSCrmVersion.Version40:
                    case MSCrmVersion.Version45:
                    case MSCrmVersion.Version50:
                    case MSCrmVersion.Version51:
                    case MSCrmVersion.Version60:
                        assemblyQualifiedTypeName = "Renlerio.MSCrm.Core.Sdk.Crm50.CrmServiceProxyImpl, Renlerio.MSCrm.Core.Sdk.Crm50";
                        break;
                    case MSCrmVersion.CrmOnline:
                        assemblyQualifiedTypeName = "Renlerio.MSCrm.Core.Sdk.CrmPreview.CrmServiceProxyImpl, Renlerio.MSCrm.Core.Sdk.CrmPreview";
                        break;
                    default: throw new ArgumentException("Unexpected CRM version.");
                }

                // Type.GetType returns null rather than throwing when the named type cannot be
                // found, hence the explicit check.
                var type = Type.GetType(assemblyQualifiedTypeName);
                if (null == type)
                    throw new InvalidOperationException("Unable to create CRM service proxy; missing dependency.  Expected type: " + assemblyQualifiedTypeName);

                // The constructor arguments are the identifier, the credentials and the resolved
                // mode, in that order, and must match a public constructor of the implementation
                // type. The mode is resolved here, after the type lookup, so null credentials fail
                // with ArgumentNullException only once the type has been found.
                var proxy = (ICrmServiceProxy)Activator.CreateInstance(type, crmIdentifier, credentials, resolveUserIdentificationMode(credentials, identificationMode));
                return new CrmServiceProxy(proxy);
            }
            catch (TargetInvocationException t) {
                // Reflection wraps any exception thrown by the implementation constructor in
                // TargetInvocationException; rethrowing the inner exception lets callers catch the
                // constructor's own exception type. Exceptions raised directly in the try block,
                // such as the version ArgumentException, are not caught here.
                throw t.InnerException;
            }
        }


        /// <summary>
        /// Uses the identifier's service credentials; the proxy-server credentials are still taken
        /// from the identifier in the next overload.
        /// </summary>
        public static CrmDiscoveryServiceProxy CreateDiscoveryServiceProxy(ICrmIdentifier crmIdentifier) {
            return CreateDiscoveryServiceProxy(crmIdentifier, crmIdentifier.CrmServiceCredentials);
        }

        /// <summary>
        /// Creates a proxy to access the Microsoft CRM objects.
        /// </summary>
        public static CrmDiscoveryServiceProxy CreateDiscoveryServiceProxy(ICrmIdentifier crmIdentifier, NetworkCredential credential) {
            string discoveryUrl = crmIdentifier.CrmDiscoveryServiceUrl;
            // An empty or missing discovery URL falls back to the organization service URL, e.g. a
            // null CrmDiscoveryServiceUrl uses CrmServiceUrl. Either string must be an absolute
            // URI, or the Uri constructor throws UriFormatException.
            Uri crmUri = string.IsNullOrEmpty(discoveryUrl) ? new Uri(crmIdentifier.CrmServiceUrl) : new Uri(discoveryUrl);
            return CreateDiscoveryServiceProxy(crmIdentifier.CrmVersion, crmUri, credential, crmIdentifier.ProxyServerCredentials);
        }

        /// <summary>
        /// Creates a proxy to access the Microsoft CRM objects.
        /// </summary>
        public static CrmDiscoveryServiceProxy CreateDiscoveryServiceProxy(MSCrmVersion version, Uri uri, NetworkCredential credentials) {
            // No proxy-server credentials are passed on.
            return CreateDiscoveryServiceProxy(version, uri, credentials, null);
        }

        /// <summary>
        /// Creates a proxy to access the Microsoft CRM objects.
        /// </summary>
        public static CrmDiscoveryServiceProxy CreateDiscoveryServiceProxy(MSCrmVersion version, Uri uri, NetworkCredential credentials, NetworkCredential proxyCredentials) {
            try {

                string assemblyQualifiedTypeName;
                switch (version) {
                    case MSCrmVersion.Version40:
                    case MSCrmVersion.Version45:
                    case MSCrmVersion.Version50:
                    case MSCrmVersion.Version51:
                    case MSCrmVersion.Version60:
                        assemblyQualifiedTypeName = "Renlerio.MSCrm.Core.Sdk.Crm50.CrmDiscoveryServiceProxyImpl, Renlerio.MSCrm.Core.Sdk.Crm50";
                        break;
                    case MSCrmVersion.CrmOnline:
                        assemblyQualifiedTypeName = "Renlerio.MSCrm.Core.Sdk.CrmPreview.CrmDiscoveryServiceProxyImpl, Renlerio.MSCrm.Core.Sdk.CrmPreview";
                        break;
                    default: throw new ArgumentException("Unexpected CRM version.");
                }

                var type = Type.GetType(assemblyQualifiedTypeName);
                if (null == type)
                    throw new InvalidOperationException("Unable to create CRM discovery proxy; missing dependency.  Expected type: " + assemblyQualifiedTypeName);

                // Discovery implementations are constructed from the URI and both credentials
                // rather than from an identifier, and receive no identification mode.
                var proxy = (ICrmDiscoveryServiceProxy)Activator.CreateInstance(type, uri, credentials, proxyCredentials);
                return new CrmDiscoveryServiceProxy(proxy);
            }
            catch (TargetInvocationException t) {
                throw t.InnerException;
            }
        }


        /// <summary>
        /// Uses the identifier's service credentials.
        /// </summary>
        public static CrmMetadataServiceProxy CreateMetadataServiceProxy(ICrmIdentifier crmIdentifier) { return CreateMetadataServiceProxy(crmIdentifier, crmIdentifier.CrmServiceCredentials); }

        /// <summary>
        /// Creates a proxy to access the Microsoft CRM objects.
        /// </summary>
        public static CrmMetadataServiceProxy CreateMetadataServiceProxy(ICrmIdentifier crmIdentifier, NetworkCredential credentials) {
            try {

                string assemblyQualifiedTypeName;
                switch (crmIdentifier.CrmVersion) {
                    case MSCrmVersion.Version40:
                    case MSCrmVersion.Version45:
                    case MSCrmVersion.Version50:
                    case MSCrmVersion.Version51:
                    case MSCrmVersion.Version60:
                        assemblyQualifiedTypeName = "Renlerio.MSCrm.Core.Sdk.Crm50.CrmMetadataServiceProxyImpl, Renlerio.MSCrm.Core.Sdk.Crm50";
                        break;
                    case MSCrmVersion.CrmOnline:
                        assemblyQualifiedTypeName = "Renlerio.MSCrm.Core.Sdk.CrmPreview.CrmMetadataServiceProxyImpl, Renlerio.MSCrm.Core.Sdk.CrmPreview";
                        break;
                    default: throw new ArgumentException("Unexpected CRM version.");
                }

                var type = Type.GetType(assemblyQualifiedTypeName);
                if (null == type)
                    throw new InvalidOperationException("Unable to create CRM metadata proxy; missing dependency.  Expected type: " + assemblyQualifiedTypeName);

                // Metadata implementations take only the identifier and the credentials.
                var proxy = (ICrmMetadataServiceProxy)Activator.CreateInstance(type, crmIdentifier, credentials);
                return new CrmMetadataServiceProxy(proxy);
            }
            catch (TargetInvocationException t) {
                throw t.InnerException;
            }
        }


        // ************************************************************************
        #region Private Static Access Methods
        private static CrmUserIdentificationMode resolveUserIdentificationMode(NetworkCredential credentials, CrmUserIdentificationMode orig) {
            // Null credentials are rejected up front because the AutoDetect branch below compares
            // them and reads the user name.
            if (null == credentials) throw new ArgumentNullException("credentials", "Invalid CRM service credentials; cannot be NULL.");

            // A null mode defaults to WhoAmI; any mode other than AutoDetect, including
            // ExplicitUserMode, is returned unchanged.
            var mode = orig ?? CrmUserIdentificationMode.WhoAmI;
            // With AutoDetect and explicit credentials but an empty user name, the mode becomes
            // WhoAmI.
            if (orig is AutoDetectUserMode) {
                // If we're using the network defined credentials:
                if (credentials == CredentialCache.DefaultNetworkCredentials || credentials == CredentialCache.DefaultCredentials) mode = CrmUserIdentificationMode.WhoAmI;

                // Else we will use either WhoAmI or Lookup, depending upon our settings -- which we only use if there are
                // supplied credentials.
                else if (!string.IsNullOrEmpty(credentials.UserName)) {
                    // Lookup is chosen only when the setting is on and a user name was supplied.
                    // If reading the setting throws, the mode falls back to WhoAmI instead of
                    // failing proxy creation.
                    try { mode = MSCrmSettings.Auth_IdentifyCaller ? CrmUserIdentificationMode.Lookup : CrmUserIdentificationMode.WhoAmI; }
                    catch (Exception) { mode = CrmUserIdentificationMode.WhoAmI; }
                }
                else mode = CrmUserIdentificationMode.WhoAmI;
            }

            // For AutoDetect the result is therefore always WhoAmI or Lookup. Default network
            // credentials give WhoAmI, as does an empty user name; the default credentials are
            // compared by reference to the cached instances.
            return mode;
        }
        #endregion
    } // End of CrmServiceProxyFactory
}
