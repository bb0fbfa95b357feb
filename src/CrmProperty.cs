using System;
using System.Diagnostics;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.CustomFunctions;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Represents a logical name/object value pair.
    /// </summary>
    [DebuggerDisplay("{Name}, {DataType}: {Value}")]
    public sealed class CrmProperty
    {
        /// <summary>
        /// The CRM logical property name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The CRM property value.
        /// </summary>
        /// <remarks>
        /// This value is the actual data and must be understood in terms of its actual source type.
        /// </remarks>
        public readonly object Value;

        /// <summary>
        /// The CRM property data type.
        /// </summary>
        /// <remarks>
        /// This value must be interpreted in terms of the actual source type based on the <c>IsFromSource</c> flag.  If
        /// the <c>IsFromSource</c> flag is <see langword="false"/>, the value must be interpreted in terms of its actual target
        /// data type, that is, <see cref="Type"/>.
        /// </remarks>
        public readonly CrmPropType DataType;

        /// <summary>
        /// The .NET Type of the associated CRM property value from the source perspective.
        /// </summary>
        /// <remarks>
        /// If this value is <see langword="null"/>, then this <c>CrmProperty</c> is not from the source.  In this
        /// case the <c>ActualDataType</c> and <c>Value</c> fields are based on the CRM service.
        /// </remarks>
        public readonly Type ActualDataType;

        /// <summary>
        /// A null actual type marks a target property; IsForTarget and IsFromSource rely on that.
        /// </summary>
        private CrmProperty(string name, object value, CrmPropType dataType, Type actualDataType)
        {
            this.Name = name;
            this.Value = value;
            this.DataType = dataType;

            // Only FromSource sets a non-null value here.
            this.ActualDataType = actualDataType;
        }

        /// <summary>
        /// Creates a new <see cref="CrmProperty"/> instance from a source perspective.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The property value based on the specified <paramref name="actualSourceType"/>.</param>
        /// <param name="sourceType">The source property value data type.</param>
        /// <param name="actualSourceType">The actual .NET type represented by <paramref name="value"/>.</param>
        /// <returns>A new instance.</returns>
        public static CrmProperty FromSource(string name, object value, CrmPropType sourceType, Type actualSourceType)
        {
            // Required because a null would mark the property as a target one.
            if (null == actualSourceType) throw new ArgumentNullException("actualSourceType");

            // Validate the source type.
            return (sourceType >= CrmPropType.SrcMIN && sourceType <= CrmPropType.SrcMAX) ? new CrmProperty(name, value, sourceType, actualSourceType) :
                throw new ArgumentException("Source data type out of range for '" + name + "'.");
        }

        /// <summary>
        /// Creates a new <see cref="CrmProperty"/> instance from a source perspective.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The property value based on the target data type.</param>
        /// <param name="targetType">The target property value data type.</param>
        /// <returns>A new instance.</returns>
        public static CrmProperty ForTarget(string name, object value, CrmPropType targetType)
        {
            // Validate the target type.
            return (targetType >= CrmPropType.DstMIN && targetType <= CrmPropType.DstMAX) ? new CrmProperty(name, value, targetType, null) :
                throw new ArgumentException("Target data type out of range for '" + name + "'.");
        }

        /// <summary>
        /// Retrieves an actual value for a given source attribute.
        /// </summary>
        /// <param name="sourceAttribute">Specifies how to retrieve the value from a source perspective.</param>
        /// <returns>The requested value.</returns>
        public object GetValue(SourceAttribute sourceAttribute = SourceAttribute.Default)
        {
            // Option-set values give their text or number depending on the attribute; any other
            // attribute returns the whole CrmNamedValue.
            if (this.Value is CrmNamedValue namedValue)
            {
                switch (sourceAttribute)
                {
                    case SourceAttribute.OptionSetText:
                        return namedValue.Name;
                    case SourceAttribute.OptionSetValue:
                        return namedValue.Value;
                }
            }
            else if (this.Value is CrmEntityIdentifier id)
            {
                // Entity references can be read as id, logical name or display name; Default
                // returns the identifier itself.
                switch (sourceAttribute)
                {
                    case SourceAttribute.Id:
                        return id.Id;
                    case SourceAttribute.LogicalName:
                        return id.LogicalName.Value;
                    case SourceAttribute.EntityText:
                        return id.RefName;
                }
            }
            // Plain values ignore sourceAttribute.
            return this.Value;
        }

        /// <summary>
        /// Returns <see langword="true"/> if the given instance was created from a
        /// source perspective.
        /// </summary>
        public bool IsForTarget => null == this.ActualDataType;

        /// <summary>
        /// Returns <see langword="true"/> if the given instance was created from a
        /// target perspective.
        /// </summary>
        public bool IsFromSource => null != this.ActualDataType;
    }
}
