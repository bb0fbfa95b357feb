using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renlerio.Common;
using Renlerio.MPC.Common.Integration.Query;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Common interface for all CRM proxy types.
    /// </summary>
    public interface ICrmProxyBase : IDisposable
    {
        /// <summary>
        /// Gets the CRM version determined for the connected server instance.
        /// </summary>
        /// <value>The CRM version detected of the current instance. (Field: <see cref="CrmVersion"/>)</value>
        MSCrmVersion CrmVersion { get; }

        /// <summary>
        /// Gets the CRM identifier object of the proxied MS CRM server instance.
        /// </summary>
        /// <value>The CRM identifier. (Field: <see cref="CrmIdentifier"/>)</value>
        ICrmIdentifier CrmIdentifier { get; }

        /// <summary>
        /// Gets the service URI the proxy is connected to.
        /// </summary>
        /// <value>The service URI. (Field: <see cref="ServiceUri"/>)</value>
        Uri ServiceUri { get; }
    }

    /// <summary>
    /// Interface for service proxies that provide a multi-version MSCRM web service for client applications
    /// (e.g. CRM 2005+, 64-bit, Windows and E-mail/Partner Portal/Customer Portal authentication methods).
    /// </summary>
    public interface ICrmServiceProxy : ICrmProxyBase
    {
        /// <summary>
        /// Gets the active system user id for operations by this service proxy. For the system proxy it is the user id of
        /// the service account; otherwise the user id of the impersonation. (Field: <see cref="UserId"/>)
        /// </summary>
        /// <value>
        /// The user id.
        /// </value>
        Guid UserId { get; }

        /// <summary>
        /// Gets the Web API proxy. (Field: <see cref="WebApiProxy"/>)
        /// </summary>
        /// <value>
        /// The web API proxy.
        /// </value>
        ICrmServiceProxy WebApiProxy { get; }

        /// <summary>
        /// Tell an activated service proxy to start using the OAuth Authentication header for all future requests.
        /// <remarks>
        /// NOTE: this control only applies to the phisical types ("loaded assembly versions") that are explicitly supporting
        /// the OAuth Authentication. All other types that are not supporting this url authentication method must throw exception.
        /// </remarks>
        /// </summary>
        /// <param name="oAuthToken">The OAuth token.</param>
        void ApplyOAuthHeaderToken(string oAuthToken);

        /// <summary>
        /// Retrieves the crm entity instance identified by the specified columns.
        /// </summary>
        /// <remarks>
        /// NOTE: currently only attribute mapping is supported. So, columns must correspond to a mapped attribute bundle.
        /// </remarks>
        /// <param name="entityIdentifier">The crm entity identifier.</param>
        /// <param name="columns">The columns/mapped attributes to be fetched.</param>
        /// <returns>The the requested entity with columns possibly populated.</returns>
        CrmEntity Retrieve(CrmEntityIdentifier entityIdentifier, string[] columns);

        /// <summary>
        /// Retrieves the crm entity instance identified by the specified columns.
        /// </summary>
        /// <remarks>
        /// NOTE: currently only attribute mapping is supported. So, columns must correspond to a mapped attribute bundle.
        /// </remarks>
        /// <param name="entityIdentifier">The crm entity identifier.</param>
        /// <param name="columns">The columns/mapped attributes to be fetched.</param>
        /// <param name="callContext">The crm service proxy call context object.</param>
        /// <returns>The the requested entity with columns possibly populated.</returns>
        CrmEntity Retrieve(CrmEntityIdentifier entityIdentifier, string[] columns, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Retrieves the crm entity instance identified by the specified columns.
        /// </summary>
        /// <remarks>
        /// NOTE: currently only attribute mapping is supported. So, columns must correspond to a mapped attribute bundle.
        /// </remarks>
        /// <param name="entityName">Crm entity name of the entity type.</param>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="columns">The columns/mapped attributes to be fetched.</param>
        /// <returns>The the requested entity with columns possibly populated.</returns>
        CrmEntity Retrieve(CrmName entityName, Guid entityId, string[] columns);

        /// <summary>
        /// Retrieves the crm entity instance identified by the specified columns.
        /// </summary>
        /// <remarks>
        /// NOTE: currently only attribute mapping is supported. So, columns must correspond to a mapped attribute bundle.
        /// </remarks>
        /// <param name="entityName">Crm entity name of the entity type.</param>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="columns">The columns/mapped attributes to be fetched.</param>
        /// <param name="callContext">The crm service proxy call context object.</param>
        /// <returns>The the requested entity with columns possibly populated.</returns>
        CrmEntity Retrieve(CrmName entityName, Guid entityId, string[] columns, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Saves the specified crm entity instance. This may result an in-place update or creation of the entity instance.
        /// </summary>
        /// <param name="entity">The entity to be created or updated.</param>
        /// <returns>The guid of the newly created or existing updated record.</returns>
        Guid Save(CrmEntity entity);

        /// <summary>
        /// Saves the entity asynchronously.
        /// </summary>
        /// <param name="entity">The crm entity to be created/updated.</param>
        /// <param name="cancellationToken">My <see cref="CancellationToken"/>.</param>
        /// <returns>The id of the crm entity instance saved asynchronously.</returns>
        Task<Guid> SaveAsync(CrmEntity entity, CancellationToken cancellationToken);

        /// <summary>
        /// Saves the specified crm entity instance. This may result an in-place update or creation of the entity instance.
        /// </summary>
        /// <param name="entity">The entity to be created or updated.</param>
        /// <param name="callContext">The mock call context to be used for the call.</param>
        /// <returns>The guid of the newly created or existing updated record.</returns>
        Guid Save(CrmEntity entity, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Saves the entity asynchronously.
        /// </summary>
        /// <param name="entity">The crm entity to be created/updated.</param>
        /// <param name="callContext">The mock call context to be used for the call.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to be used.</param>
        /// <returns>The id of the crm entity instance saved asynchronously.</returns>
        Task<Guid> SaveAsync(CrmEntity entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken);

        /// <summary>
        /// Saves the specified entity in the CRM server. This operation is done on the provided native
        /// Crm Entity object as apposed to the Renlerio CRM Service Proxy Entity instance.
        /// This may result an in-place update or creation of the native crm entity instance.
        /// </summary>
        /// <param name="entity">The native entity to be created or updated.</param>
        /// <returns>The guid of the newly created or existing updated record.</returns>
        Guid SaveNative(object entity);

        /// <summary>
        /// Saves the native entity asynchronously.
        /// </summary>
        /// <param name="entity">The native crm entity to be created/updated.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to be used.</param>
        /// <returns>The id of the native crm entity instance saved asynchronously.</returns>
        Task<Guid> SaveNativeAsync(object entity, CancellationToken cancellationToken);

        /// <summary>
        /// Saves the specified entity in the CRM server. This operation is done on the provided native
        /// Crm Entity object as apposed to the Renlerio CRM Service Proxy Entity instance.
        /// This may result an in-place update or creation of the native crm entity instance.
        /// </summary>
        /// <param name="entity">The native entity to be created or updated.</param>
        /// <param name="callContext">The mock call context to be used for the call.</param>
        /// <returns>The guid of the newly created or existing updated record.</returns>
        Guid SaveNative(object entity, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Saves the native entity asynchronously.
        /// </summary>
        /// <param name="entity">The native crm entity to be created/updated.</param>
        /// <param name="callContext">The mock call context to be used for the call.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to be used.</param>
        /// <returns>The id of the native crm entity instance saved asynchronously.</returns>
        Task<Guid> SaveNativeAsync(object entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the specified crm entity record from the MS CRM server..
        /// </summary>
        /// <param name="entityIdentifier">The crm entity identifier.</param>
        void Delete(CrmEntityIdentifier entityIdentifier);

        /// <summary>
        /// Deletes the crm entity by its name and id asynchronously.
        /// </summary>
        /// <param name="entityIdentifier">The entity identifier.</param>
        /// <param name="cancellationToken">My cancellation token.</param>
        Task DeleteAsync(CrmEntityIdentifier entityIdentifier, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the crm entity by its identifier.
        /// </summary>
        /// <param name="entityIdentifier">The entity identifier.</param>
        /// <param name="callContext">The call context to be used for the delete operation.</param>
        void Delete(CrmEntityIdentifier entityIdentifier, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Deletes the crm entity by its name and id asynchronously.
        /// </summary>
        /// <param name="entityIdentifier">The entity identifier.</param>
        /// <param name="callContext">The call context to be used for the delete operation.</param>
        /// <param name="cancellationToken">My cancellation token.</param>
        Task DeleteAsync(CrmEntityIdentifier entityIdentifier, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the record from the CRM application by the name and identifier of the entity.
        /// </summary>
        /// <param name="entityName">Crm entity name of the entity type.</param>
        /// <param name="entityId">The id of the crm entity record.</param>
        /// <param name="callContext">The call context to be used for the delete operation.</param>
        void Delete(CrmName entityName, Guid entityId, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Deletes the crm entity by its name and id asynchronously.
        /// </summary>
        /// <param name="entityName">Crm entity name of the entity type.</param>
        /// <param name="entityId">The id of the crm entity record.</param>
        /// <param name="callContext">The call context to be used for the delete operation.</param>
        /// <param name="cancellationToken">My cancellation token.</param>
        Task DeleteAsync(CrmName entityName, Guid entityId, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the record from the CRM application by the name and identifier of the entity.
        /// </summary>
        /// <param name="entityName">Crm entity name of the entity type.</param>
        /// <param name="entityId">The id of the crm entity record.</param>
        void Delete(CrmName entityName, Guid entityId);

        /// <summary>
        /// Deletes the crm entity by its name and id asynchronously.
        /// </summary>
        /// <param name="entityName">Crm entity name of the entity type.</param>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="cancellationToken">My cancellation token.</param>
        Task DeleteAsync(CrmName entityName, Guid entityId, CancellationToken cancellationToken);

        /// <summary>
        /// Executes a query against the CRM server and get back the results as an array of crm entities.
        /// </summary>
        /// <param name="query">The query expression.</param>
        /// <returns>Array of crm entities fetched by the specified query.</returns>
        CrmEntity[] Query(object query);

        /// <summary>
        /// Executes a query written in FetchXml schema v1.
        /// </summary>
        /// <param name="fetchXml">The query text (full format including the root node).</param>
        /// <returns>The results of the query execution as a serialized string.</returns>
        string QueryFetch(string fetchXml);

        /// <summary>
        /// Executes a paged query against the CRM server and get back the results as an aggregate crm entity object.
        /// </summary>
        /// <param name="query">The query expression.</param>
        /// <returns>Entity page fetched for the specified query.</returns>
        CrmEntityPage QueryPaged(object query);

        /// <summary>
        /// Performs a query by the mapping the simple query's parameters against the CRM's entities/metadata.
        /// </summary>
        /// <param name="query">The simple query instance.</param>
        /// <returns>
        /// Crm entities result set as aggregate object containing the actual entities as well as some metadata.
        /// </returns>
        CrmEntityPage QueryPaged(SimpleQuery query);

        /// <summary>
        /// Executes a query against the CRM server and get back the results as an aggregate crm entity object
        /// in the native associated object such as a crm version specific CrmEntityCollection object.
        /// </summary>
        /// <param name="query">The query expression.</param>
        /// <returns>Entity page fetched for the specified query.</returns>
        object QueryNative(object query);

        /// <summary>
        /// Execute a crm request and return the response instance while exchanging data as Crm native entities.
        /// </summary>
        /// <remarks>
        /// This method is the underlying logic to <see cref="CrmServiceProxyCommonExtensions.Create"/>, 
        /// <see cref="CrmServiceProxyCommonExtensions.Update"/> and <see cref="CrmServiceProxyCommonExtensions.Delete"/>
        /// extension methods act together. 
        /// </remarks>
        /// <param name="request">The request instance.</param>
        /// <returns>The response instance.</returns>
        CrmResponse Execute(object request);

        /// <summary>
        /// Excertes a Crm native request with a specified call context.
        /// </summary>
        /// <param name="request">The crm request.</param>
        /// <param name="callContext">The call context to be used.</param>
        /// <returns>The Crm response object.</returns>
        CrmResponse Execute(object request, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Executes a collection of requests in a consistent, reliable manner while the the requests are hold in a transaction scope.
        /// <para>
        /// Supported requests are sent to the server in one or more bulk operations. Processing continues after encountering an error.
        /// </para>
        /// </summary>
        /// <param name="requests">The collection of requests.</param>
        /// <param name="settings">The execute catch settings.</param>
        /// <returns>Responses to each of the requests in the order they were received.</returns>
        /// <exception cref="CrmException">Thrown if the server returns an error for any request that was sent after the server reached the error limit count.</exception>
        CrmResponse ExecuteMultiple(IEnumerable<object> requests, CrmExecuteMultipleSettings settings);

        /// <summary>
        /// Executes a collection of requests in a consistent, reliable manner while the the requests are hold in a transaction scope
        /// with the specified call context object for all transactions.
        /// <para>
        /// Supported requests are sent to the server in one or more bulk operations. Processing continues after encountering an error.
        /// </para>
        /// </summary>
        /// <param name="requests">The collection of requests.</param>
        /// <param name="settings">The execute catch settings.</param>
        /// <param name="callContext">The call context of the operation.</param>
        /// <returns>Responses to each of the requests in the order they were received.</returns>
        /// <exception cref="CrmException">Thrown if the server returns an error for any request that was sent after the server reached the error limit count.</exception>
        CrmResponse ExecuteMultiple(IEnumerable<object> requests, CrmExecuteMultipleSettings settings, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Executes a collection of requests in a consistent and reliable manner, while treating the collection as a single transaction.
        /// </summary>
        /// <param name="requests">The collection of requests.</param>
        /// <param name="callContext">The call context of the operation.</param>
        /// <returns>Responses to each of the requests in the order they were received.</returns>
        /// <exception cref="CrmException">Thrown if the server returns an error for any request that was sent after the server reached the error limit count.</exception>
        CrmResponse ExecuteTransaction(IEnumerable<object> requests, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Executes a collection of requests in a consistent and reliable manner, while treating the collection as a single transaction.
        /// </summary>
        /// <param name="requests">The collection of requests.</param>
        /// <returns>Responses to each of the requests in the order they were received.</returns>
        /// <exception cref="CrmException">Thrown if the server returns an error for any request that was sent after the server reached the error limit count.</exception>
        CrmResponse ExecuteTransaction(IEnumerable<object> requests);

        /// <summary>
        /// Execute a crm request and return the response instance while exchanging data as Crm native entities.
        /// </summary>
        /// <remarks>
        /// This method is the underlying logic to <see cref="CrmServiceProxyCommonExtensions.Create"/>, 
        /// <see cref="CrmServiceProxyCommonExtensions.Update"/> and <see cref="CrmServiceProxyCommonExtensions.Delete"/>
        /// extension methods act together. 
        /// </remarks>
        /// <param name="request">The request instance.</param>
        /// <returns>The response instance.</returns>
        object ExecuteNative(object request);

        /// <summary>
        /// Execute a crm request and return the response instance with the specific call context while exchanging data as Crm native entities.
        /// </summary>
        /// <remarks>
        /// This method is the underlying logic to <see cref="CrmServiceProxyCommonExtensions.Create"/>, 
        /// <see cref="CrmServiceProxyCommonExtensions.Update"/> and <see cref="CrmServiceProxyCommonExtensions.Delete"/>
        /// extension methods act together. 
        /// </remarks>
        /// <param name="request">The request instance.</param>
        /// <param name="callContext">The call context.</param>
        /// <returns>The response instance.</returns>
        object ExecuteNative(object request, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Gets the helper interface container for various helper methods.
        /// </summary>
        ICrmServiceProxyHelper Helper { get; }

        /// <summary>
        /// Determines if the specified crm entity exists. If this method returns true then the variable provided
        /// for the entity parameter holds the instance retrieved.
        /// </summary>
        /// <param name="entityIdentifier">The crm entity identifier.</param>
        /// <param name="entity">The entity variable that holds the retrieved entity.</param>
        /// <returns>If the entity was successfully fetched could a value be returned.</returns>
        bool Exists(CrmEntityIdentifier entityIdentifier, out CrmEntity entity);

        /// <summary>
        /// Determines if the specified crm entity exists. If this method returns true then the variable provided
        /// for the entity parameter holds the instance retrieved.
        /// </summary>
        /// <param name="entityName">Crm entity name of the entity type.</param>
        /// <param name="entityId">The unique id of the entity instance.</param>
        /// <param name="entity">The entity variable that holds the retrieved entity.</param>
        /// <returns>If the entity was successfully fetched could a value be returned.</returns>
        bool Exists(CrmName entityName, Guid entityId, out CrmEntity entity);

        /// <summary>
        /// Executes the Renlerio "GetSelectedComponentDetailWebRequest" message with a crm entity target being the Configurations list
        /// and a related proce column being in context on the object part.
        /// <remarks>
        /// NOTE: if the Configurations list entity is in context on the entity parameter passed then the "Components" list
        /// will be addresses, otherwise the "ClassificationRecords" (the shared option list instances).
        /// </remarks>
        /// </summary>
        /// <param name="entity">The Configuration list target entity to be recalculated.</param>
        /// <param name="callContext">The call context for the operation.</param>
        void RecalculatePrice(CrmEntity entity, CrmServiceProxyCallContext callContext);

        /// <summary>
        /// Recalculates the price for the validation/classification/components level pricing.
        /// </summary>
        /// <param name="entity">The db entity on which pricing should be recalculated.</param>
        /// <param name="callContext">The call context to be used for the operation.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to be used.</param>
        /// <returns>The asynchronous task.</returns>
        Task RecalculatePriceAsync(CrmEntity entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Interface for the proxy caller impersonator.
    /// </summary>
    public interface ICrmServiceProxyCallerImpersonator
    {
        /// <summary>
        /// Impersonate user indicates a transient behavior in which the active callerId is overriden temporarily with the user id context of the
        /// parameter. After the operation there must be a call to <see cref="RestoreCallerId"/> in order to restore the context to the original ID.
        /// </summary>
        /// <param name="callerId">The caller id to be activated temporarily.</param>
        void SetCallerId(Guid callerId);

        /// <summary>
        /// Restores the caller id to the context of the service proxy.
        /// </summary>
        void RestoreCallerId();
    }

    /// <summary>
    /// Service proxy helper interface to be used with <see cref="ICrmServiceProxy.Helper"/>.
    /// </summary>
    public interface ICrmServiceProxyHelper
    {
        /// <summary>
        /// Retrieves the client license assigned to the organization (Field: <see cref="Renlerio.Common.LicenseInfo"/>).
        /// </summary>
        /// <returns>The client license object for the organization.</returns>
        LicenseInfo GetLicense();

        /// <summary>
        /// Executes the WhoAmI operation for the connected crm server instance.
        /// </summary>
        /// <param name="flags">The <see cref="CrmWhoAmIFlags"/> of options. Optional - default to CrmEntityAvailableFlags.Simple.</param>
        /// <returns>The result of the operation as <see cref="Renlerio.MSCrm.Core.CrmWhoAmI"/>.</returns>
        CrmWhoAmI WhoAmI(CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple);

        /// <summary>
        /// Executes the WhoAmI operation for the connected crm server instance.
        /// </summary>
        /// <param name="userName">Name of the system user being impersonated.</param>
        /// <param name="flags">The <see cref="CrmWhoAmIFlags"/> of options. Optional - default to CrmEntityAvailableFlags.Simple.</param>
        /// <returns>The result of the operation as <see cref="Renlerio.MSCrm.Core.CrmWhoAmI"/>.</returns>
        CrmWhoAmI WhoAmI(string userName, CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple);

        /// <summary>
        /// Executes the WhoAmI operation for the connected crm server instance.
        /// </summary>
        /// <param name="systemuserid">The systemuserid of the system user being impersonated. Optional - default to <see cref="System.Guid.Empty"/>.</param>
        /// <param name="flags">The <see cref="CrmWhoAmIFlags"/> of options. Optional - default to CrmEntityAvailableFlags.Simple.</param>
        /// <returns>The result of the operation as <see cref="Renlerio.MSCrm.Core.CrmWhoAmI"/>.</returns>
        CrmWhoAmI WhoAmI(Guid systemuserid, CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple);

        /// <summary>
        /// Retrieves the value of the first aggregation return by the provided query.
        /// </summary>
        /// <param name="fetchXml">The query xml.</param>
        /// <returns>The requested value.</returns>
        int RetrieveFirstAggregateValue(string fetchXml);

        /// <summary>
        /// Builds a native query expression instance from the provided simple query instance.
        /// </summary>
        /// <param name="query">The simple query.</param>
        /// <returns>The native query expression.</returns>
        object BuildNativeQueryExpressionFromSimpleQuery(SimpleQuery query);
    }

    /// <summary>
    /// Enumeration on the save operations.
    /// </summary>
    enum SaveMode
    {
        /// <summary>
        /// SaveMode has no access modifier, so it is internal to this assembly. Its values follow
        /// declaration order: SyncSoap 0, AsyncSoap 1, AsyncWebApi 2. A SaveMode field left
        /// unassigned is therefore SyncSoap, and reordering the members changes that default.
        /// </summary>
        SyncSoap,
        /// <summary>
        /// SOAP message will be sent to the server without waiting for response. In most cases this is 5-6 times faster.
        /// </summary>
        AsyncSoap,
        /// <summary>
        /// The sync node is converted to an async node with the WebAPI and the user gets a feedback during the save process.
        /// </summary>
        AsyncWebApi
    }    
}
