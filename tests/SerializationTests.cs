/*
 * Checks the JSON that Json.NET writes for records and identifiers in Web API form. Lookups become
 * @odata.bind paths to the entity's collection, picklists become their integer and dates use the
 * round-trip format. The key is left out of the body. Serializing runs one way only, and reading a
 * record back throws.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Serialization;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class SerializationTests
	{
		[Fact]
		public void RecordsSerializeToWebApiJson()
		{
			var id = Guid.NewGuid();
			var opportunityId = Guid.NewGuid();
			var contractId = Guid.NewGuid();
			var entity = new CrmEntity(CrmName.opportunityproduct, id);
			entity.SetKey("opportunityproductid", id);
			entity.SetLookup("opportunityid", new CrmEntityIdentifier(CrmName.opportunity, opportunityId));
			entity.SetCustomer("customerid", new CrmEntityIdentifier(CrmName.contract, contractId));
			entity.SetPicklist("prioritycode", new CrmNamedValue(3, "Low"));
			entity.SetDateTime("scheduledon", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
			entity.SetMoney("priceperunit", 9.5m);

			var text = JsonConvert.SerializeObject(entity);
			var json = JObject.Parse(text);

			// The key is left out of the body; SerializeKey returns it separately as the GUID
			// text.
			Assert.Null(json["opportunityproductid"]);
			Assert.Equal($"/opportunities({opportunityId})", (string)json["opportunityid@odata.bind"]);
			// A customer reference adds the target entity to the property name, here "_contract",
			// and binds to that entity's collection.
			Assert.Equal($"/contracts({contractId})", (string)json["customerid_contract@odata.bind"]);
			Assert.Equal(3, (int)json["prioritycode"]);
			Assert.Contains("\"scheduledon\":\"2026-01-02T03:04:05.0000000Z\"", text);
			Assert.Equal(9.5m, (decimal)json["priceperunit"]);
			Assert.Equal(id.ToString(), entity.SerializeKey());
		}

		[Fact]
		public void ReferenceWithoutCollectionNameCannotBeSent()
		{
			var entity = new CrmEntity(CrmName.opportunity);
			entity.SetLookup("parentaccountid", new CrmEntityIdentifier(new CrmName("unknownentity"), Guid.NewGuid()));

			// A reference to an entity with no known collection name cannot be written, and
			// deserializing a record is not supported.
			Assert.Throws<JsonSerializationException>(() => JsonConvert.SerializeObject(entity));
			Assert.Throws<NotSupportedException>(() => JsonConvert.DeserializeObject<CrmEntity>("{}"));
		}

		[Fact]
		public void IdentifiersSerializeWithTheirTypeAndKey()
		{
			var id = Guid.NewGuid();

			var json = JObject.Parse(JsonConvert.SerializeObject(new CrmEntityIdentifier(CrmName.role, id)));

			// An identifier writes its id under the entity name plus "id", along with its
			// @odata.type.
			Assert.Equal(id.ToString(), (string)json["roleid"]);
			Assert.Equal("Microsoft.Dynamics.CRM.role", (string)json["@odata.type"]);
		}
	}
}
