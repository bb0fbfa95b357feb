/*
 * Lists relationship cascade options with implicit values, so reordering members renumbers them.
 */
namespace Renlerio.MSCrm.Core.Types
{
	public enum CrmRelationshipCascadeType
	{
		NoCascade,

		Cascade,

		Active,

		UserOwned,

		RemoveLink,

		Restrict
	}
}
