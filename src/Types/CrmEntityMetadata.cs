using System;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Types
{
    /// <summary>
    /// The class for metadata of dynamics entities.
    /// </summary>
    public sealed class CrmEntityMetadata
    {
        /// <summary>
        /// Plain metadata holder; ManyToOneRelationships reuse the one-to-many type, seen from the
        /// referencing side.
        /// </summary>
        public string EntityName { get; set; }

        public string PluralEntityName { get; set; }

        public CrmName LogicalName { get; set; }

        /// <summary>
        /// Unique Integer Code of Entity is Retrieved from Dynamics CRM Server
        /// </summary>
        public int ObjectTypeCode { get; set; }

        public Guid MetadataId { get; set; }
        public CrmAttributeMetadata[] Attributes { get; set; }

        public CrmManyToManyRelationshipMetadata[] ManyToManyRelationships { get; set; }

        public CrmOneToManyRelationshipMetadata[] ManyToOneRelationships { get; set; }

        public CrmOneToManyRelationshipMetadata[] OneToManyRelationships { get; set; }
    }
}
