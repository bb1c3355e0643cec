/*
 * Runs the base ancestor walk, then adds one multi-valued property to the found object, named
 * after the table's first header or "Value" when there are no headers. Settings here match only
 * through the dictionary.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using GroupPolicyReportingLibrary;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    public class GpObjectMatcherMultiValue : GpObjectMatcher
    {
        public override GpObject GetGpObject(GroupPolicyTableInfo tableInfo, Dictionary<GroupPolicyItem, GpObject> matching)
        {
		    var atp = new ObjectProperty
		    {
				MultiValue = true
			};

            GpObject objectToUpdate = base.GetGpObject(tableInfo, matching);
            if (tableInfo.Headers.Count > 0)
            {
                atp.Name = tableInfo.Headers[0];
            }
            else
            {
                atp.Name = "Value";
            }
            objectToUpdate.Properties.Add(atp);
            return objectToUpdate;
        }

        /// <summary>
        /// Drops the base single-value fallback: only settings already in the dictionary match.
        /// </summary>
        protected override GpObject ProcessNode(GroupPolicySetting setting, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            GpObject gpo;
            matching.TryGetValue(setting, out gpo);

            return gpo;
        }
    }
}
