/*
 * Resolves child nodes of an IACNode: GetOrCreateChild reuses or adds a child by name, while
 * GetChild checks both arguments before delegating to CheckChildByName.
 */
using Ellavan.AuditCore;


namespace Ellavan.AuditCoreHelpers
{
    public class ConfigServerNodeHelper
    {
        public static IACNode GetOrCreateChild(IACNode parent, string childNodeName)
        {
            // A name mapped to a null entry counts as missing, so AddChild is called in both
            // cases.
            if (!parent.ChildrenDict.TryGetValue(childNodeName, out var childNode) || childNode == null)
            {
                childNode = parent.AddChild(childNodeName);
            }
            return childNode;
        }

        public static IACNode GetChild(IACNode parent, string nodeName)
        {
            ThrowHelper.ThrowIfNull(parent, StringTable.bm(-95774738));
            ThrowHelper.ThrowIfNullOrEmpty(nodeName, StringTable.bm(-95774733));

            return parent.CheckChildByName(nodeName);
        }
    }
}
