/*
 * Helpers for walking the configuration tree. One returns a named child and creates it when it is
 * absent; the other checks its arguments and then returns CheckChildByName's result.
 */
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers
{
    public class ConfigServerNodeHelper
    {
        public static IACNode GetOrCreateChild(IACNode parent, string childNodeName)
        {
            IACNode child;

            parent.ChildrenDict.TryGetValue(childNodeName, out child);
            // A key that is present but holds a null value is also treated as missing, so a new
            // child is added.
            if (child == null)
                child = parent.AddChild(childNodeName);
            
            return child;
        }

        public static IACNode GetChild(IACNode parent, string nodeName)
        {
            ThrowHelper.ThrowIfNull(parent, "parent");
            ThrowHelper.ThrowIfNullOrEmpty(nodeName, "nodeName");

            return parent.CheckChildByName(nodeName);
        }

    }

}
