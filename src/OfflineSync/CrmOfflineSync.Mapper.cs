/*
 * Client side of an offline sync web service, plus the data it returns. OfflineServiceWse is a
 * SOAP client that can only be built through CreateProxy, which checks the URL, picks credentials
 * and optionally sets a proxy server. Each service method passes its arguments to Invoke under a
 * fixed operation name and casts the first result. InitializeSync returns a SynchronizationData
 * whose SessionToken is the kind of value that RetrieveFile, UpdateWebConfiguration,
 * SubmitOfflineConfiguration and Done take. SynchronizationData holds file headers and server
 * settings read from XML; removing a header only marks it Deleted, and every lookup and list hides
 * deleted and null entries.
 */
using System;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Renlerio.Common.Network;
using Renlerio.RegexLib.Common;

namespace Renlerio.MSCrm.Core.OfflineSync
{
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="http://renlerio.com/webservices/2008/crmofflinesync")]
    public class OfflineServiceWse : Microsoft.Web.Services2.WebServicesClientProtocol {
        
        /// <remarks/>
        private OfflineServiceWse(string url, System.Net.NetworkCredential credentials) {
            // Private, so CreateProxy is the only way to get an instance and its URL check cannot
            // be bypassed.
            base.Url = url;
            base.Credentials = credentials;
            // Each instance gets its own cookie container; without one, cookies the server sends
            // back are not kept for later calls on the same proxy.
            base.CookieContainer = new System.Net.CookieContainer();
        }

        /// <summary>
        /// Creates a proxy instance of the offline sync service.
        /// </summary>
        /// <param name="offlineSyncServiceUrl"></param>
        /// <param name="proxyCredentials"></param>
        /// <returns></returns>
        public static OfflineServiceWse CreateProxy(string offlineSyncServiceUrl, ProxyCredential proxyCredentials)
        {
            // Uses the default network credentials of the running process, meaning the current
            // Windows identity.
            return CreateProxy(offlineSyncServiceUrl, System.Net.CredentialCache.DefaultNetworkCredentials, proxyCredentials);
        }

        /// <summary>
        /// An invalid URL throws ArgumentException before any object is created. A null credentials
        /// argument falls back to the default network credentials.
        /// </summary>
        internal static OfflineServiceWse CreateProxy(string offlineSyncServiceUrl, NetworkCredential credentials, ProxyCredential proxyCredentials)
        {
            // Only URLs that the RegFullUrl pattern matches are accepted.
            if (new RegFullUrl().IsMatch(offlineSyncServiceUrl))
            {
                var service = new OfflineServiceWse(offlineSyncServiceUrl, credentials ?? System.Net.CredentialCache.DefaultNetworkCredentials);
                // When proxyCredentials is null, the Proxy property is left as the base class set
                // it.
                if (proxyCredentials != null) service.Proxy = NetworkHelper.GetProxyServer(proxyCredentials);
                return service;
            }
            throw new ArgumentException("Invalid Offline Sync Service Url specification.");
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/GetOfflineSyncServiceState", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetOfflineSyncServiceState() {
            // Invoke returns the operation's return value at index 0 of the results array, so the
            // cast of results[0] must match the declared response type.
            object[] results = this.Invoke("GetOfflineSyncServiceState", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/GetOfflineSyncVersion", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetOfflineSyncVersion() {
            object[] results = this.Invoke("GetOfflineSyncVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/GetProperty", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetProperty(string propertyName) {
            // Arguments are passed in the order the SOAP operation declares them.
            object[] results = this.Invoke("GetProperty", new object[] {
                        propertyName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/InitializeSync", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("data", IsNullable=true)]
        public SynchronizationData InitializeSync(string initDataString) {
            // The returned data carries the SessionToken that the token-taking operations accept.
            object[] results = this.Invoke("InitializeSync", new object[] {
                        initDataString});
            return ((SynchronizationData)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/KeepAlive", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("data", IsNullable=true)]
        public void KeepAlive() {
            // Returns nothing; any result the server sends is discarded.
            this.Invoke("KeepAlive", new object[0]);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/Done", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("data", IsNullable=true)]
        public void Done(System.Guid sessionToken) {
            // Takes the same kind of session token as RetrieveFile and the configuration calls.
            this.Invoke("Done", new object[] {
                        sessionToken});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/RetrieveFile", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RetrieveFile(System.Guid sessionToken, System.Guid fileId) {
            // The file content comes back as a single string.
            object[] results = this.Invoke("RetrieveFile", new object[] {
                        sessionToken,
                        fileId});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/UpdateWebConfiguration", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ConfigExchange UpdateWebConfiguration(System.Guid sessionToken, ConfigExchange clientConfig) {
            // Sends the client configuration and returns the server's ConfigExchange.
            object[] results = this.Invoke("UpdateWebConfiguration", new object[] {
                        sessionToken,
                        clientConfig});
            return ((ConfigExchange)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://renlerio.com/webservices/2008/crmofflinesync/SubmitOfflineConfiguration", RequestNamespace="http://renlerio.com/webservices/2008/crmofflinesync", ResponseNamespace="http://renlerio.com/webservices/2008/crmofflinesync", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SubmitOfflineConfiguration(System.Guid sessionToken, string fileName) {
            this.Invoke("SubmitOfflineConfiguration", new object[] {
                        sessionToken,
                        fileName});
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute("data")]
    public sealed class SynchronizationData
    {
        /// <summary>
        /// Incremented by RemoveHeader once for each header newly marked deleted.
        /// </summary>
        int _deletedCount = 0;
        FileHeader[] _fileHeaders;
        ServerSetting[] _settings;
        /// <summary>
        /// Built on first use and then kept, so later changes to Internal_Files do not reach it.
        /// </summary>
        Dictionary<Guid, FileHeader> _catalogByGuid;
        /// <summary>
        /// Keyed by lowercased client file path and built on first use, like the id catalog.
        /// </summary>
        Dictionary<string, FileHeader> _catalogByPath;

        #region Properties

        /// <remarks/>
        public SynchronizationData()
        {
            // the default constructor
        }

        /// <remarks/>
        public SynchronizationData(Guid sessionToken, FileHeader[] headers, ServerSetting[] settings)
        {
            // The array is stored as given, so later changes the caller makes to it show through.
            SessionToken = sessionToken;
            _fileHeaders = headers;
            _settings = settings;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("token")]
        public Guid SessionToken { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("syncAllowed")]
        public bool SyncAllowed { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("headers")]
        [System.Xml.Serialization.XmlArrayItemAttribute("header", typeof(FileHeader))]
        public FileHeader[] Internal_Files
        {
            // Exposes the raw array, with deleted and null entries included, so the serializer
            // writes every header.
            get { return (_fileHeaders); }
            set { _fileHeaders = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("settings")]
        [System.Xml.Serialization.XmlArrayItemAttribute("setting", typeof(ServerSetting))]
        public ServerSetting[] Internal_Settings
        {
            get { return (_settings); }
            set { _settings = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int FileCount
        {
            // Counts every slot, including deleted and null ones; the int indexer can therefore
            // return null for an index below this count.
            get { return (_fileHeaders.Length); }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FileHeader this[int index]
        {
            get
            {
                // For example, with three headers, index 3 or -1 returns null instead of throwing.
                if ((index < 0) || (index >= _fileHeaders.Length)) return (null);
                FileHeader header = _fileHeaders[index];
                // A null slot and a header marked deleted are both reported as null.
                return ((header == null) || (header.Deleted)) ? null : header;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FileHeader this[Guid fileId]
        {
            get
            {
                // The first id lookup builds the catalog from all non-null headers.
                if (_catalogByGuid == null) catalogFilesByGuid();
                FileHeader header;
                // A missing id leaves header null, so the method returns null.
                _catalogByGuid.TryGetValue(fileId, out header);
                return ((header == null) || (header.Deleted)) ? null : header;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FileHeader this[string relativePath]
        {
            get
            {
                // A null path returns null before the catalog is built.
                if (relativePath == null) return (null);
                if (_catalogByPath == null) catalogFilesByPath();
                FileHeader header;
                // The path is lowercased to match the catalog keys, so "A\B.txt" and "a\b.txt"
                // find the same header.
                _catalogByPath.TryGetValue(relativePath.ToLower(), out header);
                return ((header == null) || (header.Deleted)) ? null : header;
            }
        }

        #endregion

        #region Methods

        /// <remarks/>
        public void RemoveHeader(FileHeader header)
        {
            // Does nothing for null or already deleted headers, so each header is counted once.
            // The header stays in the array and the catalogs and is only hidden by the Deleted
            // flag.
            if ((header != null) && (!header.Deleted))
            {
                header.Deleted = true;
                _deletedCount++;
            }
        }

        /// <remarks/>
        public Guid[] GetFileList()
        {
            // Ids are returned in the order of the headers array; null slots are skipped.
            return _fileHeaders.Cast<FileHeader>().Where(header => header != null && !header.Deleted).Select(header => header.FileId).ToArray();
        }

        /// <remarks/>
        public FileHeader[] GetFiles()
        {
            // Returns a new array of the headers that are live (non-null and not deleted), in
            // their original order.
            return _fileHeaders.Cast<FileHeader>().Where(header => header != null && !header.Deleted).ToArray();
        }

        /// <remarks/>
        public FileHeader[] GetPublishFiles()
        {
            // Keeps only live headers whose TargetFolder equals this exact text; the comparison is
            // ordinal and case-sensitive.
            return _fileHeaders.Where(header => header != null && !header.Deleted && header.TargetFolder.Equals(@"offlinesync\publisharchives")).ToArray();
        }

        /// <remarks/>
        public ServerSetting[] GetSettings()
        {
            // ToArray returns a copy, so changing the result does not affect the stored settings.
            return _settings.ToArray();
        }

        #endregion

        #region Privates

        /// <summary>
        /// Called lazily from the Guid indexer.
        /// </summary>
        private void catalogFilesByGuid()
        {
            _catalogByGuid = new Dictionary<Guid, FileHeader>();
            // Dictionary.Add throws ArgumentException when two headers share a FileId, so ids must
            // be unique among all headers, deleted ones included. Null slots are skipped.
            foreach (FileHeader header in _fileHeaders) if (header != null) _catalogByGuid.Add(header.FileId, header);
        }

        /// <summary>
        /// Called lazily from the string indexer; the key is built from each header's
        /// GetClientFilePath result.
        /// </summary>
        private void catalogFilesByPath()
        {
            _catalogByPath = new Dictionary<string, FileHeader>();
            // Keys are the lowercased client file paths. Two headers whose paths differ only in
            // case collide, and Add throws ArgumentException. Null slots are skipped.
            foreach (FileHeader header in _fileHeaders) if (header != null) _catalogByPath.Add(header.GetClientFilePath().ToLower(), header);
        }

        #endregion
    }
}
