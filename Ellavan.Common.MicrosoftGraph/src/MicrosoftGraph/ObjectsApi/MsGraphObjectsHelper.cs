/*
 * Reads directory data for Graph objects. GetMemberOf lists what a service principal is a member
 * of, by fetching all results from its memberOf path. GetDirectoryRolesInternal turns a raw JSON
 * response string into directory role models. It keeps only entries of the value array whose odata
 * type matches the directory role type, ignoring case, and copies only the role fields that are
 * present.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph.Models;

namespace Ellavan.Common.MicrosoftGraph.ObjectsApi
{
    public class MsGraphObjectsHelper
    {
        public static IEnumerable<MsGraphObject> GetMemberOf(IGraphApiConnection connection, MsGraphDataModel.MsGraphServicePrincipal svc)
        {
            // The path joins the relative path, the object id and memberOf with slashes; with
            // relative path P and id 42 it is P/42/memberOf.
            var endpoint = svc.RelativePath + "/" + svc.ObjectId + "/memberOf";
            var api = new MsGraphObjectsApi<MsGraphObject>();
            return api.GetAll(connection, endpoint);
        }

        /// <summary>
        /// This is an iterator, so nothing is parsed until the caller enumerates the result.
        /// </summary>
        internal static IEnumerable<MsGraphDirectoryRole> GetDirectoryRolesInternal(string jsonStr)
        {
            // Invalid JSON yields an empty sequence rather than an exception, and the string is
            // parsed twice: once here to test it and once below to use it.
            if (!JsonDeserializer.TryDeserialize(jsonStr, out _))
            {
                yield break;
            }

            var jNodes = JsonDeserializer.Deserialize(jsonStr);

            // Only the first deserialized node that has a value property is used; if no node has
            // one, jValues stays null and nothing is yielded.
            var graphObj = jNodes.FirstOrDefault(x => x.Properties.ContainsKey(@"value"));
            var jValues = graphObj?.Properties[@"value"].GetValues().Where(x => string.Equals(x.GetNodeValue().Properties[@"@odata.type"].GetValue(), @"#microsoft.graph.directoryRole", System.StringComparison.OrdinalIgnoreCase));
            if (jValues == null)
            {
                yield break;
            }

            foreach (var jValue in jValues)
            {
                yield return ParseDirectoryRoleNode(jValue);
            }
        }

        /// <summary>
        /// A property missing from the node leaves the matching field at its default.
        /// </summary>
        private static MsGraphDirectoryRole ParseDirectoryRoleNode(JsonVal jObj)
        {
            var result = new MsGraphDirectoryRole();
            var roleNode = jObj.GetNodeValue();

            if (roleNode.TryGetProperty("id", out var id))
            {
                result.ObjectId = id;
            }
            
            if (roleNode.TryGetProperty("description", out var description))
            {
                result.description = description;
            }
            
            if (roleNode.TryGetProperty("displayName", out var displayName))
            {
                result.displayName = displayName;
            }
            
            if (roleNode.TryGetProperty("roleTemplateId", out var roleTemplateId))
            {
                result.roleTemplateId = roleTemplateId;
            }
            
            return result;
        }
    }
}
