using System;
using System.Collections.Generic;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Represents a "multi-select" value.
    /// </summary>
    public sealed class CrmMultiSelect : ICloneable
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public CrmMultiSelect()
        {
        }

        /// <summary>
        /// Creates a new instance using values.
        /// </summary>
        /// <param name="values">A collection of multiselect logical constant values.</param>
        public CrmMultiSelect(List<int> values)
            : this(values, null)
        {

        }

        /// <summary>
        /// Creates a new instance using values.
        /// </summary>
        /// <param name="values">A collection of multiselect logical constant values.</param>
        /// <param name="formattedValue">The friendly formatted value.</param>
        public CrmMultiSelect(List<int> values, string formattedValue)
        {
            // Copies the list, so later changes to the caller's list do not leak in; a null list
            // throws.
            Values = new List<int>(values);
            FormattedValue = formattedValue;
        }

        /// <summary>
        /// A collection of multiselect constants.
        /// </summary>
        public List<int> Values { get; }

        /// <summary>
        /// The friendly formatted value.
        /// </summary>
        public string FormattedValue { get; }

        /// <summary>
        /// ICloneable implementation.
        /// </summary>
        public object Clone()
        {
            // The constructor copies Values, so the clone gets its own list; an instance without
            // values clones to another one without values.
            return Values == null ? new CrmMultiSelect() : new CrmMultiSelect(Values, FormattedValue);
        }
    }
}
