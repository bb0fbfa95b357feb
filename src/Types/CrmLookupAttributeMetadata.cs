namespace Renlerio.MSCrm.Core.Types
{
    /// <summary>
    /// The class for metadata of dynamics lookup attributes.
    /// </summary>
    public class CrmLookupAttributeMetadata : CrmAttributeMetadata
    {
        /// <summary>
        /// Logical names of the entities this lookup may reference.
        /// </summary>
        public string[] Targets { get; set; }
    }
}
