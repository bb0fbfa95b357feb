/*
 * Holds a named boolean managed property; the name is kept by the generic base, and the
 * single-argument constructor starts the value at false.
 */
namespace Renlerio.MSCrm.Core
{
    /// <exclude/>
    public sealed class CrmBooleanManagedProperty : CrmManagedProperty<bool>
    {
        /// <exclude/>
        public CrmBooleanManagedProperty(bool value, string managedPropertyLogicalName)
            : base(managedPropertyLogicalName)
        {
            this.Value = value;
        }

        /// <exclude/>
        public CrmBooleanManagedProperty(string managedPropertyLogicalName)
            : this(false, managedPropertyLogicalName)
        {
        }
    }
}
