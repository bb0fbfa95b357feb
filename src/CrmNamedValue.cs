using System;
using System.Diagnostics;
using System.Globalization;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// An immutable instance used to represent CRM's OptionSet metadata.
    /// </summary>
    /// <remarks>
    /// Use <see cref="Null"/> (previously <see cref="Empty"/>) instead of <see langword="null"/>.
    /// </remarks>
    [DebuggerStepThrough]
    public sealed class CrmNamedValue : ICloneable
    {
        /// <summary>
        /// Nullable so that Null can be told apart from a real option value of 0.
        /// </summary>
        private readonly int? _value;

        /// <exclude/>
        private CrmNamedValue()
        {
            // A name is allowed to be null, even with a real value.
            this._value = null;
            this.Name = null;
        }

        /// <exclude/>
        public CrmNamedValue(int value) : this(value, null){}

        /// <exclude/>
        public CrmNamedValue(int value, string name)
        {
            // Any int is accepted, including 0 and negatives.
            this._value = value;
            this.Name = name;
        }
        
        #region Static Members
        private static readonly CrmNamedValue _null = new CrmNamedValue();
        
        /// <summary>
        /// Represents the NULL value of the <see cref="CrmNamedValue"/> type.
        /// </summary>
        public static CrmNamedValue Null { get { return _null; } }
        
        /// <exclude/>
        [Obsolete("Use the .Null instance rather than .Empty.")]
        public static CrmNamedValue Empty { get { return _null; } }
        #endregion
        
        #region Object Overrides - ToString
        /// <exclude/>
        public override string ToString()
        {
            // Null is matched by reference here, since this type does not overload ==.
            return this == _null ? "NULL Instance" :
                (this.Value.ToString(CultureInfo.InvariantCulture) + ", " + (this.Name == null ? CrmConstants.NullString : "\"" + this.Name + "\""));
        }
        #endregion
        
        #region Public Properties
        /// <summary>
        /// The CRM OptionSet value, if available.
        /// </summary>
        public int Value => this._value ?? 0;

        /// <summary>
        /// Indicates whether the CRM OptionSet value is available.
        /// </summary>
        public bool HasValue => this._value != null;

        /// <summary>
        /// Optional: The name for the associated CRM OptionSet value.
        /// </summary>
        public readonly string Name;
        #endregion

        #region ICloneable Members

        /// <exclude/>
        public CrmNamedValue Clone() { return (this == Null) ? Null : new CrmNamedValue(this.Value, Name); }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// The explicit interface member returns the strongly typed clone.
        /// </summary>
        object ICloneable.Clone() { return Clone(); }

        #endregion
    }
}
