#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.Query;
using Renlerio.MSCrm.Core.Query;
using Renlerio.MSCrm.Core.Sys;
#endregion

namespace Renlerio.MSCrm.Core {
	/// <summary>
	/// This object encapsulates the services provided by the <see cref="ICrmServiceProxy" /> object, although most 
	/// have been conveniently overridden to allow for various optional parameters.
	/// </summary>
	public sealed class CrmServiceProxy : IDisposable, ICrmServiceProxyCallerImpersonator {
        // ************************************************************************
        #region Constructors

        /// <summary>
        /// Wraps the <see cref="CrmServiceProxy" /> implementation class
        /// constructor, which is non-public and instantiated by <see cref="CrmServiceProxyFactory" />.
        /// </summary>
        internal CrmServiceProxy(ICrmServiceProxy proxy) { ActualProxy = proxy; }

        #endregion


        // ************************************************************************
        #region Public Properties

        /// <summary>
        /// Retrieves the underlying proxy instance, from which this instance is derived.
        /// </summary>
        public ICrmServiceProxy ActualProxy { get; private set; }

		/// <summary>
		/// The GUID value representing the user's security identifier SID).
		/// </summary>
		public Guid UserId { get { return ActualProxy.UserId; } }

        /// <summary>
        /// Gets the <see cref="ICrmIdentifier" /> through which this 
        /// instance has been created.
        /// </summary>
        public ICrmIdentifier CrmIdentifier { get { return ActualProxy.CrmIdentifier; } }

		#endregion


		// ************************************************************************
		#region Methods

		/// <summary>
		/// Extends the <see cref="IOrganizationService"/> by allowing a query expression to be specified to but the set of returned columns still.
		/// </summary>
		public CrmEntity RetrieveEntity(CrmName entityName, Guid entityId, IEnumerable<string> columns = null, CrmServiceProxyCallContext callContext = null) {
			// A null column list is passed through as null rather than an empty array, so the
			// underlying proxy decides what null means; an empty list becomes a zero-length array.
			return ActualProxy.Retrieve(entityName, entityId, (columns != null ? columns.ToArray() : null), callContext);
		}

		/// <summary>
		/// Extends the <see cref="IOrganizationService"/> by allowing a query expression to be specified to but the set of returned columns still.
		/// </summary>
		public CrmEntity RetrieveEntity(CrmEntityIdentifier entityIdentifier, IEnumerable<string> columns = null, CrmServiceProxyCallContext callContext = null) {
			// Same column handling as the name-and-id overload: null stays null, anything else is
			// materialized once with ToArray.
			return ActualProxy.Retrieve(entityIdentifier, (columns != null ? columns.ToArray() : null), callContext);
		}

		/// <summary>
		/// Extends the <see cref="IOrganizationService"/> by allowing a query expression to be specified to but the set of returned columns still.
		/// </summary>
		public CrmEntity[] RetrieveWhere(CrmName entityName, CrmConditionExpression condition, IEnumerable<string> columns = null) {
			// Unlike RetrieveEntity, a null column list here means every column via
			// CrmColumnSet.All, so callers that pass nothing get full records.
			var query = new CrmQueryExpression(entityName, (columns == null ? CrmColumnSet.All : new CrmColumnSet(columns.ToArray()))) {
				// The single condition is wrapped in a one-element filter, so this overload is
				// equivalent to the multi-condition one with a list of one.
				Criteria = new CrmFilterExpression(new[] { condition })
			};

			// Query returns every match as an array with no paging; use QueryPaged when the result
			// set can be large.
			return ActualProxy.Query(query);
		}

		/// <summary>
		/// Extends the <see cref="IOrganizationService"/> by allowing a query expression to be specified to but the set of returned columns still.
		/// </summary>
		public CrmEntity[] RetrieveWhere(CrmName entityName, IEnumerable<CrmConditionExpression> conditions, IEnumerable<string> columns = null) {
			// Conditions are handed to the filter unenumerated; a lazy sequence is evaluated by
			// the filter, not here.
			var query = new CrmQueryExpression(entityName, (columns == null ? CrmColumnSet.All : new CrmColumnSet(columns.ToArray()))) { Criteria = new CrmFilterExpression(conditions) };

			return ActualProxy.Query(query);
		}

