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

			if (property.DataType == CrmPropType.SrcRefGuid)
				return Organization.ReferenceType(property.Name);

			CrmPropType type;
			return Organization.TargetTypes.TryGetValue(property.DataType, out type) ? type : CrmPropType.Ignore;
		}
	}
}
