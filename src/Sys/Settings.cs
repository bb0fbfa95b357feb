using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.MSCrm.Core;
using Renlerio.MSCrm.Core.Types;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.Common.Utility;

namespace Renlerio.MSCrm.Core.Sys
{
	/// <summary>
	/// <para>
	/// A collection of <see cref="Setting"/> objects stored in CRM entities of type <c>exp_setting</c>.
	/// </para>
	/// </summary>
	public sealed class Settings : IRenlerioEntityType
	{
		#region IRenlerioEntityType Implementation

		/// <summary>
		/// <para>
		/// Gets the <c>CrmName</c> value associated with this type.
		/// </para>
		/// </summary>
		public CrmName Name
		{
			get { return CrmName.exp_setting; }
		}

		#endregion

		/// <summary>
		/// <para>
		/// Gets the number of <see cref="Setting"/>s contained in the collection.
		/// </para>
		/// </summary>
		public int Count
		{
			get { return _settings.Count; }
		}

		/// <summary>
		/// <para>
		/// Adds the specified <see cref="Setting"/>.
		/// </para>
		/// </summary>
		public void Add(Setting setting)
		{
			// Throws when a setting with the same name is already present, compared
			// case-insensitively; the indexer setter is the path that replaces instead.
			_settings.Add(setting.Name, setting);
		}

		/// <summary>
		/// <para>
		/// Removes the specified <see cref="Setting"/>.
		/// </para>
		/// </summary>
		public void Remove(Setting setting)
		{
			_settings.Remove(setting.Name);
		}

		/// <summary>
		/// <para>
		/// Gets or sets the named <see cref="Setting"/>.
		/// </para>
		/// </summary>
		public string this[string settingName]
		{
			// Throws KeyNotFoundException for a missing name; use TryGetSetting or GetSettingValue
			// when absence is expected.
			get { return _settings[settingName].Value; }
			set
			{
				Setting setting;
				// Creates the setting on first assignment, so setting a value never fails because
				// the name is new.
				if (!_settings.TryGetValue(settingName, out setting))
				{
					setting = new Setting(settingName, value);
					_settings.Add(settingName, setting);
				}
				else
				{
					setting.Value = value;
				}
			}
		}

		/// <summary>
		/// <para>
		/// Attempts to retrieve the specified setting; a return value of
		/// <c>true</c> indicates the setting was found, <c>false</c>
		/// otherwise.
		/// </para>
		/// </summary>
		/// <param name="settingName">
		/// <para>The setting name (e.g. <c>exp.cpq.showExpPriceColumns</c>).</para>
		/// </param>
		/// <param name="setting">
		/// <para>
		/// Contains the requested <c>Setting</c> object if the method returns
		/// <c>true</c>; otherwise, <c>undefined</c>.
		/// </para>
		/// </param>
		public bool TryGetSetting(string settingName, out Setting setting)
		{
			return _settings.TryGetValue(settingName, out setting);
		}

		/// <summary>
		/// <para>
		/// Attempts to retrieve the specified entity setting; a return value of
		/// <c>true</c> indicates the setting was found, <c>false</c>
		/// otherwise.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to which the setting applies.</para>
		/// </param>
		/// <param name="settingName">
		/// <para>The setting name.</para>
		/// </param>
		/// <param name="setting">
		/// <para>
		/// Contains the requested <c>Setting</c> object if the method returns
		/// <c>true</c>; otherwise, <c>undefined</c>.
		/// </para>
		/// </param>
		public bool TryGetSetting(CrmName entity, string settingName, out Setting setting)
		{
			return _settings.TryGetValue(getEntitySettingName(entity, settingName), out setting);
		}

		private static string getEntitySettingName(CrmName entity, string settingName)
		{
			// Entity-scoped names are the entity's name, a dot, then the setting name, for example
			// "quote" and "isConfigurable" give "quote.isConfigurable".
			return ((string)entity) + "." + settingName;
		}

		/// <summary>
		/// <para>
		/// Gets the specified setting's value.
		/// </para>
		/// </summary>
		/// <param name="settingName">
		/// <para>The name of the setting to retrieve.</para>
		/// </param>
		/// <param name="defaultValue">
		/// <para>
		/// The value returned if the setting is not present in this collection.
		/// </para>
		/// </param>
		public string GetSettingValue(string settingName, string defaultValue)
		{
			Setting setting;
			return TryGetSetting(settingName, out setting) ? setting.Value : defaultValue;
		}

		/// <summary>
		/// <para>
		/// Gets the specified setting's value for the given entity.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to which the setting applies.</para>
		/// </param>
		/// <param name="settingName">
		/// <para>The name of the setting to retrieve.</para>
		/// </param>
		/// <param name="defaultValue">
		/// <para>
		/// The value returned if the setting is not present in this collection.
		/// </para>
		/// </param>
		public string GetSettingValue(CrmName entity, string settingName, string defaultValue)
		{
			Setting setting;
			return TryGetSetting(entity, settingName, out setting) ? setting.Value : defaultValue;
		}

		/// <summary>
		/// <para>
		/// Sets the named setting's value to the given string for the given
		/// entity.  The setting is created if it does not exist.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to which the setting applies.</para>
		/// </param>
		/// <param name="settingName">
		/// <para>The name of the setting to set.</para>
		/// </param>
		/// <param name="value">
		/// <para>The value to assign to the setting.</para>
		/// </param>
		public void SetSetting(CrmName entity, string settingName, string value)
		{
			this[getEntitySettingName(entity, settingName)] = value;
		}