		/// <summary>
		/// Extends the <see cref="IOrganizationService"/> by allowing a query expression to be specified to but the set of returned columns still.
		/// </summary>
		public CrmEntity[] RetrieveWhere(CrmName entityName, CrmFilterExpression filter, IEnumerable<string> columns = null) {
			// The caller's filter is used as is, so a null filter leaves Criteria unset.
			var query = new CrmQueryExpression(entityName, (columns == null ? CrmColumnSet.All : new CrmColumnSet(columns.ToArray()))) { Criteria = filter };

			return ActualProxy.Query(query);
		}

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Guid SaveEntity(CrmEntity entity) { return SaveEntity(entity, null); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Task<Guid> SaveEntityAsync(CrmEntity entity, CancellationToken cancellationToken) { return SaveEntityAsync(entity, null, cancellationToken); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
        public Guid SaveEntity(CrmEntity entity, CrmServiceProxyCallContext callContext) { return ActualProxy.Save(entity, callContext); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
        public Task<Guid> SaveEntityAsync(CrmEntity entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken) { return ActualProxy.SaveAsync(entity, callContext, cancellationToken); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Guid SaveNative(object entity) { return SaveNative(entity, null); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Task<Guid> SaveNativeAsync(object entity, CancellationToken cancellationToken) { return SaveNativeAsync(entity, null, cancellationToken); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Guid SaveNative(object entity, CrmServiceProxyCallContext callContext) { return ActualProxy.SaveNative(entity, callContext); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Task<Guid> SaveNativeAsync(object entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken) { return ActualProxy.SaveNativeAsync(entity, callContext, cancellationToken); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
        public void DeleteEntity(CrmEntityIdentifier entityIdentifier, CrmServiceProxyCallContext callContext) { ActualProxy.Delete(entityIdentifier, callContext); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
        public Task DeleteEntityAsync(CrmEntityIdentifier entityIdentifier, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken) { return ActualProxy.DeleteAsync(entityIdentifier, callContext, cancellationToken); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public void DeleteEntity(CrmEntityIdentifier entityIdentifier) { DeleteEntity(entityIdentifier, null); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Task DeleteEntityAsync(CrmEntityIdentifier entityIdentifier, CancellationToken cancellationToken) { return DeleteEntityAsync(entityIdentifier, null, cancellationToken); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public void DeleteEntity(CrmName entityName, Guid entityId) { DeleteEntity(new CrmEntityIdentifier(entityName, entityId)); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public Task DeleteEntityAsync(CrmName entityName, Guid entityId, CancellationToken cancellationToken) { return DeleteEntityAsync(new CrmEntityIdentifier(entityName, entityId), cancellationToken); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
        public void DeleteEntity(CrmName entityName, Guid entityId, CrmServiceProxyCallContext callContext) { DeleteEntity(new CrmEntityIdentifier(entityName, entityId), callContext); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
        public Task DeleteEntityAsync(CrmName entityName, Guid entityId, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken) { return DeleteEntityAsync(new CrmEntityIdentifier(entityName, entityId), callContext, cancellationToken); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public void DeleteEntity(CrmEntity entity) { DeleteEntity(entity.GetIdentifier()); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public Task DeleteEntityAsync(CrmEntity entity, CancellationToken cancellationToken) { return DeleteEntityAsync(entity.GetIdentifier(), cancellationToken); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public void DeleteEntity(CrmEntity entity, CrmServiceProxyCallContext callContext) { DeleteEntity(entity.GetIdentifier(), callContext); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public Task DeleteEntityAsync(CrmEntity entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken) { return DeleteEntityAsync(entity.GetIdentifier(), callContext, cancellationToken); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public string QueryFetch(string fetchXml) { return ActualProxy.QueryFetch(fetchXml); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmEntity[] Query(object query) { return ActualProxy.Query(query); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public CrmEntityPage QueryPaged(object query) { return ActualProxy.QueryPaged(query); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmEntityPage QueryPaged(SimpleQuery query) { return ActualProxy.QueryPaged(query); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public object QueryNative(object query) { return ActualProxy.QueryNative(query); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmResponse Execute(object request) { return ActualProxy.Execute(request, null); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmResponse Execute(object request, CrmServiceProxyCallContext callContext) { return ActualProxy.Execute(request, callContext); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmResponse ExecuteMultiple(IEnumerable<object> requests, CrmExecuteMultipleSettings settings) { return ActualProxy.ExecuteMultiple(requests, settings, null); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmResponse ExecuteMultiple(IEnumerable<object> requests, CrmExecuteMultipleSettings settings, CrmServiceProxyCallContext callContext) { return ActualProxy.ExecuteMultiple(requests, settings, callContext); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmResponse ExecuteTransaction(IEnumerable<object> requests) { return ActualProxy.ExecuteTransaction(requests, null); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public CrmResponse ExecuteTransaction(IEnumerable<object> requests, CrmServiceProxyCallContext callContext) { return ActualProxy.ExecuteTransaction(requests, callContext); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public object ExecuteNative(object request) { return ActualProxy.ExecuteNative(request, null); }

        /// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
        /// </summary>
        public object ExecuteNative(object request, CrmServiceProxyCallContext callContext) { return ActualProxy.ExecuteNative(request, callContext); }

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public ICrmServiceProxyHelper Helper { get { return ActualProxy.Helper; } }

		/// <summary>
		/// Provides access to <see cref="SysWorker" /> methods, which are helper routines which invoke proxies and
        /// hide the database details.
		/// </summary>
		public SysWorker Sys { get { return _sys ?? (_sys = new SysWorker(this)); } }
        /// <summary>
        /// Created on first access of Sys and then reused; the lazy assignment has no lock, so two
        /// threads reading Sys at once may each build a SysWorker.
        /// </summary>
        private SysWorker _sys;

		/// <summary>
        /// Transparent proxy for <see cref="ICrmServiceProxy" /> object.
		/// </summary>
		public void ApplyOAuthHeaderToken(string oAuthToken) { ActualProxy.ApplyOAuthHeaderToken(oAuthToken); }

		/// <summary>
		/// Transparent proxy for <see cref="ICrmServiceProxyCallerImpersonator" /> interface.
		/// </summary>
		void ICrmServiceProxyCallerImpersonator.SetCallerId(Guid callerId) { ((ICrmServiceProxyCallerImpersonator)ActualProxy).SetCallerId(callerId); }

		/// <summary>
		/// Transparent proxy for <see cref="ICrmServiceProxyCallerImpersonator" /> interface.
		/// </summary>
		void ICrmServiceProxyCallerImpersonator.RestoreCallerId() { ((ICrmServiceProxyCallerImpersonator)ActualProxy).RestoreCallerId(); }
		#endregion


		// ************************************************************************
		#region IDisposable Methods
		/// <summary>
		/// Technically, this serves no purpose (only dispoases the associated <see cref="ICrmServiceProxy" /> instance).
		/// </summary>
		public void Dispose() { ActualProxy.Dispose(); }
		#endregion
	}
}
