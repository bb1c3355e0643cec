/*
 * Walks a group policy item tree as a processor and builds a GPOStruct of containers, each keyed
 * by an '@'-joined item path and a header set, with setting rows attached to them. A table info
 * node must be processed before its settings, because each setting row is added to the container
 * found for its parent table. Paths come from the virtual GetItemPath, so a subclass can transform
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.ObjectParsing;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicyStructBuilder: GroupPolicyItemsProcessor
    {
        private GPOStruct _policyStruct = new GPOStruct();

        public GroupPolicyStructBuilder()
        {            
        }

        public override void ProcessNode(GroupPolicyContainer container)
        {
            string path = GetItemPath(container);

            // Only childless containers whose path holds GpConstants.DelimeterItemsPath get an
            // entry, recorded under the parent's path with no headers.
            if (path.Contains( GpConstants.DelimeterItemsPath) && container.Children.Count == 0)
            {
                GPOContainer gpoc = new GPOContainer();
                gpoc.bNoMoreHeaders = true;
                gpoc.Path = GetItemPath(container.Parent);
                _policyStruct.Elements.Add(gpoc);
            }
        }
        
        /// <summary>
        /// Creates new <code>GPOContainer</code> if there is no existing one.
        /// </summary>
        /// <param name="tableInfo"><code>GroupPolicyTableInfo</code> to serialize</param>
        public override void ProcessNode(GroupPolicyTableInfo tableInfo)
        {                       
            string path = GetItemPath(tableInfo);            
            // Reuses an existing container with the same path and header set, so repeated tables
            // of the same shape share one container.
            GPOContainer sGPOC = FindGpoContainer(tableInfo);
            
            if (sGPOC == null)
            {
                sGPOC = new GPOContainer();
                sGPOC.bNoMoreHeaders = true;
                sGPOC.Path = path;
                sGPOC.Headers.AddRange(tableInfo.Headers);
                _policyStruct.Elements.Add(sGPOC);
            }
        }

        private GPOContainer FindGpoContainer(GroupPolicyTableInfo info)
        {
            string path = GetItemPath(info);
            GPOContainer result = null;
            if (_policyStruct.Elements.Count > 0)
            {
                // Searching backwards returns the most recently added match when several
                // containers share a path and headers.
                for (int i = _policyStruct.Elements.Count - 1; i >= 0; i--)
                {
                    if (_policyStruct.Elements[i].Path == path)
                    {
                        GPOContainer current = _policyStruct.Elements[i];
                        if (current.Headers.Count == info.Headers.Count)
                        {
                            // Headers match when the counts are equal and each stored header is
                            // found in the table's headers, so order is ignored; stored [A, B]
                            // matches table [B, A].
                            if (current.Headers.FindAll(h => info.Headers.Contains(h)).Count == info.Headers.Count)
                            {
                                result = _policyStruct.Elements[i];
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        public override void ProcessNode(GroupPolicySetting setting)
        {
            string preffix = GetSettingPath(setting);

            if (setting.Values.Count > 0)
            {
                GPOSetting ps = new GPOSetting();
                // An empty first value is dropped before the columns are built, so values ["", x,
                // y] give columns [x, y]; otherwise every value becomes a column.
                if (string.IsNullOrEmpty(setting.Values[0]))
                {
                    for (int i = 1; i < setting.Values.Count; i++)
                    {
                        ps.Columns.Add(setting.Values[i]);
                    }
                }
                else
                {
                    ps.Columns.AddRange(setting.Values);
                }
                if (!string.IsNullOrEmpty(preffix) && ps.Columns.Count > 0)
                {
                    // The prefix from an enclosing setting is joined to the first column; prefix
                    // Rule1 and columns [Name, On] give [Rule1@Name, On].
                    ps.Columns[0] = string.Format("{0}@{1}", preffix, ps.Columns[0]);
                }
                // The parent must be a GroupPolicyTableInfo whose container already exists;
                // otherwise the lookup yields null and Add throws.
                FindGpoContainer(setting.Parent as GroupPolicyTableInfo).Settings.Add(ps);
            }
        }

        internal GPOStruct Result
        {
            get
            {
                return _policyStruct;
            }
        }

        /// <summary>
        /// Gets path to given <code>GroupPolicyItem</code> instance.
        /// </summary>
        protected virtual string GetItemPath(GroupPolicyItem item)
        {
            string result = string.Empty;
            // Walks from the item up to the root, prepending each named item's name and skipping
            // the root (no parent) and unnamed items; a table T under P under C under the root
            // yields C@P@T.
            for (GroupPolicyItem current = item; current != null; current = current.Parent)
            {
                if (!string.IsNullOrEmpty(current.Name) && current.Parent != null)
                {
                    result = string.IsNullOrEmpty(result) ?
                                                   current.Name :
                                                   string.Format("{0}@{1}", current.Name, result);
                }

            }
            return result;
        }

        private string GetSettingPath(GroupPolicySetting setting)
        {
            string suffix = string.Empty;
            
            GroupPolicyItem current = null;

            if (setting != null)
            {
                // Looks exactly three levels above the setting. If that ancestor is a setting with
                // at least one value, its first value becomes the prefix; otherwise the result is
                // the empty string.
                current = setting.Parent;
                if (current != null)
                {
                    current = current.Parent;
                    if (current != null)
                    {
                        current = current.Parent;
                        if (current != null)
                        {
                            if ((current is GroupPolicySetting) &&
                                (((GroupPolicySetting)current).Values.Count > 0))
                                {
                                    suffix = ((GroupPolicySetting)current).Values[0];
                                } 
                        }
                    }
                }
            }
            return suffix;
        }
    }
}
