using System;
using System.IO;
using System.Reflection;

using Renlerio.Common.Configurator;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sys
{
	/// <summary>
	/// Front end for system tasks: security roles, annotations, settings and configurations. The
	/// work runs through workers chosen by CRM version and loaded by name at runtime.
	/// </summary>
	public sealed class SysWorker
	{
		public void AssociateUserWithSecurityRole(CrmWhoAmI user, string securityRoleName)
		{
			try
			{
				// Exceptions are logged and then rethrown with their stack trace kept, so callers
				// still see the failure.
				assocateUserWithSecurityRoleImpl(user, securityRoleName);
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
				throw;
			}
		}

		/// <summary>
		/// <para>
		/// Associates the given CRM user with the named security role, if 
		/// found within the user's default business unit.
		/// </para>
		/// </summary>
		/// <param name="userId">The CRM user's <c>Id</c>.</param>
		/// <param name="securityRoleName">
		/// The name of the security role with which to associate.
		/// </param>
		public void AssociateUserWithSecurityRole(Guid userId, string securityRoleName)
		{
			try
			{
				// Roles are requested along with the user, so the loaded user carries its role
				// information for the worker.
				CrmWhoAmI user = _proxy.Helper.WhoAmI(userId, CrmWhoAmIFlags.IncludeRoles);
				assocateUserWithSecurityRoleImpl(user, securityRoleName);
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
				throw;
			}
		}

		private void assocateUserWithSecurityRoleImpl(CrmWhoAmI user, string securityRoleName)
		{
			if (user == null) throw new ArgumentNullException("user");
			if (string.IsNullOrEmpty(securityRoleName)) throw new ArgumentException("securityRoleName cannot be NULL or EMPTY.", "securityRoleName");

			// The role is looked up only within the user's own business unit; a role with the same
			// name in another unit is never matched.
			Guid securityRoleId = ResolveSecurityRoleId(user.BusinessUnit.Id, securityRoleName);

			ISystemUserWorker worker = getSystemUserWorker();

			worker.AssociateUserWithSecurityRole(_proxy.ActualProxy, user, securityRoleId);
		}

		public void DisassociateUserFromSecurityRole(CrmWhoAmI user, string securityRoleName)
		{
			try
			{
				disassocateUserWithSecurityRoleImpl(user, securityRoleName);
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
				throw;
			}
		}

		/// <summary>
		/// <para>
		/// Disassociates the given CRM user with the named security role, if 
		/// found within the user's default business unit.
		/// </para>
		/// </summary>
		/// <param name="userId">The CRM user's <c>UserId</c>.</param>
		/// <param name="securityRoleName">
		/// The name of the security role from which to disassociate.
		/// </param>
		public void DisassociateUserFromSecurityRole(Guid userId, string securityRoleName)
		{
			try
			{
				CrmWhoAmI user = _proxy.Helper.WhoAmI(userId, CrmWhoAmIFlags.IncludeRoles);
				disassocateUserWithSecurityRoleImpl(user, securityRoleName);
			}
			catch (Exception ex)
			{
				Log.WriteException(ex);
				throw;
			}
		}

		private void disassocateUserWithSecurityRoleImpl(CrmWhoAmI user, string securityRoleName)
		{
			if (user == null) throw new ArgumentNullException("user");
			if (string.IsNullOrEmpty(securityRoleName)) throw new ArgumentException("securityRoleName cannot be NULL or EMPTY.", "securityRoleName");

			Guid securityRoleId = ResolveSecurityRoleId(user.BusinessUnit.Id, securityRoleName);

			ISystemUserWorker worker = getSystemUserWorker();

			worker.DisassociateUserFromSecurityRole(_proxy.ActualProxy, user, securityRoleId);
		}

		/// <summary>
		/// Succeeds only when exactly one role matches; no match or more than one match throws
		/// ArgumentException, and each case has its own message.
		/// </summary>
		public Guid ResolveSecurityRoleId(Guid businessUnitId, string securityRoleName)
		{
			CrmQueryExpression query = new CrmQueryExpression(CrmName.role, (CrmColumnSet)null);
			query.Criteria = new CrmFilterExpression(new CrmConditionExpression[]
			{
				new CrmConditionExpression("businessunitid", CrmConditionOperator.Equal, businessUnitId),
				new CrmConditionExpression("name", CrmConditionOperator.Equal, securityRoleName)
			});
			CrmEntity[] roles = _proxy.Query(query);
			if (1 == roles.Length)
				return roles[0].GetKey("roleid").Value;
			else
			{
				string errMsg = (0 == roles.Length)
					? "Unable to resolve security role '" + securityRoleName + "' within business unit " + businessUnitId.ToString("B") + "."
					: "Security role '" + securityRoleName + "' resolved to multiple instances within business unit " + businessUnitId.ToString("B") + ".";
				throw new ArgumentException(errMsg);
			}
		}

		private ISystemUserWorker getSystemUserWorker()
		{
			string systemUserWorkerTypeName;
			// Every supported version except Preview maps to the Crm50 assembly, and any other
			// version value throws.
			switch (_proxy.ActualProxy.CrmVersion)
			{
				case MSCrmVersion.V40:
				case MSCrmVersion.V45:
				case MSCrmVersion.V60:
				case MSCrmVersion.Dyn365Online:
				case MSCrmVersion.Dyn365OnPremises:
					systemUserWorkerTypeName = "Renlerio.MSCrm.Core.Sdk.Crm50.Sys.SystemUserWorkerImpl, Renlerio.MSCrm.Core.Sdk.Crm50";
					break;

				case MSCrmVersion.Preview:
					systemUserWorkerTypeName = "Renlerio.MSCrm.Core.Sdk.CrmPreview.Sys.SystemUserWorkerImpl, Renlerio.MSCrm.Core.Sdk.CrmPreview";
					break;

				default:
					throw new ArgumentException("Unexpected CRM version.");
			}

			try
			{
				// Type.GetType returns null when the assembly or type cannot be found, so a
				// missing version assembly shows up as this clearer error and not as a null cast.
				Type type = Type.GetType(systemUserWorkerTypeName);
				if (null == type)
					throw new InvalidOperationException("Unable to create SystemUserWorker; missing dependency.  Expected type: " + systemUserWorkerTypeName);

				return (ISystemUserWorker)Activator.CreateInstance(type);
			}
			catch (TargetInvocationException ex)
			{
				// Unwraps constructor failures so the caller sees the worker's own exception,
				// although the original stack trace is lost.
				throw ex.InnerException;
			}
		}

		public CrmEntity CreateAnnotation(CrmEntityIdentifier targetEntityId, string subject, string description)
		{
			CrmEntity annotation = new CrmEntity(CrmName.annotation);
			annotation.SetLookup("objectid", targetEntityId);
			annotation.SetString("subject", subject);
			annotation.SetString("notetext", description);
			return annotation;
		}

		public CrmEntity CreateAnnotation(CrmEntityIdentifier targetEntityId, string subject, string description, string filePath)
		{
			// The entire file is read into memory, and a missing path throws here before any
			// entity is built.
			byte[] fileData = File.ReadAllBytes(filePath);
			return CreateAnnotation(targetEntityId, subject, description, Path.GetFileName(filePath), fileData);
		}

		public CrmEntity CreateAnnotation(CrmEntityIdentifier targetEntityId, string subject, string description, string fileName, byte[] fileData)
		{
			CrmEntity annotation = CreateAnnotation(targetEntityId, subject, description);

			// The attachment fields are set only when there is a name and data that is not empty;
			// if not, the result is a plain note and nothing is thrown.
			if (!string.IsNullOrWhiteSpace(fileName)
				&& null != fileData
				&& fileData.Length > 0)
			{
				string encodedFile = Convert.ToBase64String(fileData);
				annotation.SetString("filename", fileName);
				annotation.SetString("documentbody", encodedFile);
				// The MIME type comes from the file extension only, not from the content.
				annotation.SetString("mimetype", Renlerio.Common.Web.WebCommon.GetKnownMimeType(Path.GetExtension(fileName)));
			}

			return annotation;
		}

		/// <summary>
		/// <para>
		/// Saves an Annotation entity in conjunction with the given target
		/// entity.
		/// </para>
		/// </summary>
		/// <param name="targetEntityId">
		/// <para>
		/// An identifier referring to the entity associated with this
		/// annotation.
		/// </para>
		/// </param>
		/// <param name="subject">
		/// <para>
		/// The subject of the annotation.
		/// </para>
		/// </param>
		/// <param name="description">
		/// <para>
		/// A description of the annotation.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>The identifier of the newly saved annotation.</para>
		/// </returns>
		public Guid SaveAnnotation(CrmEntityIdentifier targetEntityId, string subject, string description)
		{
			CrmEntity annotation = CreateAnnotation(targetEntityId, subject, description);
			return _proxy.SaveEntity(annotation);
		}

		/// <summary>
		/// <para>
		/// Saves an Annotation entity in conjunction with the given target
		/// entity and optional data file.
		/// </para>
		/// </summary>
		/// <param name="targetEntityId">
		/// <para>
		/// An identifier referring to the entity associated with this
		/// annotation.
		/// </para>
		/// </param>
		/// <param name="subject">
		/// <para>
		/// The subject of the annotation.
		/// </para>
		/// </param>
		/// <param name="description">
		/// <para>
		/// A description of the annotation.
		/// </para>
		/// </param>
		/// <param name="filePath">
		/// <para>
		/// The path of the local file from which to read attachment data.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>The identifier of the newly saved annotation.</para>
		/// </returns>
		public Guid SaveAnnotation(CrmEntityIdentifier targetEntityId, string subject, string description, string filePath)
		{
			CrmEntity annotation = CreateAnnotation(targetEntityId, subject, description, filePath);
			return _proxy.SaveEntity(annotation);
		}

		/// <summary>
		/// <para>
		/// Saves an Annotation entity in conjunction with the given target
		/// entity and optional data file.
		/// </para>
		/// </summary>
		/// <param name="targetEntityId">
		/// <para>
		/// An identifier referring to the entity associated with this
		/// annotation.
		/// </para>
		/// </param>
		/// <param name="subject">
		/// <para>
		/// The subject of the annotation.
		/// </para>
		/// </param>
		/// <param name="description">
		/// <para>
		/// A description of the annotation.
		/// </para>
		/// </param>
		/// <param name="fileName">
		/// <para>
		/// The name to be associated with the attachment.
		/// </para>
		/// </param>
		/// <param name="fileData">
		/// <para>
		/// The binary data associated with the attachment.
		/// </para>
		/// </param>
		/// <returns>
		/// <para>The identifier of the newly saved annotation.</para>
		/// </returns>
		public Guid SaveAnnotation(CrmEntityIdentifier targetEntityId, string subject, string description, string fileName, byte[] fileData)
		{
			CrmEntity annotation = CreateAnnotation(targetEntityId, subject, description, fileName, fileData);		
			return _proxy.SaveEntity(annotation);
		}

		/// <summary>
		/// <para>
		/// Loads the current settings stored in the CRM.
		/// </para>
		/// </summary>
		/// <returns>
		/// <para>The requested <see cref="Settings"/> collection.</para>
		/// </returns>
		public Settings LoadSettings()
		{
			ISettingsWorker worker = getSettingsWorker();
			return worker.LoadSettings(_proxy.ActualProxy);
		}

		/// <summary>
		/// <para>
		/// Stores the given settings into the CRM, overwriting any previous
		/// values.
		/// </para>
		/// </summary>
		/// <param name="settings">The settings to store.</param>
		/// <param name="affectedCount">
		/// <para>Contains the number of affected entities.</para>
		/// </param>
		public void CommitSettings(Settings settings, out int affectedCount)
		{
			ISettingsWorker worker = getSettingsWorker();
			worker.CommitSettings(_proxy.ActualProxy, settings, out affectedCount);
		}

		/// <summary>
		/// <para>
		/// Retrieves the value of the named setting from the CRM.  If the
		/// setting is not present in the CRM then the specified default value
		/// is returned.
		/// </para>
		/// </summary>
		/// <param name="settingName">The setting name.</param>
		/// <param name="defaultValue">The default value to return.</param>
		/// <returns>
		/// <para>The requested value.</para>
		/// </returns>
		public T RetrieveSetting<T>(string settingName, T defaultValue)
		{
			ISettingsWorker worker = getSettingsWorker();
			return worker.RetrieveSetting<T>(_proxy.ActualProxy, settingName, defaultValue);
		}

		private ISettingsWorker getSettingsWorker()
		{
			string settingsWorkerTypeName;
			switch (_proxy.ActualProxy.CrmVersion)
			{
				case MSCrmVersion.V40:
				case MSCrmVersion.V45:
				case MSCrmVersion.V60:
				case MSCrmVersion.Dyn365Online:
				case MSCrmVersion.Dyn365OnPremises:
					settingsWorkerTypeName = "Renlerio.MSCrm.Core.Sdk.Crm50.Sys.SettingsWorkerImpl, Renlerio.MSCrm.Core.Sdk.Crm50";
					break;

				case MSCrmVersion.Preview:
					settingsWorkerTypeName = "Renlerio.MSCrm.Core.Sdk.CrmPreview.Sys.SettingsWorkerImpl, Renlerio.MSCrm.Core.Sdk.CrmPreview";
					break;

				default:
					throw new ArgumentException("Unexpected CRM version.");
			}

			try
			{
				Type type = Type.GetType(settingsWorkerTypeName);
                if (null == type)
                    throw new InvalidOperationException("Unable to create SettingsWorker; missing dependency.  Expected type: " + settingsWorkerTypeName);

				return (ISettingsWorker)Activator.CreateInstance(type);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		/// <summary>
		/// <para>
		/// Queries the related configuration information associated with the
		/// given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntity">
		/// The configured target entity.
		/// </param>
		/// <returns>
		/// <para>
		/// The configuration information associated with the target entity.
		/// </para>
		/// </returns>
		public ConfigurationData GetConfigurationHeader(CrmEntity configuredEntity)
		{
			return this.GetConfigurationHeader(configuredEntity.Name, configuredEntity.Id);
		}

		/// <summary>
		/// <para>
		/// Queries the related configuration information associated with the
		/// given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntityIdentifier">
		/// An identifier of the configured target entity.
		/// </param>
		/// <returns>
		/// <para>
		/// The configuration information associated with the target entity.
		/// </para>
		/// </returns>
		public ConfigurationData GetConfigurationHeader(CrmEntityIdentifier configuredEntityIdentifier)
		{
			return this.GetConfigurationHeader(configuredEntityIdentifier.LogicalName, configuredEntityIdentifier.Id);
		}

		/// <summary>
		/// <para>
		/// Queries the related configuration information associated with the
		/// given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntityName">
		/// The logical name of the configured target entity.
		/// </param>
		/// <param name="configuredEntityId">
		/// The <c>Id</c> of the configured target entity.
		/// </param>
		/// <returns>
		/// <para>
		/// The configuration information associated with the target entity.
		/// </para>
		/// </returns>
		public ConfigurationData GetConfigurationHeader(CrmName configuredEntityName, Guid configuredEntityId)
		{
			IConfigurationWorker worker = getConfigurationWorker();
			return worker.GetConfigurationHeader(_proxy.ActualProxy, configuredEntityName, configuredEntityId);
		}

		/// <summary>
		/// <para>
		/// Queries the product configuration associated with the given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntity">
		/// The target entity.
		/// </param>
		/// <returns>
		/// <para>The retrieved configuration XML.</para>
		/// </returns>
		public string GetConfiguration(CrmEntity configuredEntity)
		{
			return this.GetConfiguration(configuredEntity.Name, configuredEntity.Id);
		}

		/// <summary>
		/// <para>
		/// Queries the product configuration associated with the given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntityIdentifier">
		/// An identifier of the configured target entity.
		/// </param>
		/// <returns>
		/// <para>The retrieved configuration XML.</para>
		/// </returns>
		public string GetConfiguration(CrmEntityIdentifier configuredEntityIdentifier)
		{
			return this.GetConfiguration(configuredEntityIdentifier.LogicalName, configuredEntityIdentifier.Id);
		}

		/// <summary>
		/// <para>
		/// Queries the product configuration associated with the given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntityName">
		/// The logical name of the configured target entity.
		/// </param>
		/// <param name="configuredEntityId">
		/// The <c>Id</c> of the configured target entity.
		/// </param>
		/// <returns>
		/// <para>The retrieved configuration XML.</para>
		/// </returns>
		public string GetConfiguration(CrmName configuredEntityName, Guid configuredEntityId)
		{
			IConfigurationWorker worker = getConfigurationWorker();
			return worker.GetConfiguration(_proxy.ActualProxy, configuredEntityName, configuredEntityId);
		}

		/// <summary>
		/// <para>
		/// Queries the product configuration associated with the given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntity">
		/// The target entity.
		/// </param>
		/// <param name="header">
		/// Receives the stored configuration information.
		/// </param>
		/// <returns>
		/// <para>The retrieved configuration XML.</para>
		/// </returns>
		public string GetConfigurationEx(CrmEntity configuredEntity, out ConfigurationData header)
		{
			return this.GetConfigurationEx(configuredEntity.Name, configuredEntity.Id, out header);
		}

		/// <summary>
		/// <para>
		/// Queries the product configuration associated with the given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntityIdentifier">
		/// An identifier of the configured target entity.
		/// </param>
		/// <param name="header">
		/// Receives the stored configuration information.
		/// </param>
		/// <returns>
		/// <para>The retrieved configuration XML.</para>
		/// </returns>
		public string GetConfigurationEx(CrmEntityIdentifier configuredEntityIdentifier, out ConfigurationData header)
		{
			return this.GetConfigurationEx(configuredEntityIdentifier.LogicalName, configuredEntityIdentifier.Id, out header);
		}

		/// <summary>
		/// <para>
		/// Queries the product configuration associated with the given entity.
		/// </para>
		/// </summary>
		/// <param name="configuredEntityName">
		/// The logical name of the configured target entity.
		/// </param>
		/// <param name="configuredEntityId">
		/// The <c>Id</c> of the configured target entity.
		/// </param>
		/// <param name="header">
		/// Receives the stored configuration information.
		/// </param>
		/// <returns>
		/// <para>The retrieved configuration XML.</para>
		/// </returns>
		public string GetConfigurationEx(CrmName configuredEntityName, Guid configuredEntityId, out ConfigurationData header)
		{
			IConfigurationWorker worker = getConfigurationWorker();
			return worker.GetConfigurationEx(_proxy.ActualProxy, configuredEntityName, configuredEntityId, out header);
		}

		/// <summary>
		/// <p>
		/// Creates or updates the related configuration entity to store the
		/// provided product configuration XML.
		/// </p>
		/// </summary>
		/// <param name="configuredEntity">
		/// <para>
		/// The target entity with which the configuration information is associated.
		/// </para>
		/// </param>
		/// <param name="configuration">
		/// <para>The configuration XML to store.</para>
		/// </param>
		public void SaveConfiguration(CrmEntity configuredEntity, string configuration, bool compress = true)
		{
			this.SaveConfiguration(configuredEntity.Name, configuredEntity.Id, configuration, compress);
		}

		/// <summary>
		/// <p>
		/// Creates or updates the related configuration entity to store the
		/// provided product configuration XML.
		/// </p>
		/// </summary>
		/// <param name="configuredEntity">
		/// <para>
		/// The target entity with which the configuration information is associated.
		/// </para>
		/// </param>
		/// <param name="configuration">
		/// <para>The configuration XML to store.</para>
		/// </param>
		[Obsolete("This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.")]
		public void SaveConfiguration(CrmEntity configuredEntity, string configuration, bool compress, int saveAttempts = 0)
		{
			this.SaveConfiguration(configuredEntity.Name, configuredEntity.Id, configuration, compress);
		}

		/// <summary>
		/// <p>
		/// Creates or updates the related configuration entity to store the
		/// provided product configuration XML.
		/// </p>
		/// </summary>
		/// <param name="configuredEntityIdentifier">
		/// <para>
		/// An identifier of the target entity with which the configuration information is associated.
		/// </para>
		/// </param>
		/// <param name="configuration">
		/// <para>The configuration XML to store.</para>
		/// </param>
		public void SaveConfiguration(CrmEntityIdentifier configuredEntityIdentifier, string configuration, bool compress = true)
		{
			this.SaveConfiguration(configuredEntityIdentifier.LogicalName, configuredEntityIdentifier.Id, configuration, compress);
		}

		/// <summary>
		/// <p>
		/// Creates or updates the related configuration entity to store the
		/// provided product configuration XML.
		/// </p>
		/// </summary>
		/// <param name="configuredEntityIdentifier">
		/// <para>
		/// An identifier of the target entity with which the configuration information is associated.
		/// </para>
		/// </param>
		/// <param name="configuration">
		/// <para>The configuration XML to store.</para>
		/// </param>
		[Obsolete("This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.")]
		public void SaveConfiguration(CrmEntityIdentifier configuredEntityIdentifier, string configuration, bool compress, int saveAttempts = 0)
		{
			this.SaveConfiguration(configuredEntityIdentifier.LogicalName, configuredEntityIdentifier.Id, configuration, compress);
		}

		/// <summary>
		/// <p>
		/// Creates or updates the related configuration entity to store the
		/// provided product configuration XML.
		/// </p>
		/// </summary>
		/// <param name="configuredEntityName">
		/// <para>
		/// The logical name of the target entity with which the configuration
		/// information is associated.
		/// </para>
		/// </param>
		/// <param name="configuredEntityId">
		/// <para>
		/// The <c>Id</c> of the target entity with which the configuration
		/// information is associated.
		/// </para>
		/// </param>
		/// <param name="configuration">
		/// <para>The configuration XML to store.</para>
		/// </param>
		public void SaveConfiguration(CrmName configuredEntityName, Guid configuredEntityId, string configuration, bool compress = true)
		{
			// An empty Guid means the target record has not been created yet, so there is nothing
			// for the configuration to attach to.
			if (configuredEntityId.IsEmpty())
				throw new ArgumentException("The configured entity must be saved before a configuration can be saved.");

			IConfigurationWorker worker = getConfigurationWorker();
			worker.SaveConfiguration(_proxy.ActualProxy, configuredEntityName, configuredEntityId, configuration, compress);
		}

		/// <summary>
		/// <p>
		/// Creates or updates the related configuration entity to store the
		/// provided product configuration XML.
		/// </p>
		/// </summary>
		/// <param name="configuredEntityName">
		/// <para>
		/// The logical name of the target entity with which the configuration
		/// information is associated.
		/// </para>
		/// </param>
		/// <param name="configuredEntityId">
		/// <para>
		/// The <c>Id</c> of the target entity with which the configuration
		/// information is associated.
		/// </para>
		/// </param>
		/// <param name="configuration">
		/// <para>The configuration XML to store.</para>
		/// </param>
		[Obsolete("This method overload is deprecated.  The number of save attempts is determined by resiliency policy definitions.")]
		public void SaveConfiguration(CrmName configuredEntityName, Guid configuredEntityId, string configuration, bool compress, int saveAttempts = 0)
		{
			if (configuredEntityId.IsEmpty())
				throw new ArgumentException("The configured entity must be saved before a configuration can be saved.");

			IConfigurationWorker worker = getConfigurationWorker();
			worker.SaveConfiguration(_proxy.ActualProxy, configuredEntityName, configuredEntityId, configuration, compress);
		}

		/// <summary>
		/// <para>Deletes the related configuration entity, if present.</para>
		/// </summary>
		/// <param name="configuredEntity">
		/// <para>
		/// The target entity whose configuration should be removed.
		/// </para>
		/// </param>
		public void DeleteConfiguration(CrmEntity configuredEntity)
		{
			this.DeleteConfiguration(configuredEntity.Name, configuredEntity.Id);
		}

		/// <summary>
		/// <para>Deletes the related configuration entity, if present.</para>
		/// </summary>
		/// <param name="configuredEntityIdentifier">
		/// <para>
		/// An identifier of the target entity whose configuration should be
		/// removed.
		/// </para>
		/// </param>
		public void DeleteConfiguration(CrmEntityIdentifier configuredEntityIdentifier)
		{
			this.DeleteConfiguration(configuredEntityIdentifier.LogicalName, configuredEntityIdentifier.Id);
		}

		/// <summary>
		/// <para>Deletes the related configuration entity, if present.</para>
		/// </summary>
		/// <param name="configuredEntityName">
		/// <para>
		/// The logical name of the target entity whose configuration should be
		/// removed.
		/// </para>
		/// </param>
		/// <param name="configuredEntityId">
		/// <para>
		/// The <c>Id</c> of the target entity whose configuration should be
		/// removed.
		/// </para>
		/// </param>
		public void DeleteConfiguration(CrmName configuredEntityName, Guid configuredEntityId)
		{
			IConfigurationWorker worker = getConfigurationWorker();
			worker.DeleteConfiguration(_proxy.ActualProxy, configuredEntityName, configuredEntityId);
		}

		private IConfigurationWorker getConfigurationWorker()
		{
			string configurationWorkerTypeName;
			switch (_proxy.ActualProxy.CrmVersion)
			{
				case MSCrmVersion.V40:
				case MSCrmVersion.V45:
				case MSCrmVersion.V60:
				case MSCrmVersion.Dyn365Online:
				case MSCrmVersion.Dyn365OnPremises:
					configurationWorkerTypeName = "Renlerio.MSCrm.Core.Sdk.Crm50.Sys.ConfigurationWorkerImpl, Renlerio.MSCrm.Core.Sdk.Crm50";
					break;

				case MSCrmVersion.Preview:
					configurationWorkerTypeName = "Renlerio.MSCrm.Core.Sdk.CrmPreview.Sys.ConfigurationWorkerImpl, Renlerio.MSCrm.Core.Sdk.CrmPreview";
					break;

				default:
					throw new ArgumentException("Unexpected CRM version.");
			}

			try
			{
				Type type = Type.GetType(configurationWorkerTypeName);
                if (null == type)
                    throw new InvalidOperationException("Unable to create ConfigurationWorker; missing dependency.  Expected type: " + configurationWorkerTypeName);

				return (IConfigurationWorker)Activator.CreateInstance(type);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		internal SysWorker(CrmServiceProxy proxy)
		{
			this._proxy = proxy;
		}

		private readonly CrmServiceProxy _proxy;
	}
}
