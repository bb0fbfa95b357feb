// The settings worker that SysWorker loads by name from the Crm50 binding's assembly, which the
// CRM stand-in provides. It is the product's own logic and works only through ICrmServiceProxy.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sdk.Crm50.Sys
{
	/// <summary>
	/// Keeps each setting in an exp_setting record holding its name and value.
	/// </summary>
	public class SettingsWorkerImpl : Core.Sys.ISettingsWorker
	{
		private const string NameAttribute = "exp_name";
		private const string ValueAttribute = "exp_value";

		public Core.Sys.Settings LoadSettings(ICrmServiceProxy proxy)
		{
			var settings = new Core.Sys.Settings();
			foreach (var record in proxy.Query(new CrmQueryExpression(settings.Name, NameAttribute, ValueAttribute)))
				settings.Add(new Core.Sys.Setting(record.Id, record.GetString(NameAttribute), record.GetString(ValueAttribute)));
			return settings;
		}

		/// <summary>
		/// Creates the new settings, updates the changed ones and deletes those marked for deletion,
		/// taking them out of the collection; affectedCount is the number of records written.
		/// </summary>
		public void CommitSettings(ICrmServiceProxy proxy, Core.Sys.Settings settings, out int affectedCount)
		{
			affectedCount = 0;
			foreach (var setting in settings.EnumSettings().ToList())
			{
				if (setting.IsMarkedForDeletion)
				{
					if (!setting.Id.Equals(Guid.Empty))
					{
						proxy.Delete(settings.Name, setting.Id);
						affectedCount++;
					}
					settings.Remove(setting);
				}
				else if (setting.Id.Equals(Guid.Empty) || setting.IsDirty)
				{
					var record = setting.Id.Equals(Guid.Empty) ? new CrmEntity(settings.Name) : new CrmEntity(settings.Name, setting.Id);
					record.SetString(NameAttribute, setting.Name);
					record.SetString(ValueAttribute, setting.Value);
					setting.SetId(proxy.Save(record));
					affectedCount++;
				}
			}
		}

		/// <summary>
		/// The setting's text converted to T, or the default when there is no such setting.
		/// </summary>
		public T RetrieveSetting<T>(ICrmServiceProxy proxy, string settingName, T defaultValue)
		{
			var query = new CrmQueryExpression(new Core.Sys.Settings().Name, ValueAttribute)
			{
				Criteria = new CrmFilterExpression(new CrmConditionExpression(NameAttribute, CrmConditionOperator.Equal, settingName))
			};
			var record = proxy.Query(query).FirstOrDefault();
			if (record == null)
				return defaultValue;

			return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, record.GetString(ValueAttribute));
		}
	}
}
