using System;
using System.Diagnostics;
using Renlerio.MSCrm.Core.Serialization;
using Renlerio.MPC.Common.Integration.MSCrm;
using Newtonsoft.Json;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// An immutable instance used to identify a CRM entity by logical name and unique id.
    /// </summary>
    /// <remarks>
    /// Use <see cref="Null"/> (previously <see cref="Empty"/>) instead of <see langword="null"/>.
    /// </remarks>
    [JsonConverter(typeof(CrmEntityIdentifierConverter))]
    [DebuggerStepThrough]
    public sealed class CrmEntityIdentifier : ICloneable
    {
        #region ctors
        /// <exclude/>
        private CrmEntityIdentifier()
        {
            // The Null instance uses an empty logical name and no id, a state the public
            // constructors refuse to build.
            this.LogicalName = CrmName.Empty;
            this._id = null;
            this.RefName = null;
        }

        /// <exclude/>
        public CrmEntityIdentifier(CrmName logicalName, Guid id)
            : this(logicalName, id, null)
        { }

        /// <exclude/>
        public CrmEntityIdentifier(CrmName logicalName, Guid id, string name)
        {
            // An empty name or an all-zero id is rejected so that only Null carries the missing-id
            // state.
            if (logicalName.IsEmpty() || id.CompareTo(Guid.Empty) == 0)
                throw new ArgumentException("Invalid entity specification; invalid entity name or id.");
            this.LogicalName = logicalName;
            this._id = id;
            this.RefName = name;
        }
        #endregion

        #region Static Members
        /// <summary>
        /// Created once through the private constructor; comparisons against Null depend on this
        /// single shared instance.
        /// </summary>
        private static readonly CrmEntityIdentifier _null = new CrmEntityIdentifier();

        /// <summary>
        /// Represents the NULL value of the <see cref="CrmEntityIdentifier"/> type.
        /// </summary>
        public static CrmEntityIdentifier Null { get { return _null; } }

        /// <exclude/>
        [Obsolete("Use the .Null instance rather than .Empty.")]
        public static CrmEntityIdentifier Empty { get { return _null; } }
        #endregion

        /// <summary>
        /// Nullable so that Null can report HasId false while Id still returns Guid.Empty.
        /// </summary>
        private readonly Guid? _id;

        #region Public Properties
        /// <summary>
        /// Optional entity name reference
        /// </summary>
        public readonly string RefName;

        /// <summary>
        /// The CRM entity's logical name.
        /// </summary>
        public readonly CrmName LogicalName;

        /// <summary>
        /// The CRM entity's unique id.
        /// </summary>
        public Guid Id { get { return this._id ?? Guid.Empty; } }

        /// <summary>
        /// Indicates whether the CRM entity's unique id is available.
        /// </summary>
        public bool HasId { get { return this._id.HasValue; } }
        #endregion

        #region Object Overrides - Equals, IsEqualTo, ToString and GetHashCode.
        /// <exclude/>
        public override bool Equals(object obj)
        {
            // A non-identifier argument becomes null, so it is equal only when this instance is
            // also null, which cannot happen for a receiver.
            return this == (obj as CrmEntityIdentifier);
        }

        /// <exclude/>
        public static bool operator ==(CrmEntityIdentifier rhs, CrmEntityIdentifier lhs)
        {
            // The parameter names are swapped against their positions; the comparison is
            // symmetric, so results are unaffected.
            var left = (object)lhs;
            var right = (object)rhs; // Cast both to object to prevent overloaded operator from infinite looping.
            if (left == null && right == null)
                return true;
            else if (left == null || right == null) return false;
            // Equality uses only the logical name and id; RefName is ignored, so two identifiers
            // that differ only in name are equal.
            return ((string)lhs.LogicalName == (string)rhs.LogicalName) && (lhs.Id == rhs.Id);
        }

        /// <exclude/>
        public static bool operator !=(CrmEntityIdentifier rhs, CrmEntityIdentifier lhs)
        {
            return !(lhs == rhs);
        }

        /// <exclude/>
        public override int GetHashCode()
        {
            // Built from the same logical name and id that equality compares.
            return (((string)this.LogicalName)?.GetHashCode() ?? 0) ^ this.Id.GetHashCode();
        }

        /// <exclude/>
        public override string ToString()
        {
            // Null is matched by value, so any identifier with an empty name and Guid.Empty also
            // prints as the Null instance.
            return this == _null ? "NULL Instance" :
                (string.IsNullOrEmpty(this.RefName) ?
                    (string)this.LogicalName + ", " + this.Id.ToString("B") :
                    (string)this.LogicalName + ", " + this.Id.ToString("B") + ", \"" + this.RefName + "\"");
        }
        #endregion

        #region ICloneable Members
        /// <exclude/>
        public CrmEntityIdentifier Clone() { return (this == Null) ? Null : new CrmEntityIdentifier(this.LogicalName, this.Id, RefName); }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// The explicit interface member returns the strongly typed clone.
        /// </summary>
        object ICloneable.Clone() { return Clone(); }

        #endregion
    }
}
