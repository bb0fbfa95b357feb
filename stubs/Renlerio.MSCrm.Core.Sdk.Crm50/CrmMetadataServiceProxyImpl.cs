// Stand-in for the CRM server and its version-specific SDK binding: the metadata of an in-memory
// organization, as the records stored in it imply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Types;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	public class CrmMetadataServiceProxyImpl : ICrmMetadataServiceProxy
	{
		private readonly Organization _org;

		public CrmMetadataServiceProxyImpl(ICrmIdentifier crmIdentifier, NetworkCredential credentials)
		{
			CrmIdentifier = crmIdentifier;
			_org = Organization.Connect(new Uri(crmIdentifier.CrmServiceUrl), crmIdentifier.CrmVersion, CrmServiceProxyImpl.AccountName(credentials));
		}

		public MSCrmVersion CrmVersion => CrmIdentifier.CrmVersion;
		public ICrmIdentifier CrmIdentifier { get; }
		public Uri ServiceUri => _org.ServiceUri;

		public void Dispose()
		{
		}

		/// <summary>
		/// Runs the metadata messages that match the proxy's calls: RetrieveEntity (LogicalName,
		/// EntityFilters), RetrieveAllEntities, RetrieveOptionSet (EntityLogicalName, LogicalName)
		/// and RetrieveRelationship (Name).
		/// </summary>
		public object Execute(object request)
		{
			var message = request as CrmRequest ?? throw new NotSupportedException("Unsupported metadata request: " + request);
			var response = new CrmResponse(message.RequestName);
			// A CRM server answers many more metadata messages; this stub throws
			// NotSupportedException for any request name other than these four.
			switch (message.RequestName)
			{
				case "RetrieveEntity":
					response.InternalSet("EntityMetadata", GetEntityMetadata(message.Get<CrmName>("LogicalName"), message.Get<CrmMetadataItems>("EntityFilters")));
					break;
				case "RetrieveAllEntities":
					response.InternalSet("EntityMetadata", GetAllEntitiesMetadata().ToArray());
					break;
				case "RetrieveOptionSet":
					response.InternalSet("OptionSetMetadata", GetOptionSetMetadata(message.Get<CrmName>("EntityLogicalName"), message.Get<string>("LogicalName")));
					break;
				case "RetrieveRelationship":
					response.InternalSet("RelationshipMetadata", GetRelationshipMetadata(message.Get<string>("Name")));
					break;
				default:
					throw new NotSupportedException("Unsupported metadata request: " + message.RequestName);
			}
			return response;
		}

		public CrmEntityMetadata GetEntityMetadata(CrmName name, CrmMetadataItems metadataItems)
		{
			lock (_org.SyncRoot)
			{
				var code = _org.EntityOrder.IndexOf(name);
				if (code < 0)
					throw new CrmException("Could not find an entity with the name " + name + ".");

				// Dynamics CRM gives system entities fixed object type codes (account is 1) and
				// gives custom entities codes from 10000 up. This stub numbers every entity from
				// 10000 in the organization's entity order, so its codes for system entities
				// differ from a server's.
				var result = new CrmEntityMetadata { EntityName = name.Value, PluralEntityName = name.PluralValue, LogicalName = name, ObjectTypeCode = 10000 + code, MetadataId = metadataId(name.Value) };
				if (((int)metadataItems & 2) != 0)
					result.Attributes = attributes(name).ToArray();
				if (((int)metadataItems & 8) != 0)
				{
					var oneToMany = oneToManyRelationships().ToList();
					result.OneToManyRelationships = oneToMany.Where(r => r.ReferencedEntity == name).ToArray();
					result.ManyToOneRelationships = oneToMany.Where(r => r.ReferencingEntity == name).ToArray();
					result.ManyToManyRelationships = manyToManyRelationships().Where(r => r.Entity1LogicalName == name || r.Entity2LogicalName == name).ToArray();
				}
				return result;
			}
		}

		public IEnumerable<CrmEntityMetadata> GetEntityMetadata(IEnumerable<CrmName> names, CrmMetadataItems metadataItems)
		{
			return names.Select(n => GetEntityMetadata(n, metadataItems)).ToList();
		}

		public IEnumerable<CrmEntityMetadata> GetAllEntitiesMetadata()
		{
			lock (_org.SyncRoot)
				return GetEntityMetadata(_org.EntityOrder.ToList(), CrmMetadataItems.EntityOnly);
		}

		/// <summary>
		/// The options that the attribute's stored values hold; an attribute with none has no option
		/// set.
		/// </summary>
		public CrmOptionSetMetadata GetOptionSetMetadata(CrmName entityName, string attributeName)
		{
			lock (_org.SyncRoot)
			{
				// A CRM server returns the options defined for the attribute. This stub collects
				// only the distinct values stored in the entity's records, and throws when no
				// record holds one.
				var options = _org.Records(entityName).Select(r => r.Get(attributeName) as CrmNamedValue).Where(v => v != null && v.HasValue)
					.GroupBy(v => v.Value).Select(g => new CrmOption { Value = g.Key, Label = g.Select(v => v.Name).FirstOrDefault(n => n != null) })
					.OrderBy(o => o.Value).ToArray();
				if (options.Length == 0)
					throw new CrmException("Could not find any option sets with the specified attribute " + entityName + "." + attributeName + ".");

				var name = entityName + "_" + attributeName;
				return new CrmOptionSetMetadata { Name = name, DisplayName = attributeName, IsCustomizable = true, MetadataId = metadataId(name), Options = options };
			}
		}

		public CrmRelationshipMetadataBase GetRelationshipMetadata(string relationshipName)
		{
			lock (_org.SyncRoot)
				return oneToManyRelationships().Cast<CrmRelationshipMetadataBase>().Concat(manyToManyRelationships()).FirstOrDefault(r => r.SchemaName == relationshipName)
					?? throw new CrmException("Could not find a relationship with the name " + relationshipName + ".");
		}

		/// <summary>
		/// The attributes that the entity's records hold, each typed as the first record holding it.
		/// </summary>
		private IEnumerable<CrmAttributeMetadata> attributes(CrmName name)
		{
			// A CRM server lists every attribute defined for the entity. Here an attribute appears
			// only when some stored record holds it, so an entity with no records has no
			// attributes.
			var records = _org.Records(name).ToList();
			foreach (var attribute in records.SelectMany(r => r.Properties.Values).GroupBy(p => p.Name))
			{
				var type = attribute.First().DataType;
				var result = type == CrmPropType.Lookup || type == CrmPropType.Customer || type == CrmPropType.Owner
					? new CrmLookupAttributeMetadata { Targets = attribute.Select(p => p.Value as CrmEntityIdentifier).Where(r => r != null && r.HasId).Select(r => r.LogicalName.Value).Distinct().ToArray() }
					: new CrmAttributeMetadata();
				var typeName = typeNameOf(type);
				var serverSet = Organization.ServerAttributes.Contains(attribute.Key);
				result.LogicalName = attribute.Key;
				result.AttributeTypeName = typeName;
				result.DataTypeName = typeName;
				result.DataType = type;
				result.DisplayName = attribute.Key;
				result.IsCustomField = attribute.Key.Contains("_");
				result.MetadataId = metadataId(name + "." + attribute.Key);
				result.IsValidForRead = true;
				result.IsValidForCreate = !serverSet;
				result.IsValidForUpdate = !serverSet && type != CrmPropType.Key;
				// On a CRM server each string attribute has its own defined maximum length; this
				// stub gives every string attribute 4000.
				result.MaxLength = type == CrmPropType.String ? 4000 : (int?)null;
				yield return result;
			}
		}

		private static string typeNameOf(CrmPropType type)
		{
			switch (type)
			{
				case CrmPropType.Key:
				case CrmPropType.UniqueIdentifier: return "Uniqueidentifier";
				case CrmPropType.Number: return "Integer";
				case CrmPropType.Long: return "BigInt";
				case CrmPropType.Float: return "Double";
				case CrmPropType.MultiSelectOptionSet: return "MultiSelectPicklist";
				case CrmPropType.BooleanManaged: return "ManagedProperty";
				default: return type.ToString();
			}
		}

		/// <summary>
		/// One relationship per lookup to a record: parental when the lookup bears the referenced
		/// entity's key name (a child's link to its parent), referential otherwise.
		/// </summary>
		private IEnumerable<CrmOneToManyRelationshipMetadata> oneToManyRelationships()
		{
			return _org.EntityOrder.SelectMany(_org.Records)
				.SelectMany(r => r.Properties.Values.Where(p => p.Name != r.Name.KeyPropertyName && p.Value is CrmEntityIdentifier && ((CrmEntityIdentifier)p.Value).HasId)
					.Select(p => new { Referencing = r.Name, Attribute = p.Name, Referenced = ((CrmEntityIdentifier)p.Value).LogicalName }))
				.Distinct()
				.Select(l =>
				{
					var parental = l.Attribute == l.Referenced.KeyPropertyName;
					var others = parental ? CrmRelationshipCascadeType.Cascade : CrmRelationshipCascadeType.NoCascade;
					var schemaName = l.Referenced + "_" + l.Referencing + "_" + l.Attribute;
					return new CrmOneToManyRelationshipMetadata
					{
						SchemaName = schemaName,
						MetadataId = metadataId(schemaName),
						IsCustomizable = true,
						ReferencedEntity = l.Referenced,
						ReferencedAttribute = l.Referenced.KeyPropertyName,
						ReferencingEntity = l.Referencing,
						ReferencingAttribute = l.Attribute,
						CascadeConfiguration = new CrmCascadeConfiguration
						{
							Assign = others, Share = others, Unshare = others, Reparent = others, Merge = CrmRelationshipCascadeType.NoCascade,
							Delete = parental ? CrmRelationshipCascadeType.Cascade : CrmRelationshipCascadeType.RemoveLink,
						},
					};
				});
		}

		/// <summary>
		/// One relationship per relationship name the associations made use.
		/// </summary>
		private IEnumerable<CrmManyToManyRelationshipMetadata> manyToManyRelationships()
		{
			return _org.Associations.GroupBy(a => a.RelationshipName).Select(g => new CrmManyToManyRelationshipMetadata
			{
				SchemaName = g.Key,
				MetadataId = metadataId(g.Key),
				IsCustomizable = true,
				Entity1LogicalName = g.First().First.LogicalName,
				Entity1IntersectAttribute = g.First().First.LogicalName.KeyPropertyName,
				Entity2LogicalName = g.First().Second.LogicalName,
				Entity2IntersectAttribute = g.First().Second.LogicalName.KeyPropertyName,
				IntersectEntityName = new CrmName(g.Key.Replace("_association", string.Empty)),
			});
		}

		/// <summary>
		/// The same id for the same metadata item of the organization every time.
		/// </summary>
		private Guid metadataId(string item)
		{
			using (var md5 = MD5.Create())
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(_org.Id + "/" + item)));
		}
	}
}
