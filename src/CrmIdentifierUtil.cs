/*
 * Validates the configurator website URL and the CRM URL, and reads a named property from the
 * configurator's offline service. Each check method either returns true or throws, so callers
 * never see false. A null or empty URL raises InvalidUrlException, and a non-empty URL that fails
 * the full-URL regex raises MalformedUrlException.
 */
#region Usings
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.OfflineSync;
using Renlerio.RegexLib.Common;
#endregion

namespace Renlerio.MSCrm.Core {
    public static class CrmIdentifierUtil {
        #region Private Methods
        private static string getProperty(CrmConfiguratorIdentifier identifier, string propertyName)
        {
            // A new proxy is built for each call and is disposed by the using block once the
            // property has been read.
            using (var proxy = OfflineServiceWse.CreateProxy(identifier.GetConfiguratorOfflineServicesUrl(), identifier.ServiceCredential, identifier.ProxyCredential))
            {
                return proxy.GetProperty(propertyName);
            }
        }

        #endregion

        #region External Public Methods

        public static bool CheckCfgUrl(CrmConfiguratorIdentifier identifier)
        {
            const bool isBlank = true;
            string url = identifier.GetUrl(IdentifierPathUrl.CfgWebSiteUrl);

            // The blank test runs first, so a null or empty URL never reaches the regex and is
            // reported as blank rather than malformed.
            if (string.IsNullOrEmpty(url))
                throw new InvalidUrlException(isBlank, "Please enter a valid Renlerio CPQ website URL.");

            if (!isUrlWellFormed(url))
                throw new MalformedUrlException(url, "Please enter a valid Renlerio CPQ website URL.");
                
            return true;
        }


        public static bool CheckCrmUrl(CrmIdentifier identifier)
        {
            const bool isBlank = true;
            string crmUrl = identifier.CrmUrl;

            if (string.IsNullOrEmpty(crmUrl))
                throw new InvalidUrlException(isBlank, "Please enter a valid Microsoft CRM URL.");

            if (!isUrlWellFormed(crmUrl))
                throw new MalformedUrlException(crmUrl, "Please enter a valid Microsoft CRM URL.");

            return true;
        }
        #endregion

        #region Private Methods
        private static bool isUrlWellFormed(string url)
        {
            return new RegFullUrl().IsMatch(url);
        }
        #endregion
    }

}
