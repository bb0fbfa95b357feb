using System.Collections.Generic;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Base class for <see cref="CrmRequest"/> and <see cref="CrmResponse"/>.
    /// </summary>
    public abstract class CrmRequestResponseBase
    {
        /// <exclude/>
        protected CrmRequestResponseBase(string name)
        {
            // The name is not validated here; CrmRequest checks its own rule.
            this._name = name;
        }
        
        /// <exclude/>
        protected string Name { get { return this._name; } }
        
        /// <exclude/>
        protected object this[string propertyName]
        {
            // Throws for unknown keys; keys are case-sensitive.
            get { return this._props[propertyName]; }
            set { this._props[propertyName] = value; }
        }
        
        private readonly string _name;
        
        /// <summary>
        /// Holds properties by name; insertion order is not guaranteed when they are enumerated.
        /// </summary>
        private readonly Dictionary<string, object> _props = new Dictionary<string,object>();
        
        /// <summary>
        /// Supplies an enumeration of the properties in this request.
        /// </summary>
        /// <returns>An enumerable of <see cref="KeyValuePair{TKey,TValue}"/> objects.</returns>
        public IEnumerable<KeyValuePair<string, object>> EnumProperties()
        {
            // Enumerated lazily, so a change during iteration throws.
            foreach (var kvp in this._props)
                yield return kvp;
        }
        
        /// <summary>
        /// Gets the current number of properties in this request.
        /// </summary>
        /// <value>The current number of properties in this request.</value>
        public int PropertyCount { get { return _props.Count; } }
    }
}
