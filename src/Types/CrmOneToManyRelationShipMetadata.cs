/*
 * Describes a one-to-many relationship: the referenced entity and attribute on the one side, the
 * referencing entity and attribute on the many side, and cascade settings whose combination yields
 * a relationship type.
 */
using System.Xml.Serialization;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Types
{
    /// <summary>
    /// Class definition for metadata of 1:N relationship.
    /// </summary>
    public sealed class CrmOneToManyRelationshipMetadata : CrmRelationshipMetadataBase
    {
        public CrmName ReferencedEntity { get; set; }

        public string ReferencedAttribute { get; set; }

        public CrmName ReferencingEntity { get; set; }

        public string ReferencingAttribute { get; set; }

        public CrmCascadeConfiguration CascadeConfiguration { get; set; }
    }
}
