/*
 * Checks the discovery and metadata services. An organization used through a service proxy must be
 * found again by discovery. CrmIdentifierBuilder must turn its name into an identifier that
 * reaches the same stored records. The metadata service must describe the entities, attributes,
 * option sets and relationships of records saved beforehand.
 */
using System;
using System.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Types;
using Xunit;
using static Renlerio.MSCrm.Core.Tests.Organizations;

namespace Renlerio.MSCrm.Core.Tests
{
	public class DiscoveryMetadataTests
	{
		[Fact]
		public void DiscoveredOrganizationsGiveIdentifiersThatConnect()
		{
			// A random host name gives this test a server of its own, which is why discovery is
			// expected to list exactly one organization.
			var server = "http://crm" + Guid.NewGuid().ToString("N") + ".test:5555";
			var serviceUrl = server + "/contoso/XRMServices/2011/Organization.svc";
			// The organization is used through its service URL, and a record is saved there,
			// before discovery is queried.
			var first = CrmServiceProxyFactory.CreateServiceProxy(new CrmIdentifier(MSCrmVersion.Version50, server + "/contoso", serviceUrl, null, Admin));
			var account = Record("account", ("name", "Found"));
			first.SaveEntity(account);
			var discoveryUri = new Uri(server + "/XRMServices/2011/Discovery.svc");

			var organizations = CrmServiceProxyFactory.CreateDiscoveryServiceProxy(MSCrmVersion.Version50, discoveryUri, Admin).GetOrganizations().ToList();
			// The name is passed in upper case while discovery reports it in lower case, so the
			// lookup is expected to ignore case.
			var connection = CrmIdentifierBuilder.Build(MSCrmVersion.Version50, discoveryUri, "CONTOSO", Admin);
			var proxy = CrmServiceProxyFactory.CreateServiceProxy(connection);

			var contoso = organizations.Single();
			Assert.Equal("contoso", contoso.UniqueName);
			Assert.Equal(serviceUrl, contoso.CrmServiceUrl);
			Assert.Equal(server + "/contoso", contoso.WebApplicationUrl);
			Assert.Equal("7.0", contoso.OrganizationVersion);
			Assert.Equal(contoso.Id, connection.OrganizationId);
			Assert.Equal(MSCrmVersion.Version50, connection.CrmVersion);
			Assert.Equal("Found", proxy.RetrieveEntity(account.GetIdentifier()).GetString("name"));
			// An unknown name and an empty name each throw ArgumentException, while
			// GetOrganization gives null for an unknown name.
			Assert.Contains("not found", Assert.Throws<ArgumentException>(() => CrmIdentifierBuilder.Build(MSCrmVersion.Version50, discoveryUri, "fabrikam", Admin)).Message);
			Assert.Throws<ArgumentException>(() => CrmIdentifierBuilder.Build(MSCrmVersion.Version50, discoveryUri, ""));
			Assert.Null(CrmServiceProxyFactory.CreateDiscoveryServiceProxy(connection).GetOrganization("fabrikam"));
		}

		[Fact]
		public void MetadataDescribesTheStoredRecords()
		{
			// A new identifier gives the metadata only the records saved in this test.
			var identifier = NewIdentifier();
			var proxy = CrmServiceProxyFactory.CreateServiceProxy(identifier);
			var quote = Record("quote", ("name", "Q"), ("statuscode", new CrmNamedValue(1, "Draft")));
			proxy.SaveEntity(quote);
			proxy.SaveEntity(Record("quote", ("name", "R"), ("statuscode", new CrmNamedValue(2, "Active"))));
			proxy.SaveEntity(Record("quotedetail", ("quoteid", quote.GetIdentifier()), ("exp_linenumber", 1)));
			var metadata = CrmServiceProxyFactory.CreateMetadataServiceProxy(identifier);

			// EntityOnly leaves Attributes null. The flags combined with | ask for attributes and
			// relationships in one call.
			var entityOnly = metadata.GetEntityMetadata(new CrmName("quote"), CrmMetadataItems.EntityOnly);
			var detail = metadata.GetEntityMetadata(new CrmName("quotedetail"), CrmMetadataItems.EntityAndAttributes | CrmMetadataItems.IncludeRelationships);
			var options = metadata.GetOptionSetMetadata(new CrmName("quote"), "statuscode");
			var parentLink = (CrmOneToManyRelationshipMetadata)metadata.GetRelationshipMetadata("quote_quotedetail_quoteid");
			var roles = (CrmManyToManyRelationshipMetadata)metadata.GetRelationshipMetadata("systemuserroles_association");
			var owner = (CrmOneToManyRelationshipMetadata)metadata.GetRelationshipMetadata("systemuser_quote_ownerid");

			Assert.Null(entityOnly.Attributes);
			Assert.Equal(entityOnly.MetadataId, metadata.GetAllEntitiesMetadata().Single(e => e.EntityName == "quote").MetadataId);
			Assert.Equal(new[] { "Lookup" }, detail.Attributes.Where(a => a.LogicalName == "quoteid").Select(a => a.AttributeTypeName));
			Assert.Equal(new[] { "quote" }, detail.Attributes.OfType<CrmLookupAttributeMetadata>().Single(a => a.LogicalName == "quoteid").Targets);
			Assert.True(detail.Attributes.Single(a => a.LogicalName == "exp_linenumber").IsRenlerioAttribute);
			// createdon is listed among quotedetail's attributes even though no saved record sets
			// it, and it is reported as not valid for create.
			Assert.False(detail.Attributes.Single(a => a.LogicalName == "createdon").IsValidForCreate);
			Assert.Contains(detail.ManyToOneRelationships, r => r.SchemaName == parentLink.SchemaName);
			// The option labels come from the CrmNamedValue labels saved on the two quotes, in the
			// order they were saved.
			Assert.Equal(new[] { "Draft", "Active" }, options.Options.Select(o => o.Label));
			Assert.Equal(CrmRelationshipType.Parental, parentLink.CascadeConfiguration.RelationshipType);
			Assert.Equal(CrmRelationshipType.Referential, owner.CascadeConfiguration.RelationshipType);
			Assert.Equal("role", roles.Entity2LogicalName.Value);
			// Execute with RetrieveAllEntities returns a CrmResponse whose EntityMetadata entry
			// holds CrmEntityMetadata items.
			Assert.IsType<CrmEntityMetadata>(((CrmResponse)metadata.Execute(new CrmRequest("RetrieveAllEntities"))).Get<CrmEntityMetadata[]>("EntityMetadata").First());
			// Option metadata is asked for on name, which the quotes hold as plain text, and this
			// is expected to throw. A request name the service does not handle throws
			// NotSupportedException.
			Assert.Throws<CrmException>(() => metadata.GetOptionSetMetadata(new CrmName("quote"), "name"));
			Assert.Throws<NotSupportedException>(() => metadata.Execute(new CrmRequest("CreateEntity")));
		}
	}
}
