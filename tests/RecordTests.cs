/*
 * Exercises CrmEntity and its parts without a connection: typed setters and getters, text
 * conversion in Set, and read-only records built from source properties and their writable copies.
 * It also checks the diagnostic dump and how identifiers compare and hand out their parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.MPC.Common.CustomFunctions;
using Renlerio.MPC.Common.Integration.MSCrm;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class RecordTests
	{
		private static readonly CrmName quote = new CrmName("quote");

		[Fact]
		public void TypedSettersAndGettersKeepTheirValues()
		{
			var entity = new CrmEntity(quote);
			var customer = new CrmEntityIdentifier(new CrmName("account"), Guid.NewGuid(), "Contoso");
			entity.SetString("name", "Q-1");
			entity.SetInt("quantity", 3);
			entity.SetMoney("totalamount", 12.5m);
			entity.SetCustomer("customerid", customer);
			entity.SetPicklist("prioritycode", new CrmNamedValue(2, "High"));
			entity.SetLookup("pricelevelid", null);

			// A record made without an id is new, and its identifier is the shared Null instance.
			// The key attribute name is the entity name followed by "id".
			Assert.True(entity.IsNew);
			Assert.Equal(CrmEntityIdentifier.Null, entity.GetIdentifier());
			Assert.Equal("quoteid", entity.KeyPropertyName);
			Assert.Equal("Q-1", entity.GetString("name"));
			Assert.Equal(3, entity.GetInt("quantity"));
			Assert.Equal(12.5m, entity.GetMoney("totalamount"));
			Assert.Equal(customer, entity.GetCustomer("customerid"));
			// A null lookup is stored as the Null instance itself, not as null.
			Assert.Same(CrmEntityIdentifier.Null, entity.GetLookup("pricelevelid"));
			// The second argument is returned when the attribute is absent.
			Assert.Equal("fallback", entity.GetString("missing", "fallback"));
			// A value stored as int is not widened when read as long; the read throws.
			Assert.Throws<InvalidCastException>(() => entity.GetLong("quantity"));
		}

		[Fact]
		public void SetConvertsTextAndRejectsWhatItCannotConvert()
		{
			var entity = new CrmEntity(quote);
			// Set converts text to the requested type: "1,234" reads as 1234 and "1" as true. For
			// a picklist, "3" becomes a named value with value 3.
			entity.Set("quantity", CrmPropType.Number, "1,234");
			entity.Set("discount", CrmPropType.Decimal, "12.5");
			entity.Set("active", CrmPropType.Boolean, "1");
			entity.Set("count", CrmPropType.Long, 7);
			entity.Set("prioritycode", CrmPropType.Picklist, "3");
			// Null is stored as a present property, so GetString returns null and not the default.
			entity.Set("name", CrmPropType.String, null);

			Assert.Equal(1234, entity.GetInt("quantity"));
			Assert.Equal(12.5m, entity.GetDecimal("discount"));
			Assert.True(entity.GetBoolean("active"));
			Assert.Equal(7L, entity.GetLong("count"));
			Assert.Equal(3, entity.GetPicklist("prioritycode").Value);
			Assert.True(entity.ContainsProperty("name"));
			Assert.Null(entity.GetString("name", "absent"));
			// "yes" is refused for Boolean, a bare GUID string is refused for Customer, and Status
			// cannot be set through Set; each throws ArgumentException.
			Assert.Throws<ArgumentException>(() => entity.Set("active", CrmPropType.Boolean, "yes"));
			Assert.Throws<ArgumentException>(() => entity.Set("customerid", CrmPropType.Customer, Guid.NewGuid().ToString()));
			Assert.Throws<ArgumentException>(() => entity.Set("x", CrmPropType.Status, 1));
		}

		[Fact]
		public void ReadOnlyRecordsRefuseChangesUntilMadeWritable()
		{
			var id = Guid.NewGuid();
			var list = new CrmMultiSelect(new List<int> { 1, 2 });
			// A read-only record is built from source-typed properties, with the key property
			// among them.
			var readOnly = CrmEntity.CreateReadOnly(quote, id, new[]
			{
				CrmProperty.FromSource("quoteid", id, CrmPropType.SrcGuid, typeof(Guid)),
				CrmProperty.FromSource("name", "Q-1", CrmPropType.SrcString, typeof(string)),
				CrmProperty.FromSource("statuscode", new CrmNamedValue(1), CrmPropType.SrcStatus, typeof(CrmNamedValue)),
				CrmProperty.FromSource("exp_colors", list, CrmPropType.SrcMultiSelectOptionSet, typeof(CrmMultiSelect)),
			});

			Assert.Null(readOnly.RelatedEntites);
			Assert.Throws<ArgumentException>(() => readOnly.SetString("name", "Q-2"));
			// Duplicate property names are refused.
			Assert.Throws<ArgumentException>(() => CrmEntity.CreateReadOnly(quote, id, readOnly.EnumProperties().Concat(readOnly.EnumProperties())));

			// Maps SrcString to String and SrcStatus to Status; every other source type maps to
			// MultiSelectOptionSet. MakeWritable applies it to each property it copies.
			Func<CrmProperty, CrmPropType> toTarget = p => p.DataType == CrmPropType.SrcString ? CrmPropType.String : p.DataType == CrmPropType.SrcStatus ? CrmPropType.Status : CrmPropType.MultiSelectOptionSet;
			// The default copy keeps the id, the key and the status, ready for an update. The
			// ForNew copy is a new record without the key or the status.
			var forUpdate = readOnly.MakeWritable(toTarget);
			var forNew = readOnly.MakeWritable(toTarget, CrmEntityMakeWritableFlag.ForNew);

			Assert.Equal(id, forUpdate.Id);
			Assert.Equal(id, forUpdate.GetKey("quoteid"));
			Assert.True(forUpdate.ContainsProperty("statuscode"));
			// The multi-select is copied rather than shared: a different object with equal values.
			Assert.NotSame(list, forUpdate.GetMultiSelect("exp_colors"));
			Assert.Equal(new[] { 1, 2 }, forUpdate.GetMultiSelect("exp_colors").Values);
			// Cloning an empty multi-select keeps Values null.
			Assert.Null(((CrmMultiSelect)new CrmMultiSelect().Clone()).Values);
			Assert.True(forNew.IsNew);
			Assert.False(forNew.ContainsProperty("quoteid"));
			Assert.False(forNew.ContainsProperty("statuscode"));
			forUpdate.SetString("name", "Q-2");
			// Changing the copy leaves the read-only original unchanged.
			Assert.Equal("Q-1", readOnly.GetString("name"));
			// The copy is already writable, and MakeWritable on it throws.
			Assert.Throws<ArgumentException>(() => forUpdate.MakeWritable(toTarget));
		}

		[Fact]
		public void DiagStringListsPropertiesByName()
		{
			var id = Guid.NewGuid();
			var entity = new CrmEntity(quote, id);
			entity.SetString("name", null);
			entity.SetInt("amount", 5);

			// The dump has a header, the id in "B" format and a separator, then the properties
			// sorted by name with type and value. Null shows as [NULL]. Splitting drops empty
			// lines.
			var lines = entity.ToDiagString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			Assert.Equal(new[] { "Entity: quote", "ID: " + id.ToString("B"), "------------------------------", "amount (Number): 5", "name (String): [NULL]" }, lines);
			// A record without an id is marked as new in place of the ID line.
			Assert.Contains("(NEW RECORD)", new CrmEntity(quote).ToDiagString());
		}

		[Fact]
		public void IdentifiersCompareByNameAndIdAndGiveTheirParts()
		{
			var id = Guid.NewGuid();
			var named = new CrmEntityIdentifier(new CrmName("account"), id, "Contoso");
			var property = CrmProperty.ForTarget("customerid", named, CrmPropType.Customer);
			var option = CrmProperty.ForTarget("prioritycode", new CrmNamedValue(2, "High"), CrmPropType.Picklist);

			// Identifiers compare by entity name and id and ignore the display text, so the set
			// below keeps one.
			Assert.Equal(new CrmEntityIdentifier(new CrmName("account"), id), named);
			Assert.NotEqual(new CrmEntityIdentifier(new CrmName("contact"), id), named);
			Assert.Single(new HashSet<CrmEntityIdentifier> { named, new CrmEntityIdentifier(new CrmName("account"), id) });
			// The text form is name, braced id and quoted display text, and the Null instance
			// prints "NULL Instance".
			Assert.Equal("account, " + id.ToString("B") + ", \"Contoso\"", named.ToString());
			Assert.Equal("NULL Instance", CrmEntityIdentifier.Null.ToString());
			// An empty entity name is refused, and no record can be built from the Null
			// identifier.
			Assert.Throws<ArgumentException>(() => new CrmEntityIdentifier(CrmName.Empty, id));
			Assert.Throws<ArgumentException>(() => new CrmEntity(CrmEntityIdentifier.Null));
			// GetValue with a SourceAttribute returns one part of a reference or named value, and
			// without one returns the stored object itself.
			Assert.Equal(id, property.GetValue(SourceAttribute.Id));
			Assert.Equal("account", property.GetValue(SourceAttribute.LogicalName));
			Assert.Equal("Contoso", property.GetValue(SourceAttribute.EntityText));
			Assert.Same(named, property.GetValue());
			Assert.Equal("High", option.GetValue(SourceAttribute.OptionSetText));
			Assert.Equal(2, option.GetValue(SourceAttribute.OptionSetValue));
			// ForTarget refuses source types such as SrcNumber.
			Assert.Throws<ArgumentException>(() => CrmProperty.ForTarget("x", 1, CrmPropType.SrcNumber));
		}
	}
}
