// Stand-in for the CRM server and its version-specific SDK binding: an organization held in
// memory, one per service URL, shared by every proxy to that URL in the process.
using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	/// <summary>
	/// A record of the organization: its target-typed properties by name, the key included.
	/// </summary>
	internal sealed class Record
	{
		public Record(CrmName name, Guid id, Dictionary<string, CrmProperty> properties)
		{
			Name = name;
			Id = id;
			Properties = properties;
		}

		public readonly CrmName Name;
		public readonly Guid Id;
		public readonly Dictionary<string, CrmProperty> Properties;

		public object Get(string attributeName)
		{
			CrmProperty p;
			return Properties.TryGetValue(attributeName, out p) ? p.Value : null;
		}

		public CrmEntityIdentifier Identifier => new CrmEntityIdentifier(Name, Id);
	}

	/// <summary>
	/// An association of two records through a many-to-many relationship.
	/// </summary>
	internal sealed class Association
	{
		public Association(string relationshipName, CrmEntityIdentifier first, CrmEntityIdentifier second)
		{
			RelationshipName = relationshipName;
			First = first;
			Second = second;
		}

		public readonly string RelationshipName;
		public readonly CrmEntityIdentifier First;
		public readonly CrmEntityIdentifier Second;
	}

	/// <summary>
	/// An organization of the stand-in server: its records and associations. Every member must be
	/// called under a lock of <see cref="SyncRoot"/>.
	/// </summary>
	internal sealed class Organization
	{
		private static readonly Dictionary<string, Organization> _organizations = new Dictionary<string, Organization>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// The attributes the server sets itself on every save.
		/// </summary>
		internal static readonly string[] ServerAttributes = { "createdon", "modifiedon", "createdby", "modifiedby" };
		internal static readonly CrmName SystemUser = new CrmName("systemuser");

		/// <summary>
		/// The source type that each target type reads back as, and the other way round. The key
		/// reads back as SrcGuid, and every kind of reference as SrcRefGuid.
		/// </summary>
		internal static readonly Dictionary<CrmPropType, CrmPropType> SourceTypes = new Dictionary<CrmPropType, CrmPropType>
		{
			{ CrmPropType.String, CrmPropType.SrcString }, { CrmPropType.Number, CrmPropType.SrcNumber },
			{ CrmPropType.Long, CrmPropType.SrcLong }, { CrmPropType.Boolean, CrmPropType.SrcBoolean },
			{ CrmPropType.DateTime, CrmPropType.SrcDateTime }, { CrmPropType.Decimal, CrmPropType.SrcDecimal },
			{ CrmPropType.Float, CrmPropType.SrcFloat }, { CrmPropType.Double, CrmPropType.SrcDouble },
			{ CrmPropType.Money, CrmPropType.SrcMoney }, { CrmPropType.Picklist, CrmPropType.SrcPicklist },
			{ CrmPropType.Status, CrmPropType.SrcStatus }, { CrmPropType.State, CrmPropType.SrcState },
			{ CrmPropType.MultiSelectOptionSet, CrmPropType.SrcMultiSelectOptionSet },
			{ CrmPropType.UniqueIdentifier, CrmPropType.SrcGuid }, { CrmPropType.BooleanManaged, CrmPropType.SrcBooleanManaged },
		};
		internal static readonly Dictionary<CrmPropType, CrmPropType> TargetTypes = SourceTypes.ToDictionary(t => t.Value, t => t.Key);

		/// <summary>
		/// The target type of a reference, by the name of its attribute.
		/// </summary>
		internal static CrmPropType ReferenceType(string attributeName)
		{
			return attributeName == "ownerid" ? CrmPropType.Owner : attributeName == "customerid" ? CrmPropType.Customer : CrmPropType.Lookup;
		}

		private Dictionary<CrmName, Dictionary<Guid, Record>> _records = new Dictionary<CrmName, Dictionary<Guid, Record>>();
		private List<Association> _associations = new List<Association>();

		public readonly object SyncRoot = new object();
		public readonly Guid Id = Guid.NewGuid();
		public readonly string Name;
		public readonly Uri ServiceUri;
		public readonly MSCrmVersion Version;

		/// <summary>
		/// The entities in the order their first records came, which gives their type codes.
		/// </summary>
		public readonly List<CrmName> EntityOrder = new List<CrmName>();

		private Organization(Uri serviceUri, string name, MSCrmVersion version)
		{
			ServiceUri = serviceUri;
			Name = name;
			Version = version;
		}

		/// <summary>
		/// The organization at the service URL. The first connection provisions it with a business
		/// unit, an administrator role and a system user for the connecting account.
		/// </summary>
		public static Organization Connect(Uri serviceUri, MSCrmVersion version, string accountName)
		{
			lock (_organizations)
			{
				Organization org;
				if (!_organizations.TryGetValue(serviceUri.AbsoluteUri, out org))
				{
					org = new Organization(serviceUri, OrganizationNameOf(serviceUri), version);
					_organizations.Add(serviceUri.AbsoluteUri, org);
					lock (org.SyncRoot)
						org.provision(accountName);
				}
				return org;
			}
		}

		/// <summary>
		/// The organizations whose service URLs lie on the server at the address.
		/// </summary>
		public static Organization[] OnServer(Uri address)
		{
			lock (_organizations)
				return _organizations.Values.Where(o => o.ServiceUri.GetLeftPart(UriPartial.Authority) == address.GetLeftPart(UriPartial.Authority)).ToArray();
		}

		/// <summary>
		/// The organization name is the first segment of the service URL's path.
		/// </summary>
		public static string OrganizationNameOf(Uri serviceUri)
		{
			return serviceUri.Segments.Select(s => s.Trim('/')).FirstOrDefault(s => s.Length > 0) ?? serviceUri.Host;
		}

		private void provision(string accountName)
		{
			var businessUnit = new CrmEntity(new CrmName("businessunit"));
			businessUnit.SetString("name", Name);
			var businessUnitId = Create(businessUnit, Guid.Empty);

			var user = new CrmEntity(SystemUser);
			user.SetString("domainname", accountName);
			user.SetString("fullname", accountName);
			user.SetLookup("businessunitid", new CrmEntityIdentifier(businessUnit.Name, businessUnitId, Name));
			user.SetPicklist("accessmode", new CrmNamedValue((int)CrmAccessMode.ReadWrite));
			user.SetBoolean("isdisabled", false);
			var userId = Create(user, Guid.Empty);

			var role = new CrmEntity(CrmName.role);
			role.SetString("name", "System Administrator");
			role.SetLookup("businessunitid", new CrmEntityIdentifier(businessUnit.Name, businessUnitId, Name));
			var roleId = Create(role, userId);
			Associate("systemuserroles_association", new CrmEntityIdentifier(user.Name, userId), new CrmEntityIdentifier(CrmName.role, roleId));
		}

		#region Records
		public IEnumerable<Record> Records(CrmName name)
		{
			Dictionary<Guid, Record> records;
			return _records.TryGetValue(name, out records) ? records.Values : Enumerable.Empty<Record>();
		}

		public IEnumerable<CrmName> EntityNames => _records.Keys;

		public Record Find(CrmName name, Guid id)
		{
			Dictionary<Guid, Record> records;
			Record record;
			return _records.TryGetValue(name, out records) && records.TryGetValue(id, out record) ? record : null;
		}

		public Record Get(CrmName name, Guid id)
		{
			var record = Find(name, id);
			if (record == null)
				throw new CrmException(string.Format("{0} With Id = {1} Does Not Exist", name, id));
			return record;
		}

		/// <summary>
		/// Creates the record, with the id it holds or a new one, and its related records.
		/// </summary>
		public Guid Create(CrmEntity entity, Guid actingUserId)
		{
			checkWritable(entity);
			var id = entity.IsNew ? Guid.NewGuid() : entity.Id;
			if (Find(entity.Name, id) != null)
				throw new CrmException(string.Format("Cannot insert duplicate key: {0} {1}", entity.Name, id));

			var now = DateTime.UtcNow;
			var props = new Dictionary<string, CrmProperty>();
			props[entity.KeyPropertyName] = CrmProperty.ForTarget(entity.KeyPropertyName, id, CrmPropType.Key);
			props["createdon"] = CrmProperty.ForTarget("createdon", now, CrmPropType.DateTime);
			if (!actingUserId.Equals(Guid.Empty))
			{
				var user = new CrmEntityIdentifier(SystemUser, actingUserId);
				props["createdby"] = CrmProperty.ForTarget("createdby", user, CrmPropType.Lookup);
				props["ownerid"] = CrmProperty.ForTarget("ownerid", user, CrmPropType.Owner);
			}
			apply(props, entity, now, actingUserId);

			Dictionary<Guid, Record> records;
			if (!_records.TryGetValue(entity.Name, out records))
				_records.Add(entity.Name, records = new Dictionary<Guid, Record>());
			if (!EntityOrder.Contains(entity.Name))
				EntityOrder.Add(entity.Name);
			records.Add(id, new Record(entity.Name, id, props));

			entity.UpdateId(id);
			saveRelated(entity, actingUserId);
			return id;
		}

		/// <summary>
		/// Merges the record's properties into the stored record; a missing record is a fault.
		/// </summary>
		public void Update(CrmEntity entity, Guid actingUserId)
		{
			checkWritable(entity);
			if (entity.IsNew)
				throw new CrmException("Unable to update a record without an id: " + entity.Name);

			apply(Get(entity.Name, entity.Id).Properties, entity, DateTime.UtcNow, actingUserId);
			saveRelated(entity, actingUserId);
		}

		public void Delete(CrmEntityIdentifier identifier)
		{
			Get(identifier.LogicalName, identifier.Id);
			_records[identifier.LogicalName].Remove(identifier.Id);
			_associations.RemoveAll(a => a.First == identifier || a.Second == identifier);
		}

		private static void checkWritable(CrmEntity entity)
		{
			if (entity.IsReadOnly)
				throw new CrmException("Unable to save a read-only record; make it writable first: " + entity.Name);
		}

		private static void apply(Dictionary<string, CrmProperty> props, CrmEntity entity, DateTime now, Guid actingUserId)
		{
			foreach (var p in entity.EnumProperties().Where(p => p.DataType != CrmPropType.Ignore && p.Name != entity.KeyPropertyName && !ServerAttributes.Contains(p.Name)))
				props[p.Name] = p;

			props["modifiedon"] = CrmProperty.ForTarget("modifiedon", now, CrmPropType.DateTime);
			if (!actingUserId.Equals(Guid.Empty))
				props["modifiedby"] = CrmProperty.ForTarget("modifiedby", new CrmEntityIdentifier(SystemUser, actingUserId), CrmPropType.Lookup);
		}

		/// <summary>
		/// Saves the related records, each looking up the record through its key property name.
		/// </summary>
		private void saveRelated(CrmEntity entity, Guid actingUserId)
		{
			foreach (var related in entity.RelatedEntites.SelectMany(set => set.RelatedCrmEntities))
			{
				if (!related.ContainsProperty(entity.KeyPropertyName))
					related.SetLookup(entity.KeyPropertyName, entity.GetIdentifier());
				if (related.IsNew)
					Create(related, actingUserId);
				else
					Update(related, actingUserId);
			}
		}

		/// <summary>
		/// The record as the server hands it back: read-only, source-typed, with the key property
		/// and the requested columns (all when null).
		/// </summary>
		public static CrmEntity ToReadOnly(Record record, IEnumerable<string> columns, IEnumerable<CrmProperty> extra = null)
		{
			var keyName = record.Name.KeyPropertyName;
			var props = record.Properties.Values.Where(p => columns == null || p.Name == keyName || columns.Contains(p.Name));
			return CrmEntity.CreateReadOnly(record.Name, record.Id, props.Concat(extra ?? Enumerable.Empty<CrmProperty>()).Select(ToSource));
		}

		/// <summary>
		/// The source form of a target-typed property.
		/// </summary>
		public static CrmProperty ToSource(CrmProperty p)
		{
			if (p.IsFromSource)
				return p;

			CrmPropType type;
			if (p.DataType == CrmPropType.Key)
				type = CrmPropType.SrcGuid;
			else if (!SourceTypes.TryGetValue(p.DataType, out type))
				type = CrmPropType.SrcRefGuid;

			var value = p.Value is ICloneable ? ((ICloneable)p.Value).Clone() : p.Value;
			return CrmProperty.FromSource(p.Name, value, type, value == null ? typeof(object) : value.GetType());
		}
		#endregion

		#region Associations
		public IEnumerable<Association> Associations => _associations;

		public void Associate(string relationshipName, CrmEntityIdentifier first, CrmEntityIdentifier second)
		{
			Get(first.LogicalName, first.Id);
			Get(second.LogicalName, second.Id);
			if (!_associations.Any(a => a.RelationshipName == relationshipName && a.First == first && a.Second == second))
				_associations.Add(new Association(relationshipName, first, second));
		}

		public void Disassociate(string relationshipName, CrmEntityIdentifier first, CrmEntityIdentifier second)
		{
			_associations.RemoveAll(a => a.RelationshipName == relationshipName && ((a.First == first && a.Second == second) || (a.First == second && a.Second == first)));
		}

		/// <summary>
		/// The records associated with the record through the relationship.
		/// </summary>
		public IEnumerable<CrmEntityIdentifier> AssociatedWith(string relationshipName, CrmEntityIdentifier record)
		{
			return _associations.Where(a => a.RelationshipName == relationshipName && (a.First == record || a.Second == record))
				.Select(a => a.First == record ? a.Second : a.First);
		}
		#endregion

		#region Transactions
		/// <summary>
		/// Runs the work; when it throws, the organization is put back as it was before.
		/// </summary>
		public T AllOrNothing<T>(Func<T> work)
		{
			var records = _records.ToDictionary(e => e.Key, e => e.Value.ToDictionary(r => r.Key, r => new Record(r.Value.Name, r.Value.Id, new Dictionary<string, CrmProperty>(r.Value.Properties))));
			var associations = _associations.ToList();
			try
			{
				return work();
			}
			catch
			{
				_records = records;
				_associations = associations;
				throw;
			}
		}
		#endregion
	}
}
