using System;
using System.Linq;
using Renlerio.MPC.Common.CustomFunctions;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class RecordTests
	{
		[Fact]
		public void TypedSettersAndGettersKeepTheirValues()
		{
			var entity = new CrmEntity(new CrmName("quote"));
			var customer = new CrmEntityIdentifier(new CrmName("account"), Guid.NewGuid(), "Contoso");
			entity.SetString("name", "Q-1");
			entity.SetInt("quantity", 3);
			entity.SetMoney("totalamount", 12.5m);
			entity.SetCustomer("customerid", customer);
			entity.SetPicklist("prioritycode", new CrmNamedValue(2, "High"));

			Assert.True(entity.IsNew);
			Assert.Equal("quoteid", entity.KeyPropertyName);
			Assert.Equal("Q-1", entity.GetString("name"));
			Assert.Equal(3, entity.GetInt("quantity"));
			Assert.Equal(12.5m, entity.GetMoney("totalamount"));
			Assert.Equal(customer, entity.GetCustomer("customerid"));
			Assert.Equal("fallback", entity.GetString("missing", "fallback"));
			Assert.Equal("Contoso", entity.EnumProperties().Single(p => p.Name == "customerid").GetValue(SourceAttribute.EntityText));
			Assert.Equal("High", entity.EnumProperties().Single(p => p.Name == "prioritycode").GetValue(SourceAttribute.OptionSetText));
		}
	}
}