		/// <summary>
		/// <para>
		/// Determines if the collection contains the specified setting.
		/// </para>
		/// </summary>
		/// <param name="name">
		/// <para>The setting's name.</para>
		/// </param>
		public bool Contains(string name)
		{
			return _settings.ContainsKey(name);
		}

		/// <summary>
		/// <para>
		/// Enumerates the contained settings.
		/// </para>
		/// </summary>
		public IEnumerable<Setting> EnumSettings()
		{
			return _settings.Select<KeyValuePair<string, Setting>, Setting>(
				setting => setting.Value
			);
		}

		/// <summary>
		/// <para>
		/// Determines whether the named entity has been configured to use the
		/// Renlerio 9 product configurator.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to examine.</para>
		/// </param>
		public bool IsEntityConfigurable(CrmName entity)
		{
			string settingName = getEntitySettingName(entity, EntitySettings.IsConfigurable);
			// A missing flag reads as false, and so does any stored value other than "true".
			return Contains(settingName)
				? getBool(this[settingName])
				: false;
		}

		/// <summary>
		/// <para>
		/// Sets the flag indicating that the named entity has been configured
		/// to use the Renlerio 9 product configurator.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to configure.</para>
		/// </param>
		public void SetEntityConfigurableFlag(CrmName entity)
		{
			// Writes only when the flag is not already true, so repeated calls leave the setting
			// untouched.
			if (!IsEntityConfigurable(entity))
				SetSetting(entity, EntitySettings.IsConfigurable, TRUE_VALUE);
		}

		/// <summary>
		/// <para>
		/// Clears the flag indicating that the named entity has been configured
		/// to use the Renlerio 9 product configurator.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to configure.</para>
		/// </param>
		public void ClearEntityConfigurableFlag(CrmName entity)
		{
			// Writes "false" instead of removing the setting, so the entity still shows up in
			// GetConfigurableEntities when inactive entities are included.
			if (IsEntityConfigurable(entity))
				SetSetting(entity, EntitySettings.IsConfigurable, "false");
		}

		/// <summary>
		/// <para>
		/// Gets the collection of status selections for which edit operations
		/// are permitted within the named entity.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to examine.</para>
		/// </param>
		public IEnumerable<int> GetEntityEditableStatusValues(CrmName entity)
		{
			Setting setting;
			if (TryGetSetting(entity, EntitySettings.EditableStatusValues, out setting))
			{
				// Entries that do not parse as integers are skipped without an error, so "1, x,3"
				// yields 1 and 3; int.TryParse accepts a leading space, so " 2" would parse. An
				// empty stored value yields no values at all, not the default.
				foreach (string val in setting.Value.Split(','))
				{
					int v;
					if (int.TryParse(val, out v))
						yield return v;
				}
			}
			else
			{
				// Default value
				yield return 1;
			}
		}

		/// <summary>
		/// <para>
		/// Sets the editable status collection for the named entity.
		/// </para>
		/// </summary>
		/// <param name="entity">
		/// <para>The CRM entity to update.</para>
		/// </param>
		/// <param name="values">
		/// <para>The collection of editable status selections.</para>
		/// </param>
		public void SetEntityEditableStatusValues(CrmName entity, IEnumerable<int> values)
		{
			// Stored as a comma-separated list such as "1,2,5", the same form
			// GetEntityEditableStatusValues splits on.
			SetSetting(
				entity,
				EntitySettings.EditableStatusValues,
				string.Join(",", Array.ConvertAll<int, string>(values.ToArray(), i => i.ToString()))
			);
		}

		/// <summary>
		/// <para>
		/// Enumerates the configurable entities stored in the CRM.
		/// </para>
		/// </summary>
		/// <param name="includeInactive">
		/// <para>Whether to include entities that are marked inactive.</para>
		/// </param>
		public IEnumerable<CrmConfigurableEntitySetting> GetConfigurableEntities(bool includeInactive)
		{
			// Picks every setting whose name ends in "isConfigurable" and strips that marker plus
			// the dot before it, so "quote.isConfigurable" gives the entity "quote". The suffix
			// check is case-sensitive, even though the dictionary keys are not.
			return _settings
				.Select(entry => new { entry, setting = entry.Value })
				.Select(stored => new { stored, isActive = getBool(stored.setting.Value) })
				.Where(flag => flag.stored.setting.Name.EndsWith(CONFIGURABLE_MARKER_NAME) && (includeInactive || flag.isActive))
				.Select(flag => new { flag, entityName = new CrmName(flag.stored.setting.Name.Remove(flag.stored.setting.Name.Length - (CONFIGURABLE_MARKER_NAME.Length + 1))) })
				.Select(named => new CrmConfigurableEntitySetting(named.entityName, named.flag.isActive))
			;
		}

		// -------- Implementation --------

		private const string CONFIGURABLE_MARKER_NAME = "isConfigurable";
		private const string TRUE_VALUE = "true";

		private static bool getBool(string b)
		{
			// Only the exact text "true" counts as true here; how case is treated depends on
			// StringExt.AreEqual.
			return StringExt.AreEqual(b, TRUE_VALUE);
		}

		/// <summary>
		/// Keys ignore case, so "Quote.isConfigurable" and "quote.isconfigurable" refer to the same
		/// setting.
		/// </summary>
		private readonly Dictionary<string, Setting> _settings = new Dictionary<string, Setting>(StringComparer.InvariantCultureIgnoreCase);
	}
}
