/*
 * Finds the audit object a report table belongs to by walking up the table's ancestors. Each
 * ancestor is dispatched on its exact runtime type to a ProcessNode overload, and the walk stops
 * at the first non-null result. Settings and tables are looked up in the caller's matching
 * dictionary, while containers and sections are built from their names. Derived matchers change
 * the outcome by overriding GetGpObject or the overloads.
 */
using System;
using System.Collections.Generic;
using GroupPolicyReportingLibrary;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    public class GpObjectMatcher
    {
        private Dictionary<Type, Func<GroupPolicyItem, Dictionary<GroupPolicyItem, GpObject>, GpObject>> _parsers;

        public GpObjectMatcher()
        {
            // The lambdas call ProcessNode through this, so overrides in derived matchers are the
            // ones that run; ancestors of any other runtime type, subclasses of these included,
            // are passed over.
            _parsers = new Dictionary<Type, Func<GroupPolicyItem, Dictionary<GroupPolicyItem, GpObject>, GpObject>>
            {
                {typeof(GroupPolicyTableInfo), (e, o) => ProcessNode((GroupPolicyTableInfo) e, o)},
                {typeof(GroupPolicySetting), (e, o) => ProcessNode((GroupPolicySetting) e, o)},
                {typeof(GroupPolicyContainer), (e, o) => ProcessNode((GroupPolicyContainer) e, o)},
                {typeof(GroupPolicySection), (e, o) => ProcessNode((GroupPolicySection) e, o)},
            };
        }

        public virtual GpObject GetGpObject(GroupPolicyTableInfo tableInfo, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            GpObject matchedObject = null;

            // The walk starts at the parent, so the table itself is never looked up; the result is
            // null when no ancestor yields an object.
            var it = tableInfo.Parent;
            while (it != null && matchedObject == null)
            {
                if (_parsers.ContainsKey(it.GetType()))
                {
                    matchedObject = _parsers[it.GetType()](it, matching);
                }

                it = it.Parent;
            }

            return matchedObject;
        }

        protected virtual GpObject ProcessNode(GroupPolicyTableInfo tableInfo, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            GpObject gpo;
            matching.TryGetValue(tableInfo, out gpo);

            return gpo;
        }

        protected virtual GpObject ProcessNode(GroupPolicySetting setting, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            GpObject gpo;
            if (!matching.TryGetValue(setting, out gpo))
            {
                // An unmatched setting with exactly one value yields a new object named after that
                // value, whose path is the setting's path, a backslash and the name; it is not
                // added to the dictionary.
                if (setting.Values != null && setting.Values.Count == 1) // create a grand child directly
                {
                    gpo = new GpObject();
                    gpo.ObjectName = setting.Values[0];
                    gpo.ObjectPath = setting.GetItemPath() + @"\" + gpo.ObjectName;
                }
            }

            return gpo;
        }

        protected virtual GpObject ProcessNode(GroupPolicyContainer container, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            return BuildFromGpItem(container);
        }

        protected virtual GpObject ProcessNode(GroupPolicySection section, Dictionary<GroupPolicyItem, GpObject> matching)
        {
            return BuildFromGpItem(section);
        }

        protected static GpObject BuildFromGpItem(GroupPolicyItem gpItem)
        {
            GpObject gpo = null;
            // A null or empty name yields null, which lets the walk go on to the next ancestor.
            if (!string.IsNullOrEmpty(gpItem.Name))
            {
                gpo = new GpObject();
                gpo.ObjectPath = gpItem.GetItemPath();
                gpo.ObjectName = gpItem.Name;
            }
            return gpo;
        }
    }
}
