/*
 * Holds the fields common to both kinds of relationship metadata: metadata id, schema name, and
 * the customizable, custom and managed flags.
 */
using System;

namespace Renlerio.MSCrm.Core.Types
{
    public abstract class CrmRelationshipMetadataBase
    {
        public Guid MetadataId { get; set; }

        public bool IsCustomizable { get; set; }

        public bool IsCustomRelationship { get; set; }

        public bool IsManaged { get; set; }

        public string SchemaName { get; set; }
    }
}
