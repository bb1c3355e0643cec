using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    /// <summary>
    /// Methods extending IACNode class
    /// </summary>
    public static class NodeExtensions
    {
        /// <summary>
        /// Check if node doesn't contain child node with specific name
        /// </summary>
        /// <param name="node">node to check</param>
        /// <param name="childName">child name</param>
        /// <returns>false if child with such name exists, else true</returns>
        public static bool CheckIfNoChildWithName(this IACNode node, string childName)
        {
            // The found child, if any, is disposed after the check, so callers get only the yes or
            // no answer.
            using (var child = node.CheckChildByName(childName))
            {
                return child == null;
            }
        }
        /// <summary>
        /// Add child without return value
        /// </summary>
        /// <param name="node">node to which child will be added</param>
        /// <param name="childName">child name</param>
        public static void AddChildNoReturnValue(this IACNode node, string childName)
        {
            // The returned child handle is disposed at once; only the child added to the tree
            // remains.
            node.AddChild(childName).Dispose();
        }
    }
}
