/*
 * Holds a named request whose properties live in the base dictionary; RequestTypeName appends the
 * suffix.
 */
using System;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Represents a CRM request.
    /// </summary>
    public sealed class CrmRequest : CrmRequestResponseBase
    {
        /// <exclude/>
        public CrmRequest(string requestName)
            : base(requestName)
        {
            // Keeps the suffix from doubling: "Retrieve" gives "RetrieveRequest", while
            // "RetrieveRequest" throws; a null name throws NullReferenceException.
            if (requestName.EndsWith("Request")) throw new ArgumentException("Invalid request name; request names do not contain the suffix 'Request'.");
        }

        /// <exclude/>
        public string RequestName => base.Name;

        /// <exclude/>
        public string RequestTypeName => base.Name + "Request";

        /// <exclude/>
        public void Set<T>(string propertyName, T value)
        {
            // A repeated name replaces the earlier value.
            base[propertyName] = value;
        }
        
        /// <exclude/>
        public T Get<T>(string propertyName)
        {
            // An unset name throws KeyNotFoundException; a stored value that cannot be cast to T
            // throws.
            return (T)base[propertyName];
        }
    }
}
