/*
 * Wraps an ICrmMetadataServiceProxy and forwards each call, Dispose included, to it unchanged.
 * Only code in the same assembly can create one, and the wrapped proxy stays reachable through
 * ActualProxy.
 */
using System;
using System.Collections.Generic;
using Renlerio.MSCrm.Core.Types;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Defines a CRM metadata service proxy.
    /// </summary>
    public sealed class CrmMetadataServiceProxy : IDisposable
    {
        /// <summary>
        /// Never replaced after construction; a null proxy passed in would make each forwarding
        /// call throw NullReferenceException.
        /// </summary>
        private readonly ICrmMetadataServiceProxy _actualProxy;

        /// <exclude/>
        internal CrmMetadataServiceProxy(ICrmMetadataServiceProxy proxy)
        {
            _actualProxy = proxy;
        }

        #region IDisposable Members
        /// <exclude/>
        public void Dispose()
        {
            // Disposes the wrapped proxy too, so ActualProxy is disposed once this wrapper is.
            _actualProxy.Dispose();
        }
        #endregion

        #region ICrmMetadataServiceProxy Members

        /// <exclude/>
        public ICrmMetadataServiceProxy ActualProxy { get { return _actualProxy; } }

        /// <exclude/>
        public object Execute(object request)
        {
            // Request and result are untyped objects passed straight through, with no casting
            // here.
            return _actualProxy.Execute(request);
        }

        /// <exclude/>
        public CrmEntityMetadata GetEntityMetadata(CrmName entityName, CrmMetadataItems metadataItems)
        {
            return _actualProxy.GetEntityMetadata(entityName, metadataItems);
        }

        /// <exclude/>
        public IEnumerable<CrmEntityMetadata> GetAllEntitiesMetadata()
        {
            return _actualProxy.GetAllEntitiesMetadata();
        }

        /// <exclude/>
        public CrmOptionSetMetadata GetOptionSetMetadata(CrmName entityName, string attributeName)
        {
            return _actualProxy.GetOptionSetMetadata(entityName, attributeName);
        }

        /// <exclude/>
        public CrmRelationshipMetadataBase GetRelationshipMetadata(string relationshipName)
        {
            return _actualProxy.GetRelationshipMetadata(relationshipName);
        }

        #endregion
    }
}
