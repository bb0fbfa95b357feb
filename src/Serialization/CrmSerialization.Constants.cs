namespace Renlerio.MSCrm.Core.Serialization
{
    /// <summary>
    /// Common constants defitions.
    /// </summary>
    static class Constants
    {
        /// <summary>
        /// Suffix string used when binding a relationship for deep inserts.
        /// </summary>
        public const string EntityReferenceSuffix = "@odata.bind";

        /// <summary>
        /// Suffix string used for annotation on entity containing MS CRM type name.
        /// </summary>
        public const string EntityReferenceTypeField = "@odata.type";

        /// <summary>
        /// Name of the annontation for expressing the string value of the result in a strong data type.
        /// </summary>
        public const string FormattedValueAnnotation = "OData.Community.Display.V1.FormattedValue";

        /// <summary>
        /// Name of the annotation used to express an EntityReference data type (lookups, owner and customer are these).
        /// </summary>
        public const string LookupLogicalNameAnnotation = "Microsoft.Dynamics.CRM.lookuplogicalname";

        /// <summary>
        /// String that is pre-pend to any OData type (name of complex CRM data types).
        /// </summary>
        public const string StrongTypePrefix = "Microsoft.Dynamics.CRM.";
    }
}
