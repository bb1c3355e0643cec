/*
 * Resolves only tables with exactly two headers whose second header is empty or exactly "Enabled",
 * and matches settings only through the dictionary.
 */
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;
using GroupPolicyReportingLibrary;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    public class GpObjectMatcherSpecific : GpObjectMatcher
    {
        public override GpObject GetGpObject(GroupPolicyTableInfo tableInfo, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            GpObject gpo = null;
            // Any other table, such as one with headers ["Name", "Disabled"], returns null without
            // walking its ancestors.
            if (tableInfo.Headers.Count == 2)
            {
                if (string.IsNullOrEmpty(tableInfo.Headers[1]) ||
                    string.Compare(tableInfo.Headers[1], "Enabled") == 0)
                {
                    gpo = base.GetGpObject(tableInfo, matching);
                }
            }
            return gpo;
        }

        protected override GpObject ProcessNode(GroupPolicySetting setting, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            GpObject gpo = null;
            // An unmatched setting gives null, so the walk moves on to the next ancestor instead
            // of creating an object.
            if (matching.TryGetValue(setting, out gpo))
            {
                return gpo;
            }

            return null;
        }
    }
}
