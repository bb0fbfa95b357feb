/*
 * Lists relationship kinds with implicit values from zero, so Custom is the default.
 */
namespace Renlerio.MSCrm.Core.Types
{
	public enum CrmRelationshipType
	{
		Custom,

		System,

		Parental,

		Referential,

		ReferentialRestrictDelete
	}
}
