/*
 * Holds a related entity name, a relationship name and a sequence of related entities as one
 * mutable group, with every value settable later.
 */
using System.Collections.Generic;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core
{
    public sealed class CrmRelatedEntitySet
    {
        public CrmRelatedEntitySet(CrmName relatedEntityName, string relationshipName, IEnumerable<CrmEntity> relatedCrmEntities)
        {
            this.RelatedEntityName = relatedEntityName;
            this.RelationshipName = relationshipName;
            // The sequence is stored as passed, not enumerated or copied, so a deferred query runs
            // again each time a caller enumerates it.
            this.RelatedCrmEntities = relatedCrmEntities;
        }

        public CrmName RelatedEntityName { get; set; }
        public string RelationshipName { get; set; }
        public IEnumerable<CrmEntity> RelatedCrmEntities { get; set; }
    }
}
