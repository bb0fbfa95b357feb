// Stand-in for the product's configurable entity definitions, which ship beside the application
// and which CrmConfigurableEntityMetadata discovers there: the quote and its detail lines.
using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.Common.Security;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core;
using Renlerio.MSCrm.Core.Types;

namespace Renlerio.MSCrm.ConfigurableEntities
{
	public class QuoteEntity : CrmConfigurableEntityBase
	{
		public QuoteEntity(MSCrmVersion targetCrmVersion)
			: base(targetCrmVersion)
		{
		}

		public override CrmName Name => new CrmName("quote");
		public override CrmName ChildName => new CrmName("quotedetail");
		public override string PrimaryFieldName => "name";
		public override string CustomerFieldName => "customerid";
		public override string NumberFieldName => "quotenumber";
		public override string PriceListFieldName => "pricelevelid";

		/// <summary>
		/// Full control for a quote in an editable status with a price list; read-only otherwise.
		/// </summary>
		public override UserAccess GetAccessLevel(Func<IEnumerable<string>, CrmEntity> fnRetrieveEntity, out CrmEntity entity)
		{
			entity = fnRetrieveEntity(GetFieldsForAccessCheck().Concat(new[] { PriceListFieldName }));
			var access = ValidateStatus(entity);
			return access == UserAccess.FullControl ? ValidatePriceLevel(entity) : access;
		}
	}
}
