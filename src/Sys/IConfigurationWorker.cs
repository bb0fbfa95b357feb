using Renlerio.Common.Configurator;
using Renlerio.MPC.Common.Integration.MSCrm;
using System;

namespace Renlerio.MSCrm.Core.Sys
{
	/// <summary>
	/// Defines an instance of a CRM configuration worker mechanism.
	/// </summary>
	public interface IConfigurationWorker
	{
		/// <summary>
		/// Obtains the configuration header (ConfigurationData) without the full XML configuration string.
		/// </summary>
		/// <param name="proxy">CRM service provider proxy.</param>
		/// <param name="configuredEntityName">Name of the CRM entity that is acting as the configuration source.</param>
		/// <param name="configuredEntityId">Id of the CRM entity that is acting as the configuration source.</param>
		/// <returns>Deserialized Header (data portion) of the XML Configuration.</returns>
		ConfigurationData GetConfigurationHeader(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId);

		/// <summary>
		/// Obtains the XML configuration string.
		/// </summary>
		/// <param name="proxy">CRM service provider proxy.</param>
		/// <param name="configuredEntityName">Name of the CRM entity that is acting as the configuration source.</param>
		/// <param name="configuredEntityId">Id of the CRM entity that is acting as the configuration source.</param>
		/// <returns>String representation of the XML configuration.</returns>
		string GetConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId);

		/// <summary>
		/// Obtains the XML configuration string along with it's header (ConfigurationData).
		/// </summary>
		/// <param name="proxy">CRM service provider proxy.</param>
		/// <param name="configuredEntityName">Name of the CRM entity that is acting as the configuration source.</param>
		/// <param name="configuredEntityId">Id of the CRM entity that is acting as the configuration source.</param>
		/// <param name="data">The xml configurations header section as serialized data.</param>
		/// <returns>String representation of the XML configuration.</returns>
		string GetConfigurationEx(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, out ConfigurationData data);

		/// <summary>
		/// This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.
		/// </summary>
		[Obsolete("This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.")]
		void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration, int saveAttempts);

		/// <summary>
		/// This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.
		/// </summary>
		[Obsolete("This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.")]
		void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration, bool compress, int saveAttempts);

		/// <summary>
		/// This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.
		/// </summary>
		[Obsolete("This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.")]
		void DeleteConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, int saveAttempts);

		/// <summary>
		/// Saves the XML configuration string onto the given CRM entity record. Unlike the obsolete
		/// overloads, this takes no attempt count, so the number of tries is left to the
		/// implementation's resiliency policy and callers cannot tune it here.
		/// </summary>
		void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration);

		/// <summary>
		/// Same as the overload above, with the addition that compress chooses whether the
		/// configuration string is stored compressed. A stored value should be read back through
		/// GetConfiguration or GetConfigurationEx rather than from the entity attribute directly.
		/// </summary>
		void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration, bool compress);

		/// <summary>
		/// Removes the configuration stored on the given entity record. As with the save overloads,
		/// how many attempts are made is decided by the resiliency policy, not by the caller.
		/// </summary>
		void DeleteConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId);
	}
}
