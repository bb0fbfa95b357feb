using System;
using Renlerio.Common.Utility;

namespace Renlerio.MSCrm.Core.Types
{
    /// <summary>
    /// The class for metadata of dynamics attributes.
    /// </summary>
    public class CrmAttributeMetadata
    {
        public string AttributeTypeName { get; set; }

        public string LogicalName { get; set; }

        public bool IsCustomField { get; set; }

        public string DataTypeName { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string AttributeOf { get; set; }

        public string CalculationOf { get; set; }

        public string AggregateOf { get; set; }

        public int? MaxLength { get; set; }

        /// <summary>
        /// True when any of AttributeOf, AggregateOf or CalculationOf is non-empty, meaning the
        /// value is derived from other attributes.
        /// </summary>
        public bool IsMetaAttribute { get { return !(string.IsNullOrEmpty(AttributeOf) && string.IsNullOrEmpty(AggregateOf)) || !string.IsNullOrEmpty(CalculationOf); } }

        /// <summary>
        /// Matches a fixed set of logical names using the AreEqual helper; any other name gives
        /// false.
        /// </summary>
        public bool IsRenlerioAttribute { get { return LogicalName.AreEqual("CFMrenlerioconfig") || LogicalName.AreEqual("CFIrenleriolinenumber") || LogicalName.AreEqual("new_renlerioconfig") || LogicalName.AreEqual("new_renleriolinenumber") || LogicalName.AreEqual("exp_config") || LogicalName.AreEqual("exp_linenumber") || LogicalName.AreEqual("exp_recordid"); } }

        public Guid MetadataId { get; set; }

        public object DataType { get; set; }

        /// <summary>
        /// If the attribute is valid for create operation.
        /// </summary>
        public bool IsValidForCreate { get; set; }

        /// <summary>
        /// If the attribute is valid for update operation.
        /// </summary>
        public bool IsValidForUpdate { get; set; }

        /// <summary>
        /// If the attribute is valid for read operation.
        /// </summary>
        public bool IsValidForRead { get; set; }
    }
}
