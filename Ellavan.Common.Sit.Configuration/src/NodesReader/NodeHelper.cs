/*
 * Joins path segments with a backslash between them and none at the ends, e.g. ("a", "b", "c")
 * becomes a\b\c. An empty argument list gives an empty string.
 */
using System;
using System.Text;

namespace Ellavan.Common.Sit.Configuration.NodesReader
{
    public static class NodeHelper
    {
        public static string BuildPath(params string[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            var sb = new StringBuilder();
            // The flag skips the separator before the first segment only.
            bool isDelimiterRequired = false;
            foreach (var item in items)
            {
                if (isDelimiterRequired)
                {
                    sb.Append(@"\");
                }
                else
                {
                    isDelimiterRequired = true;
                }
                sb.Append(item);
            }
            return sb.ToString();
        }
    }
}
