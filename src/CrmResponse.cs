/*
 * Holds a named response whose properties are filled through InternalSet and read back typed
 * through Get.
 */
namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Represents a CRM response.
    /// </summary>
    public sealed class CrmResponse : CrmRequestResponseBase
    {
        /// <exclude/>
        public CrmResponse(string responseName)
            : base(responseName)
        {
        }

        /// <exclude/>
        public string ResponseName => base.Name;

        /// <exclude/>
        public void InternalSet(string propertyName, object value)
        {
            // A repeated name replaces the earlier value.
            base[propertyName] = value;
        }

        /// <exclude/>
        public T Get<T>(string propertyName)
        {
            // An unset name throws KeyNotFoundException; a stored value of another type fails the
            // cast.
            return (T)base[propertyName];
        }
    }
}
