// Stand-in for the CRM server and its version-specific SDK binding: the property type
// conversion that CrmEntity.GetPropTypeConverterFn binds to by name.
using System.Linq;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	public static class ExtensionMethods
	{
		/// <summary>
		/// The type a property read from the server takes when it is saved back: Ignore for what the
		/// server sets itself, the target type for each source type, and a target property's own.
		/// </summary>
		public static CrmPropType GetTargetPropType(CrmProperty property)
		{
			if (property.IsForTarget)
				return property.DataType;

			if (Organization.ServerAttributes.Contains(property.Name))
				return CrmPropType.Ignore;

			switch (property.DataType)
			{
				case CrmPropType.SrcString: return CrmPropType.String;
				case CrmPropType.SrcNumber: return CrmPropType.Number;
				case CrmPropType.SrcLong: return CrmPropType.Long;
				case CrmPropType.SrcBoolean: return CrmPropType.Boolean;
				case CrmPropType.SrcDateTime: return CrmPropType.DateTime;
				case CrmPropType.SrcDecimal: return CrmPropType.Decimal;
				case CrmPropType.SrcFloat: return CrmPropType.Float;
				case CrmPropType.SrcDouble: return CrmPropType.Double;
				case CrmPropType.SrcMoney: return CrmPropType.Money;
				case CrmPropType.SrcPicklist: return CrmPropType.Picklist;
				case CrmPropType.SrcStatus: return CrmPropType.Status;
				case CrmPropType.SrcState: return CrmPropType.State;
				case CrmPropType.SrcMultiSelectOptionSet: return CrmPropType.MultiSelectOptionSet;
				case CrmPropType.SrcGuid: return CrmPropType.UniqueIdentifier;
				case CrmPropType.SrcBooleanManaged: return CrmPropType.BooleanManaged;
				case CrmPropType.SrcRefGuid:
					return property.Name == "ownerid" ? CrmPropType.Owner : property.Name == "customerid" ? CrmPropType.Customer : CrmPropType.Lookup;
				default:
					return CrmPropType.Ignore;
			}
		}
	}
}
