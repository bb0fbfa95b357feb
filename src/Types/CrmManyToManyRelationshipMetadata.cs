/*
 * Describes a many-to-many relationship: its two entities, the attribute each uses in the
 * intersect entity, and the intersect entity's name, along with the fields shared through the base
 * class.
 */
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Types
{
    /// <summary>
    /// Class definition for metadata of M:M relationship.
    /// </summary>
    public sealed class CrmManyToManyRelationshipMetadata : CrmRelationshipMetadataBase
    {
        public CrmName Entity1LogicalName { get; set; }

        public string Entity1IntersectAttribute { get; set; }

        public CrmName Entity2LogicalName { get; set; }

        public string Entity2IntersectAttribute { get; set; }

        public CrmName IntersectEntityName { get; set; }
    }
}
