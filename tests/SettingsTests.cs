/*
 * Exercises the in-memory Settings collection with no server involved. One test covers
 * case-insensitive keys, dirty tracking, duplicate and missing keys, and the per-entity
 * configurable flags. The other covers how editable status values are stored as comma-separated
 * text and read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Sys;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class SettingsTests
	{
		/// <summary>
		/// Shared entity name whose flag is stored under the key quote.isConfigurable.
		/// </summary>
		private static readonly CrmName quote = new CrmName("quote");

		[Fact]
		public void SettingsCollectionTracksChangesAndEntityFlags()
		{
			var settings = new Settings();
			settings.Add(new Setting(Guid.NewGuid(), "exp.cpq.theme", "blue"));
			settings.Add(new Setting(Guid.NewGuid(), "order.isConfigurable", "false"));
			var loaded = settings.EnumSettings().First();

			Assert.False(loaded.IsDirty);
			// Keys match regardless of case, and assigning the value already held leaves the
			// setting clean.
			settings["EXP.CPQ.THEME"] = "blue";
			Assert.False(loaded.IsDirty);
			settings["exp.cpq.theme"] = "green";
			Assert.True(loaded.IsDirty);
			// A key that differs from an existing one only in case is rejected as a duplicate.
			Assert.Throws<ArgumentException>(() => settings.Add(new Setting(Guid.NewGuid(), "Exp.Cpq.Theme", "red")));
			Assert.Throws<KeyNotFoundException>(() => settings["missing"]);
			Assert.Equal("none", settings.GetSettingValue("missing", "none"));

			settings.SetEntityConfigurableFlag(quote);
			Assert.True(settings.IsEntityConfigurable(quote));
			// Setting the flag creates a new setting that is dirty and still has Guid.Empty as its
			// Id.
			Assert.True(settings.TryGetSetting("quote.isConfigurable", out var flag));
			Assert.True(flag.IsDirty);
			Assert.Equal(Guid.Empty, flag.Id);
			settings.ClearEntityConfigurableFlag(quote);
			Assert.Equal("false", settings["quote.isConfigurable"]);
			Assert.Empty(settings.GetConfigurableEntities(false));
			// Passing true lists both flagged entities even though both flags now hold false.
			Assert.Equal(new[] { "order", "quote" }, settings.GetConfigurableEntities(true).Select(e => e.Name.Value).OrderBy(n => n));

			// Assigning an Id clears the dirty state.
			flag.SetId(Guid.NewGuid());
			Assert.False(flag.IsDirty);
		}

		[Fact]
		public void EditableStatusValuesDefaultToOneAndSkipWhatDoesNotParse()
		{
			var settings = new Settings();

			// With nothing stored, the list defaults to the single value 1.
			Assert.Equal(new[] { 1 }, settings.GetEntityEditableStatusValues(quote));
			settings.SetEntityEditableStatusValues(quote, new[] { 1, 2, 5 });
			Assert.Equal("1,2,5", settings.GetSettingValue(quote, "editableStatusValues", null));
			// Entries are split on commas and parsed one by one, so the unparsable x is dropped,
			// leaving 3 and 4.
			settings.SetSetting(quote, "editableStatusValues", "3, x, 4");
			Assert.Equal(new[] { 3, 4 }, settings.GetEntityEditableStatusValues(quote));
		}
	}
}
