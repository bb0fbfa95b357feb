namespace Renlerio.MSCrm.Core.Sys
{
    /// <summary>
    /// These are key names. Changing a string value changes the key that is looked up, and as
    /// constants they are compiled into every caller.
    /// </summary>
    public static class EntitySettings
    {
        /// <summary>
        /// Is the underlying entity configurable at all. If false, the custom attributes do not need to be populated or mapped.
        /// </summary>
        public const string IsConfigurable = "isConfigurable";

        /// <summary>
        /// Custom picklist values for fendelix_configurationstatus on configuration instance row that are affected by pricing/recalculation, etc.
        /// </summary>
        public const string EditableStatusValues = "editableStatusValues";
    }
}
