/*
 * Parses per-organization access rules from XML and converts filter expressions between XML and
 * CrmFilterExpression objects. UserAccessRules reads every /orgs/org element once, at
 * construction, into a dictionary keyed by organization name and then by entity logical name.
 * GetRule looks up both levels and returns null when either is missing. The serializer reads two
 * filter formats: a lowercase unnamespaced one, which ToFilterXml also writes, and a capitalized
 * one in a query namespace. Nested filters are parsed recursively.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Renlerio.Common.Xml;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
using System.Linq;
using System.Xml.Linq;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Web.Configuration
{
    public sealed class UserAccessRules
    {
        /// <summary>
        /// The outer key is the organization name and the inner key is the entity logical name.
        /// </summary>
        private readonly Dictionary<string, Dictionary<CrmName, UserAccessRule>> _rules;

        public UserAccessRules(string ruleXml)
        {
            _rules = parseUserAccessRules(ruleXml);
        }

        public UserAccessRule GetRule(string organizationName, CrmName entityLogicalName)
        {
            Dictionary<CrmName, UserAccessRule> rulesDictionary;
            // An unknown organization gives null; a null organizationName makes TryGetValue throw.
            if (!_rules.TryGetValue(organizationName, out rulesDictionary)) return null;

            UserAccessRule rule;
            return rulesDictionary.TryGetValue(entityLogicalName, out rule) ? rule : null;
        }

        private static Dictionary<string, Dictionary<CrmName, UserAccessRule>> parseUserAccessRules(string userAccessRulesXml)
        {
            var orgRules = new Dictionary<string, Dictionary<CrmName, UserAccessRule>>();

            // Null or empty XML yields an empty rule set, so every GetRule call returns null.
            if (!string.IsNullOrEmpty(userAccessRulesXml))
            {
                XPathNavigator n = XmlCommon.GetNavigator(userAccessRulesXml);
                XPathNodeIterator iter = n.Select(@"/orgs/org");
                while (iter.MoveNext())
                {
                    XPathNavigator org = iter.Current;
                    string orgName = XmlCommon.GetAttributeValue(org, "name", string.Empty);

                    var rules = new Dictionary<CrmName, UserAccessRule>();
                    XPathNodeIterator rulesIter = org.Select(@"rules/rule");
                    while (rulesIter.MoveNext())
                    {
                        var rule = new UserAccessRule(rulesIter.Current);
                        // A second rule with the same logical name in one org makes Add throw,
                        // which fails the constructor.
                        rules.Add(rule.LogicalName, rule);
                    }

                    // A repeated org name replaces the earlier rules rather than merging them, so
                    // the last org element wins.
                    if (orgRules.ContainsKey(orgName))
                        orgRules[orgName] = rules;
                    else
                        orgRules.Add(orgName, rules);
                }
            }

            return orgRules;
        }
    }

    public static class UserAccessRulesSerializer
    {
        public static CrmFilterExpression ToCrmFilterExpression(this string xmlExpression)
        {
            // Null or empty input returns null rather than an empty filter.
            if (string.IsNullOrEmpty(xmlExpression))
                return null;

            XElement filterExprXml;
            XElement root = XElement.Parse(xmlExpression);
            // A lowercase "conditions" child selects the unnamespaced format; otherwise the
            // namespaced "Conditions" element is tried.
            if ((filterExprXml = root.Element("conditions")) == null)
            {
                XNamespace queryNamespace = "http://schemas.microsoft.com/crm/2006/Query";
                filterExprXml = root.Element(queryNamespace + "Conditions");
                if (filterExprXml == null)
                {
                    // When neither format is found, the input is logged and an empty filter is
                    // returned.
                    Log.Write(string.Format("Unable to parse UserAccessRules {0}", xmlExpression));
                    return new CrmFilterExpression();
                }

                CrmConditionExpression[] conditions = GetCurrentConditions(filterExprXml, queryNamespace);
                var filterExpr = new CrmFilterExpression();
                // The FilterOperator text must be a CrmLogicalOperator name or Enum.Parse throws;
                // if the element is absent, reading Value throws.
                filterExpr.FilterOperator = (CrmLogicalOperator)Enum.Parse(typeof(CrmLogicalOperator), root.Element(queryNamespace + "FilterOperator").Value);
                filterExpr.AddConditions(conditions);
                // Each Filter child is turned back into a string and parsed by this same method,
                // so it must carry its own conditions and operator.
                if (root.Elements(queryNamespace + "Filters").Count() > 0)
                {
                    foreach (XElement subFilterExpr in root.Element(queryNamespace + "Filters").Elements(queryNamespace + "Filter"))
                    {
                        filterExpr.AddFilters(new[] {ToCrmFilterExpression(subFilterExpr.ToString())});
                    }
                }
                return filterExpr;
            }

            CrmConditionExpression[] currentConditions = GetCurrentConditions(filterExprXml, XNamespace.None);
            CrmFilterExpression filterExpression = new CrmFilterExpression();
            filterExpression.FilterOperator = (CrmLogicalOperator) Enum.Parse(typeof (CrmLogicalOperator), root.Element("filterOperator").Value);
            filterExpression.AddConditions(currentConditions);
            if (root.Elements("filters").Count() > 0)
            {
                // Only the first "filters" element is read, because Element returns the first
                // match.
                foreach (XElement subFilterExpression in root.Element("filters").Elements("filter"))
                {
                    filterExpression.AddFilters(new[] { ToCrmFilterExpression(subFilterExpression.ToString()) });
                }
            }
            return filterExpression;
        }

        private static CrmConditionExpression[] GetCurrentConditions(XElement currentConditionsXml, XNamespace xmlns)
        {
            if (currentConditionsXml == null)
                return null;

            // The array length counts every child node, but only condition elements fill slots,
            // starting at index 0. For example, two condition elements plus a comment node give
            // length 3, and the last slot stays null.
            CrmConditionExpression[] currentConditions = new CrmConditionExpression[currentConditionsXml.Nodes().Count()];
            int index = 0;
            // The namespace picks the element names: camel-case names with no namespace, or
            // Pascal-case names in the given namespace.
            if (xmlns == XNamespace.None)
            {
                foreach (XElement conditionXml in currentConditionsXml.Elements("condition"))
                {
                    var condition = new CrmConditionExpression();
                    condition.AttributeName = conditionXml.Element("attributeName").Value;
                    condition.Operator = (CrmConditionOperator) Enum.Parse(typeof (CrmConditionOperator), conditionXml.Element("operator").Value);
                    condition.Values = GetValueArray(conditionXml.Element("values"));
                    currentConditions[index++] = condition;
                }
            }
            else
            {
                foreach (XElement conditionXml in currentConditionsXml.Elements(xmlns + "Condition"))
                {
                    var condition = new CrmConditionExpression();
                    condition.AttributeName = conditionXml.Element(xmlns + "AttributeName").Value;
                    condition.Operator = (CrmConditionOperator)Enum.Parse(typeof(CrmConditionOperator), conditionXml.Element(xmlns + "Operator").Value);
                    condition.Values = GetValueArray(conditionXml.Element(xmlns + "Values"));
                    currentConditions[index++] = condition;
                }                
            }
            return currentConditions;
        }

        private static object[] GetValueArray(XContainer valueNodes)
        {
            // An empty values element gives an empty array. Each child's text becomes a string
            // value, so values read back as strings whatever type they had when written.
            if (valueNodes.Elements().Count() == 0) return new object[0];

            var values = new List<object>();
            foreach (XElement valueX in valueNodes.Elements())
            {
                values.Add(valueX.Value);
            }
            return values.ToArray();
        }

        /// <summary>
        /// Writes the lowercase format that ToCrmFilterExpression reads: filterOperator,
        /// conditions, and nested filters.
        /// </summary>
        public static XElement ToFilterXml(this CrmFilterExpression crmFilterExpression)
        {
            XElement filterX = new XElement("filter");
            filterX.Add(GenerateFilterOperatorXml(crmFilterExpression.FilterOperator));
            filterX.Add(GenerateFilterConditionsXml(crmFilterExpression.Conditions));

            // The filters element is written only when there are subfilters; the reader treats its
            // absence as none.
            if (crmFilterExpression.Filters.Length != 0)
            {
                XElement filtersX = new XElement("filters");
                foreach (CrmFilterExpression filter in crmFilterExpression.Filters)
                {
                    filtersX.Add(filter.ToFilterXml());
                }
                filterX.Add(filtersX);
            }
            return filterX;
        }

        private static XElement GenerateFilterOperatorXml(CrmLogicalOperator op)
        {
            // The operator is written by enum name, matching the Enum.Parse used on read.
            return new XElement("filterOperator", op.ToString());
        }

        private static XElement GenerateFilterConditionsXml(CrmConditionExpression[] conditions)
        {
            XElement filterConditions = new XElement("conditions");
            foreach (CrmConditionExpression condition in conditions)
            {
                filterConditions.Add(condition.ToConditionXml());
            }
            return filterConditions;
        }

        public static XElement ToConditionXml(this CrmConditionExpression crmConditionExpression)
        {
            XElement conditionX = new XElement("condition");
            conditionX.Add(new XElement("attributeName", crmConditionExpression.AttributeName));
            conditionX.Add(new XElement("operator", crmConditionExpression.Operator.ToString()));

            XElement valuesX = new XElement("values");
            // Null Values writes an empty values element, which reads back as an empty array, not
            // null.
            if (crmConditionExpression.Values != null)
            {
                foreach (object value in crmConditionExpression.Values)
                {
                    // Each value is stored as element content and comes back from the reader as
                    // its string text.
                    valuesX.Add(new XElement("value", value));
                }
            }
            conditionX.Add(valuesX);
            return conditionX;
        }
    }
}
