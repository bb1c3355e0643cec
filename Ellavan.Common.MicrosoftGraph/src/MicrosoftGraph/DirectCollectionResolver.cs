/*
 * Fetches a collection for one id over a Graph API connection. The path template is built once in
 * the constructor, and each call puts the id into it with string.Format, sends a GET, reads the
 * whole body and deserializes it. It returns the first deserialized node, or null when nothing
 * came out.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public class DirectCollectionResolver : IDirectCollectionResolver
    {
        private readonly IGraphApiConnection _msGraphConn;

        private readonly string _resourcePathTemplate;

        public DirectCollectionResolver(
            IGraphApiConnection msGraphConn,
            string objectRelativePath,
            string treeProperty,
            IEnumerable<string> reqProperties = null)
        {
            _msGraphConn = msGraphConn;

            // The template is later passed through string.Format, so it needs {0} for the id, and
            // any other literal brace in the path or select list would make that call throw a
            // FormatException.
            _resourcePathTemplate = CollectionRelativePathUtils.CreateResourcePathTemplate(objectRelativePath, treeProperty, reqProperties);
        }

        private string CreateResourcePath(string id)
        {
            return string.Format(_resourcePathTemplate, id);
        }

        public JsonNode Resolve(string id)
        {
            IEnumerable<JsonNode> nodes = null;

            // The response and the reader are both disposed once the body has been read, before
            // the parsed nodes are inspected.
            using (var response = _msGraphConn.Get(CreateResourcePath(id)))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // The success flag is ignored, and the null or empty check below alone decides
                // whether anything is returned.
                JsonDeserializer.TryDeserialize(reader.ReadToEnd(), out nodes);

            }

            if (nodes == null || !nodes.Any())
            {
                return null;
            }

            return nodes.First();
        }
    }
}
