// Stand-in for the CRM server and its version-specific SDK binding: the service proxy that
// CrmServiceProxyFactory loads by name, working on an in-memory organization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.Query;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	public class CrmServiceProxyImpl : ICrmServiceProxy, ICrmServiceProxyCallerImpersonator
	{
		internal readonly Organization Org;
		private readonly ICrmIdentifier _identifier;
		private readonly bool _isWebApi;
		private readonly Guid _userId;
		private Guid? _callerId;
		private CrmServiceProxyImpl _webApiProxy;

		public CrmServiceProxyImpl(ICrmIdentifier crmIdentifier, NetworkCredential credentials, CrmUserIdentificationMode identificationMode)
		{
			_identifier = crmIdentifier;
			var account = AccountName(credentials);
			// Only the user name and domain name choose the system user. The password is never
			// checked here, whereas a CRM server authenticates the credentials.
			Org = Organization.Connect(new Uri(crmIdentifier.CrmServiceUrl), crmIdentifier.CrmVersion, account);

			var explicitMode = identificationMode as ExplicitUserMode;
			if (explicitMode != null)
				_userId = explicitMode.UserId;
			else
				lock (Org.SyncRoot)
					_userId = FindUser(account)?.Id ?? throw new UnauthorizedAccessException("The account '" + account + "' is not a user of the organization.");

			Helper = new CrmServiceProxyHelper(this);
		}

		/// <summary>
		/// The Web API proxy to the same organization, acting as the same user.
		/// </summary>
		private CrmServiceProxyImpl(CrmServiceProxyImpl soapProxy)
		{
			_identifier = soapProxy._identifier;
			Org = soapProxy.Org;
			_userId = soapProxy._userId;
			_isWebApi = true;
			Helper = new CrmServiceProxyHelper(this);
		}

		/// <summary>
		/// The account of the credentials, as a system user's domain name holds it.
		/// </summary>
		internal static string AccountName(NetworkCredential credentials)
		{
			if (credentials == null || string.IsNullOrEmpty(credentials.UserName))
				return Environment.UserName;
			return string.IsNullOrEmpty(credentials.Domain) ? credentials.UserName : credentials.Domain + "\\" + credentials.UserName;
		}

		internal Record FindUser(string account)
		{
			return Org.Records(Organization.SystemUser).FirstOrDefault(r => string.Equals(r.Get("domainname") as string, account, StringComparison.OrdinalIgnoreCase));
		}

		internal Guid ActingUserId => _callerId ?? _userId;

		#region ICrmProxyBase
		public MSCrmVersion CrmVersion => _identifier.CrmVersion;
		public ICrmIdentifier CrmIdentifier => _identifier;
		public Uri ServiceUri => Org.ServiceUri;

		public void Dispose()
		{
		}
		#endregion

		#region ICrmServiceProxy
		public Guid UserId => _userId;

		public ICrmServiceProxy WebApiProxy => _isWebApi ? this : (_webApiProxy ?? (_webApiProxy = new CrmServiceProxyImpl(this)));

		public ICrmServiceProxyHelper Helper { get; }

		/// <summary>
		/// The token that the Web API proxy sends; the SOAP service takes none.
		/// </summary>
		public string OAuthToken { get; private set; }

		public void ApplyOAuthHeaderToken(string oAuthToken)
		{
			if (!_isWebApi)
				throw new NotSupportedException("OAuth header tokens apply to the Web API proxy only.");
			OAuthToken = oAuthToken;
		}

		public CrmEntity Retrieve(CrmEntityIdentifier entityIdentifier, string[] columns) => Retrieve(entityIdentifier.LogicalName, entityIdentifier.Id, columns, null);
		public CrmEntity Retrieve(CrmEntityIdentifier entityIdentifier, string[] columns, CrmServiceProxyCallContext callContext) => Retrieve(entityIdentifier.LogicalName, entityIdentifier.Id, columns, callContext);
		public CrmEntity Retrieve(CrmName entityName, Guid entityId, string[] columns) => Retrieve(entityName, entityId, columns, null);

		public CrmEntity Retrieve(CrmName entityName, Guid entityId, string[] columns, CrmServiceProxyCallContext callContext)
		{
			lock (Org.SyncRoot)
				return Organization.ToReadOnly(Org.Get(entityName, entityId), columns);
		}

		public Guid Save(CrmEntity entity) => Save(entity, null);
		public Task<Guid> SaveAsync(CrmEntity entity, CancellationToken cancellationToken) => SaveAsync(entity, null, cancellationToken);

		public Guid Save(CrmEntity entity, CrmServiceProxyCallContext callContext)
		{
			var record = _isWebApi ? fromWebApiBody(entity) : entity;
			lock (Org.SyncRoot)
			{
				if (record.IsNew)
					Org.Create(record, ActingUserId);
				else
					Org.Update(record, ActingUserId);
			}

			entity.UpdateId(record.Id);
			return record.Id;
		}

		public Task<Guid> SaveAsync(CrmEntity entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				cancellationToken.ThrowIfCancellationRequested();
				var id = Save(entity, callContext);
				return id;
			}, cancellationToken);
		}

		public Guid SaveNative(object entity) => SaveNative(entity, null);
		public Task<Guid> SaveNativeAsync(object entity, CancellationToken cancellationToken) => SaveNativeAsync(entity, null, cancellationToken);
		public Guid SaveNative(object entity, CrmServiceProxyCallContext callContext) => Save(native<CrmEntity>(entity), callContext);
		public Task<Guid> SaveNativeAsync(object entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken) => SaveAsync(native<CrmEntity>(entity), callContext, cancellationToken);

		public void Delete(CrmEntityIdentifier entityIdentifier) => Delete(entityIdentifier, null);
		public Task DeleteAsync(CrmEntityIdentifier entityIdentifier, CancellationToken cancellationToken) => DeleteAsync(entityIdentifier, null, cancellationToken);

		public void Delete(CrmEntityIdentifier entityIdentifier, CrmServiceProxyCallContext callContext)
		{
			lock (Org.SyncRoot)
				Org.Delete(entityIdentifier);
		}

		public Task DeleteAsync(CrmEntityIdentifier entityIdentifier, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				cancellationToken.ThrowIfCancellationRequested();
				Delete(entityIdentifier, callContext);
			}, cancellationToken);
		}

		public void Delete(CrmName entityName, Guid entityId, CrmServiceProxyCallContext callContext) => Delete(new CrmEntityIdentifier(entityName, entityId), callContext);
		public Task DeleteAsync(CrmName entityName, Guid entityId, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken) => DeleteAsync(new CrmEntityIdentifier(entityName, entityId), callContext, cancellationToken);
		public void Delete(CrmName entityName, Guid entityId) => Delete(new CrmEntityIdentifier(entityName, entityId), null);
		public Task DeleteAsync(CrmName entityName, Guid entityId, CancellationToken cancellationToken) => DeleteAsync(new CrmEntityIdentifier(entityName, entityId), null, cancellationToken);

		public CrmEntity[] Query(object query) => QueryPaged(query).Results;

		public string QueryFetch(string fetchXml)
		{
			lock (Org.SyncRoot)
				return FetchXml.Run(Org, fetchXml);
		}

		public CrmEntityPage QueryPaged(object query)
		{
			lock (Org.SyncRoot)
				return QueryEngine.Run(Org, native<CrmQueryBase>(query));
		}

		public CrmEntityPage QueryPaged(SimpleQuery query) => QueryPaged(Helper.BuildNativeQueryExpressionFromSimpleQuery(query));

		/// <summary>
		/// The native result of a native query: the page of records.
		/// </summary>
		public object QueryNative(object query) => QueryPaged(query);

		public CrmResponse Execute(object request) => Execute(request, null);

		public CrmResponse Execute(object request, CrmServiceProxyCallContext callContext)
		{
			lock (Org.SyncRoot)
				return execute(native<CrmRequest>(request));
		}

		public CrmResponse ExecuteMultiple(IEnumerable<object> requests, CrmExecuteMultipleSettings settings) => ExecuteMultiple(requests, settings, null);

		/// <summary>
		/// Runs the requests in turn, stopping at the first fault unless told to go on; responses of
		/// successes come back only when asked for.
		/// </summary>
		public CrmResponse ExecuteMultiple(IEnumerable<object> requests, CrmExecuteMultipleSettings settings, CrmServiceProxyCallContext callContext)
		{
			var items = new List<CrmExecuteMultipleResponseItem>();
			var isFaulted = false;
			var index = 0;
			lock (Org.SyncRoot)
			{
				foreach (var request in requests)
				{
					try
					{
						var response = execute(native<CrmRequest>(request));
						if (settings.ReturnResponses)
							items.Add(new CrmExecuteMultipleResponseItem(null, index, response));
					}
					catch (Exception ex)
					{
						isFaulted = true;
						items.Add(new CrmExecuteMultipleResponseItem(ex.Message, index, null));
						if (!settings.ContinueOnError)
							break;
					}
					index++;
				}
			}

			var result = new CrmResponse("ExecuteMultiple");
			result.InternalSet("IsFaulted", isFaulted);
			result.InternalSet("Responses", items);
			return result;
		}

		public CrmResponse ExecuteTransaction(IEnumerable<object> requests) => ExecuteTransaction(requests, null);

		/// <summary>
		/// Runs all the requests or none: a failing request undoes the ones before it.
		/// </summary>
		public CrmResponse ExecuteTransaction(IEnumerable<object> requests, CrmServiceProxyCallContext callContext)
		{
			lock (Org.SyncRoot)
			{
				var items = Org.AllOrNothing(() => requests.Select((request, index) =>
				{
					try
					{
						return new CrmExecuteTransactionResponseItem(index, execute(native<CrmRequest>(request)));
					}
					catch (Exception ex)
					{
						throw new CrmException("The transaction failed at request index " + index + ": " + ex.Message, ex);
					}
				}).ToList());

				var result = new CrmResponse("ExecuteTransaction");
				result.InternalSet("Responses", items);
				return result;
			}
		}

		public object ExecuteNative(object request) => Execute(request, null);
		public object ExecuteNative(object request, CrmServiceProxyCallContext callContext) => Execute(request, callContext);

		public bool Exists(CrmEntityIdentifier entityIdentifier, out CrmEntity entity) => Exists(entityIdentifier.LogicalName, entityIdentifier.Id, out entity);

		public bool Exists(CrmName entityName, Guid entityId, out CrmEntity entity)
		{
			lock (Org.SyncRoot)
			{
				var record = Org.Find(entityName, entityId);
				entity = record == null ? null : Organization.ToReadOnly(record, null);
				return record != null;
			}
		}

		/// <summary>
		/// Sets the record's total amount to the sum of price per unit times quantity over the
		/// records that look it up, as the server's price calculation does.
		/// </summary>
		public void RecalculatePrice(CrmEntity entity, CrmServiceProxyCallContext callContext)
		{
			lock (Org.SyncRoot)
			{
				var target = Org.Get(entity.Name, entity.Id);
				var identifier = target.Identifier;
				// CRM's price calculation also applies discounts, tax and freight. This stub only
				// sums priceperunit times quantity over every record that looks up the target.
				var total = Org.EntityNames.SelectMany(Org.Records)
					.Where(r => r.Properties.Values.Any(p => p.Value is CrmEntityIdentifier && (CrmEntityIdentifier)p.Value == identifier))
					.Sum(r => Convert.ToDecimal(r.Get("priceperunit") ?? 0m) * Convert.ToDecimal(r.Get("quantity") ?? 0m));
				// The total is written straight into the stored record without going through
				// Update, so no modifiedby or other server-side change follows from it.
				target.Properties["totalamount"] = CrmProperty.ForTarget("totalamount", total, CrmPropType.Money);
			}
		}

		public Task RecalculatePriceAsync(CrmEntity entity, CrmServiceProxyCallContext callContext, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				cancellationToken.ThrowIfCancellationRequested();
				RecalculatePrice(entity, callContext);
			}, cancellationToken);
		}
		#endregion

		#region ICrmServiceProxyCallerImpersonator
		public void SetCallerId(Guid callerId)
		{
			_callerId = callerId;
		}

		public void RestoreCallerId()
		{
			_callerId = null;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The stand-in's native types are the library's own.
		/// </summary>
		private static T native<T>(object value) where T : class
		{
			return value as T ?? throw new CrmException("Expected a " + typeof(T).Name + " but was given " + (value == null ? "null" : value.GetType().FullName) + ".");
		}

		private CrmResponse execute(CrmRequest request)
		{
			var response = new CrmResponse(request.RequestName);
			switch (request.RequestName)
			{
				case "Create":
					response.InternalSet("id", Org.Create(request.Get<CrmEntity>("Target"), ActingUserId));
					break;
				case "Update":
					Org.Update(request.Get<CrmEntity>("Target"), ActingUserId);
					break;
				case "Delete":
					var target = request.Get<object>("Target");
					Org.Delete(target as CrmEntityIdentifier ?? native<CrmEntity>(target).GetIdentifier());
					break;
				case "Associate":
					foreach (var related in request.Get<IEnumerable<CrmEntityIdentifier>>("RelatedEntities"))
						Org.Associate(request.Get<string>("Relationship"), request.Get<CrmEntityIdentifier>("Target"), related);
					break;
				case "Disassociate":
					foreach (var related in request.Get<IEnumerable<CrmEntityIdentifier>>("RelatedEntities"))
						Org.Disassociate(request.Get<string>("Relationship"), request.Get<CrmEntityIdentifier>("Target"), related);
					break;
				default:
					// A CRM server handles many more messages, such as Assign and SetState. This
					// stub throws CrmException for any request name other than these five.
					throw new CrmException("Unrecognized request name: " + request.RequestName);
			}
			return response;
		}

		/// <summary>
		/// The record that the Web API's JSON body of the entity carries: plain values typed as the
		/// organization's records of that entity hold them, option-set numbers, dates, and
		/// @odata.bind references.
		/// </summary>
		private CrmEntity fromWebApiBody(CrmEntity entity)
		{
			var body = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(entity), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
			var result = entity.IsNew ? new CrmEntity(entity.Name) : new CrmEntity(entity.Name, entity.Id);
			lock (Org.SyncRoot)
			{
				foreach (var field in body.Properties())
				{
					if (field.Name.EndsWith("@odata.bind"))
					{
						var name = field.Name.Substring(0, field.Name.Length - "@odata.bind".Length);
						var path = (string)field.Value;
						var target = path == null ? null : reference(path);
						// A reference that may point to several entities names its target after the attribute.
						var attribute = target != null && name.EndsWith("_" + target.LogicalName) ? name.Substring(0, name.Length - target.LogicalName.Value.Length - 1) : name;
						result.Set(attribute, Organization.ReferenceType(attribute), target);
					}
					else
					{
						var value = ((JValue)field.Value).Value;
						result.Set(field.Name, knownType(entity.Name, field.Name) ?? inferType(field.Value), value);
					}
				}
			}

			return result;
		}

		private CrmEntityIdentifier reference(string path)
		{
			var open = path.IndexOf('(');
			var plural = path.Substring(0, open).Trim('/');
			var id = Guid.Parse(path.Substring(open + 1, path.Length - open - 2));
			var name = Org.EntityNames.FirstOrDefault(n => n.PluralValue == plural);
			if (name.IsEmpty())
				throw new CrmException("Resource not found for the segment '" + plural + "'.");
			return new CrmEntityIdentifier(name, id);
		}

		private CrmPropType? knownType(CrmName entityName, string attributeName)
		{
			return Org.Records(entityName).Select(r => r.Properties.TryGetValue(attributeName, out var p) ? p.DataType : (CrmPropType?)null).FirstOrDefault(t => t.HasValue);
		}

		private static CrmPropType inferType(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Integer: return CrmPropType.Number;
				case JTokenType.Float: return CrmPropType.Decimal;
				case JTokenType.Boolean: return CrmPropType.Boolean;
				case JTokenType.String:
					return DateTime.TryParseExact((string)token, "o", null, System.Globalization.DateTimeStyles.RoundtripKind, out _) ? CrmPropType.DateTime : CrmPropType.String;
				default: return CrmPropType.String;
			}
		}

		#endregion
	}
}
