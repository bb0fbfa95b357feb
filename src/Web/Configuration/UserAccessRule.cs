/*
 * Reads one access rule from an XML element: the entity type, the access level granted when the
 * rule holds, a read-only reason, and an optional filter built from the element's inner XML.
 */
using System.Xml.XPath;
using Renlerio.Common.Security;
using Renlerio.Common.Xml;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Web.Configuration {
    public sealed class UserAccessRule {
        public CrmName LogicalName;
        public AccessLevel AccessLevelIfTrue;
        public string ReasonIfReadOnly;
        public CrmFilterExpression FilterExpression;

        public AccessLevel AccessLevelIfFalse {
            get {
                // The false level is the inverse of the true one, e.g. CreateReadReadWrite gives
                // ReadOnly and any other value gives CreateReadReadWrite.
                return AccessLevelIfTrue == AccessLevel.CreateReadReadWrite
                           ? AccessLevel.ReadOnly
                           : AccessLevel.CreateReadReadWrite;
            }
        }

        public UserAccessRule(XPathNavigator entityNode) {
            LogicalName = new CrmName(entityNode.GetAttributeValue("entityType", null));

            string accessLevel = entityNode.GetAttributeValue("accessLevelIfTrue", null);
            // When the attribute is absent the level keeps its enum default; an unrecognized name
            // makes Enum.Parse throw.
            if (null != accessLevel)
                AccessLevelIfTrue = (AccessLevel)System.Enum.Parse(typeof(AccessLevel), accessLevel);

            ReasonIfReadOnly = entityNode.GetAttributeValue("reasonIfReadOnly", null);

            string innerXml = entityNode.InnerXml;
            if (!string.IsNullOrEmpty(innerXml))
                FilterExpression = UserAccessRulesSerializer.ToCrmFilterExpression(innerXml);
        }
    }
}
