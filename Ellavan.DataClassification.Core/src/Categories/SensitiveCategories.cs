/*
 * Reads the CategoryID attribute of each child under the configuration server's predefined
 * taxonomies node and returns the distinct values as a read-only set.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;

namespace Ellavan.DataClassification.Core.Categories
{
    public static class SensitiveCategories
    {
        public static IReadOnlyCollection<string> Read()
        {
            var items = new HashSet<string>();
            using (var node = ConfigServerFactory.GetInstance().RetrieveByPath(ConfigStorePaths.PredefinedTaxonomiesNode))
            {
                foreach (var child in node.ChildrenDict.Values)
                {
                    // Each child node is disposed once its attribute is read.
                    using (child)
                    {
                        items.Add(child.GetAttributeString("CategoryID"));
                    }
                }
            }
            return items;
        }
    }
}
