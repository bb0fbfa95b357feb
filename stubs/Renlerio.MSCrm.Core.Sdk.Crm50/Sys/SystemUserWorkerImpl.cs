// The system user worker that SysWorker loads by name from the Crm50 binding's assembly, which
// the CRM stand-in provides. It is the product's own logic and works only through ICrmServiceProxy.
using System;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Sdk.Crm50.Sys
{
	/// <summary>
	/// Adds and removes a user's security roles through the association messages.
	/// </summary>
	public class SystemUserWorkerImpl : Core.Sys.ISystemUserWorker
	{
		private const string RelationshipName = "systemuserroles_association";

		public void AssociateUserWithSecurityRole(ICrmServiceProxy proxy, CrmWhoAmI user, Guid securityRoleId)
		{
			proxy.Execute(request("Associate", user, securityRoleId));
		}

		public void DisassociateUserFromSecurityRole(ICrmServiceProxy proxy, CrmWhoAmI user, Guid securityRoleId)
		{
			proxy.Execute(request("Disassociate", user, securityRoleId));
		}

		private static CrmRequest request(string name, CrmWhoAmI user, Guid securityRoleId)
		{
			var request = new CrmRequest(name);
			request.Set("Target", new CrmEntityIdentifier(new CrmName("systemuser"), user.UserId));
			request.Set("Relationship", RelationshipName);
			request.Set("RelatedEntities", new[] { new CrmEntityIdentifier(CrmName.role, securityRoleId) });
			return request;
		}
	}
}
