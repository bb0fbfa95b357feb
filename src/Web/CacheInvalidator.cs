/*
 * Asks the configurator website to drop the cache named by a token, logging and rethrowing any
 * failure.
 */
#region Usings
using System;
using System.Net;
using Renlerio.Common.Network;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
#endregion

namespace Renlerio.MSCrm.Core.Web {
    public static class CacheInvalidator {
        public static void InvalidateCache(CrmConfiguratorIdentifier cfgId, CacheInvalidatorToken token) {
            // The token's string form is appended unencoded as the target query value.
            string url = cfgId.GetUrl(IdentifierPathUrl.CfgWebSiteUrl) + @"/site/pages/CacheInvalidator.ashx?target=" + token;

            try
            {
                var webResponse = WebHelper.InvokeWebRequest(url, cfgId.ServiceCredential, cfgId.ProxyCredential);
                if (webResponse != HttpStatusCode.OK)
                    throw new Exception(string.Format("Unexpected response code: ({0}) {1}", (int)webResponse, webResponse));
            }
            catch (Exception ex) {
                // Non-OK statuses are thrown inside the try, so they too are logged, with the
                // token substituted for the placeholder, and are rewrapped keeping the original
                // message.
                const string errorMsg = "Unable to invalidate ?? cache.";
                Log.WriteException(ex, errorMsg.Replace("??", token.ToString()));
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
