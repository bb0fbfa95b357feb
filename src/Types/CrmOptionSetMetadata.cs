/*
 * Holds an option set's names, description, customizable and global flags, and its options as
 * value-label pairs.
 */
using System;

namespace Renlerio.MSCrm.Core.Types
{
    public sealed class CrmOptionSetMetadata
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public bool IsCustomizable { get; set; }

        public bool IsGlobal { get; set; }

        public Guid MetadataId { get; set; }

        public string Name { get; set; }

        public CrmOption[] Options { get; set; }
    }
}
