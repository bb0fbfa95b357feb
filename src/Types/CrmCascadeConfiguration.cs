/*
 * Records the cascade behaviour of a relationship for six operations and turns the combination
 * into a CrmRelationshipType. RelationshipType tests four fixed patterns. In three of them every
 * operation is NoCascade except Delete, which selects System (Cascade), Referential (RemoveLink)
 * or ReferentialRestrictDelete (Restrict). Parental needs Cascade everywhere except Merge. Any
 * other combination is Custom.
 */
using System.Diagnostics.CodeAnalysis;

namespace Renlerio.MSCrm.Core.Types
{
    public sealed class CrmCascadeConfiguration
    {
        public CrmRelationshipCascadeType Assign { get; set; }

        public CrmRelationshipCascadeType Delete { get; set; }

        public CrmRelationshipCascadeType Merge { get; set; }

        public CrmRelationshipCascadeType Reparent { get; set; }

        public CrmRelationshipCascadeType Share { get; set; }

        public CrmRelationshipCascadeType Unshare { get; set; }

        public CrmRelationshipType RelationshipType
        {
            get
            {
                // The four patterns cannot match at the same time, so the test order does not
                // change the result. For example, Assign=Cascade, Delete=Cascade and
                // Share=NoCascade matches none of them and gives Custom.
                if (isSystem()) return CrmRelationshipType.System;
                if (isParental()) return CrmRelationshipType.Parental;
                if (isReferential()) return CrmRelationshipType.Referential;
                if (isReferentialWithRestrictDelete()) return CrmRelationshipType.ReferentialRestrictDelete;
                return CrmRelationshipType.Custom;
            }
        }

        private bool isSystem()
        {
            // Differs from the two referential patterns only in Delete, and from Parental in every
            // operation but Delete and Merge.
            return Assign == CrmRelationshipCascadeType.NoCascade &&
                   Share == CrmRelationshipCascadeType.NoCascade &&
                   Unshare == CrmRelationshipCascadeType.NoCascade &&
                   Reparent == CrmRelationshipCascadeType.NoCascade &&
                   Delete == CrmRelationshipCascadeType.Cascade &&
                   Merge == CrmRelationshipCascadeType.NoCascade;
        }

        private bool isParental()
        {
            // Merge must still be NoCascade; the same settings with Merge=Cascade fall through to
            // Custom.
            return Assign == CrmRelationshipCascadeType.Cascade &&
                   Share == CrmRelationshipCascadeType.Cascade &&
                   Unshare == CrmRelationshipCascadeType.Cascade &&
                   Reparent == CrmRelationshipCascadeType.Cascade &&
                   Delete == CrmRelationshipCascadeType.Cascade &&
                   Merge == CrmRelationshipCascadeType.NoCascade;
        }

        private bool isReferential()
        {
            return Assign == CrmRelationshipCascadeType.NoCascade &&
                   Share == CrmRelationshipCascadeType.NoCascade &&
                   Unshare == CrmRelationshipCascadeType.NoCascade &&
                   Reparent == CrmRelationshipCascadeType.NoCascade &&
                   Delete == CrmRelationshipCascadeType.RemoveLink &&
                   Merge == CrmRelationshipCascadeType.NoCascade;
        }

        private bool isReferentialWithRestrictDelete()
        {
            return Assign == CrmRelationshipCascadeType.NoCascade &&
                   Share == CrmRelationshipCascadeType.NoCascade &&
                   Unshare == CrmRelationshipCascadeType.NoCascade &&
                   Reparent == CrmRelationshipCascadeType.NoCascade &&
                   Delete == CrmRelationshipCascadeType.Restrict &&
                   Merge == CrmRelationshipCascadeType.NoCascade;
        }
    }
}
