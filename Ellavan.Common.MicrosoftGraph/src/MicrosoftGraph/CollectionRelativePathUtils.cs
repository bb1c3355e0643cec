/*
 * Builds a relative Graph path by joining an object path and a property with a slash, then appends
 * a $select query of comma-joined names when any properties are requested.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.MicrosoftGraph
{
    public static class CollectionRelativePathUtils
    {
        public static string CreateResourcePathTemplate(string objectRelativePath, string treeProperty, IEnumerable<string> requestedProperties = null)
        {
            // The object path may carry a format placeholder such as {0}, which
            // DirectCollectionResolver later fills with string.Format.
            var result = objectRelativePath + "/" + treeProperty;

            string selectOption = null;

            if (requestedProperties != null && requestedProperties.Any())
            {
                selectOption = string.Join(",", requestedProperties.ToArray());
            }
            else
            {
                selectOption = string.Empty;
            }

            // A null or empty list leaves no query string. For example, ("users/{0}", "memberOf",
            // ["id","displayName"]) gives "users/{0}/memberOf?$select=id,displayName".
            if (!string.IsNullOrEmpty(selectOption))
            {
                result += "?$select=" + selectOption;
            }

            return result;
        }
    }
}
