using System;

namespace Renlerio.MSCrm.Core.Sys
{
	/// <summary>
	/// Grants and removes security roles for a CRM user.
	/// </summary>
	public interface ISystemUserWorker
	{
		/// <summary>
		/// Assigns a specific role to a given user.
		/// </summary>
		/// <param name="proxy">CRM service proxy.</param>
		/// <param name="user">User reference.</param>
		/// <param name="securityRoleId">ID of the security role to associate with the user.</param>
		/// <remarks>CRM SDK: associate</remarks>
		void AssociateUserWithSecurityRole(ICrmServiceProxy proxy, CrmWhoAmI user, Guid securityRoleId);

		/// <summary>
		/// Removes a role from a given user.
		/// </summary>
		/// <param name="proxy">CRM service proxy.</param>
		/// <param name="user">User reference.</param>
		/// <param name="securityRoleId">ID of the security role to disassociate from the user.</param>
		/// <remarks>CRM SDK: disassociate</remarks>
		void DisassociateUserFromSecurityRole(ICrmServiceProxy proxy, CrmWhoAmI user, Guid securityRoleId);
	}
}
