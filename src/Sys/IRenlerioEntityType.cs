/*
 * Declares a type that exposes only its CRM entity name, read-only.
 */
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Sys
{
	public interface IRenlerioEntityType
	{
		CrmName Name { get; }
	}
}
