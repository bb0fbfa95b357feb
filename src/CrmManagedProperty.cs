/*
 * Generic base for managed properties: the logical name is fixed at construction, while the typed
 * value and the change flag stay publicly settable.
 */
namespace Renlerio.MSCrm.Core
{
    /// <exclude/>
    public abstract class CrmManagedProperty<T>
    {
        /// <exclude/>
        protected CrmManagedProperty(string managedPropertyLogicalName)
        {
            ManagedPropertyLogicalName = managedPropertyLogicalName;
        }

        /// <exclude/>
        public bool CanBeChanged { get; set; }
        
        /// <exclude/>
        public string ManagedPropertyLogicalName { get; private set; }
        
        /// <exclude/>
        public T Value { get; set; }
    }
}
