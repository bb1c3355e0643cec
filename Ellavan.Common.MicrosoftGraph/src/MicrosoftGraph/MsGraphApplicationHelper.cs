/*
 * Reads and edits an application's requiredResourceAccess list, which groups access entries under
 * the resource app they belong to, and issues Graph calls for application lookup and password
 * credentials. A Permission's Type picks the entry type: Role maps to "Role" entries, Scope maps
 * to "Scope" entries, and any other type throws. The check, add and remove methods match resource
 * ids case-insensitively and change only the in-memory object. None of them sends the change to
 * Graph itself.
 */
using System;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.Permissions;

namespace Ellavan.Common.MicrosoftGraph
{
    public static class MsGraphApplicationHelper
    {
        /// <summary>
        /// Role goes to the application-permission check and Scope to the delegated one; any other
        /// type throws, with the resource id and code in the message.
        /// </summary>
        public static bool CheckRequiredPermission(MsGraphApplication app, Permission perm)
        {
            if (perm.Type == PermissionType.Role)
            {
                return CheckRequiredApplicationPermission(app, perm.ResourceId, perm.Id);
            }
            if (perm.Type == PermissionType.Scope)
            {
                return CheckRequiredDelegatedPermission(app, perm.ResourceId, perm.Id);
            }
                
            throw new AzureApplicationException($"Unsupported permission type, {perm.Type}, detected for {perm.ResourceId} - {perm.Code}");
        }

        /// <summary>
        /// Finds the one group whose ResourceAppId matches case-insensitively, then the entry equal
        /// to a Role entry with permId. A null list or a missing group gives false, and
        /// SingleOrDefault throws if two groups or two entries match.
        /// </summary>
        public static bool CheckRequiredApplicationPermission(MsGraphApplication app, string resourceAppId, string permId)
        {
            MsGraphResourceAccess resourceAccess = new MsGraphResourceAccess
            {
                Id = permId,
                Type = "Role"
            };
            
            MsGraphRequiredResourceAccess resourceAccessFilter = app.requiredResourceAccess?.SingleOrDefault(ra => 
                String.Compare(ra.ResourceAppId, resourceAppId, StringComparison.OrdinalIgnoreCase) == 0);
            
            MsGraphResourceAccess accessFound = resourceAccessFilter?.ResourceAccess?.SingleOrDefault(ra => ra.Equals(resourceAccess));

            return accessFound != null;
        }

        /// <summary>
        /// This is the same lookup with a Scope entry: appId is matched against ResourceAppId, and
        /// resourceAppId becomes the entry Id.
        /// </summary>
        public static bool CheckRequiredDelegatedPermission(MsGraphApplication app, string appId, string resourceAppId)
        {
            MsGraphResourceAccess resourceAccess = new MsGraphResourceAccess
            {
                Id = resourceAppId,
                Type = "Scope"
            };
            
            MsGraphRequiredResourceAccess resourceAccessFilter = app.requiredResourceAccess?.SingleOrDefault(ra => 
                String.Compare(ra.ResourceAppId, appId, StringComparison.OrdinalIgnoreCase) == 0);
            
            MsGraphResourceAccess accessFound = resourceAccessFilter?.ResourceAccess?.SingleOrDefault(ra => ra.Equals(resourceAccess));

            return accessFound != null;
        }

        public static void AddRequiredPermissionToApplication(MsGraphApplication application, Permission reqPerm)
        {
            // The list is created on demand so that a first permission can be added to an
            // application that had none.
            if (application.requiredResourceAccess == null)
            {
                application.requiredResourceAccess = new System.Collections.Generic.List<MsGraphRequiredResourceAccess>();
            }

            MsGraphRequiredResourceAccess requiredResourceAccess = application.requiredResourceAccess
                .Where(r => r.ResourceAppId.Equals(reqPerm.ResourceId, StringComparison.OrdinalIgnoreCase))
                .SingleOrDefault();

            // There is no group for this resource yet, so one is added with an empty entry list to
            // receive the new entry.
            if (requiredResourceAccess == null)
            {
                requiredResourceAccess = new MsGraphRequiredResourceAccess
                {
                    ResourceAppId = reqPerm.ResourceId,
                    ResourceAccess = new System.Collections.Generic.List<MsGraphResourceAccess>()
                };
                application.requiredResourceAccess.Add(requiredResourceAccess);
            }

            string perm = GetResourceAccessType(reqPerm);

            MsGraphResourceAccess resourceAccess = requiredResourceAccess.ResourceAccess
                .Where(r => 
                    r.Id.Equals(reqPerm.Id, StringComparison.OrdinalIgnoreCase) &&
                    r.Type.Equals(perm, StringComparison.OrdinalIgnoreCase)
                ).SingleOrDefault();

            // An entry with the same id and type is left as it is, so adding twice keeps a single
            // entry; the same id under the other type counts as a separate entry.
            if (resourceAccess == null)
            {
                resourceAccess = new MsGraphResourceAccess()
                {
                    Id = reqPerm.Id,
                    Type = perm
                };
                requiredResourceAccess.ResourceAccess.Add(resourceAccess);
            }
        }

        public static void RemovePermissionFromApplication(MsGraphApplication application, Permission perm)
        {
            // Each missing level (no list, no group, no matching entry) turns the removal into a
            // no-op.
            if(application.requiredResourceAccess == null)
            {
                return;
            }

            MsGraphRequiredResourceAccess requiredResourceAccess = application.requiredResourceAccess
                .Where(r => r.ResourceAppId.Equals(perm.ResourceId, StringComparison.OrdinalIgnoreCase))
                .SingleOrDefault();

            if (requiredResourceAccess == null)
            {
                return;
            }

            string perm_auth = GetResourceAccessType(perm);

            MsGraphResourceAccess resourceAccess = requiredResourceAccess.ResourceAccess
                .Where(r =>
                    r.Id.Equals(perm.Id, StringComparison.OrdinalIgnoreCase) &&
                    r.Type.Equals(perm_auth, StringComparison.OrdinalIgnoreCase)
                ).SingleOrDefault();

            if (resourceAccess == null)
            {
                return;
            }

            requiredResourceAccess.ResourceAccess.Remove(resourceAccess);

            // Empty groups are dropped and an empty list becomes null, which undoes what the add
            // method created. For example, removing the only entry of the only group leaves
            // requiredResourceAccess null.
            if (requiredResourceAccess.ResourceAccess.Count == 0)
            {
                application.requiredResourceAccess.Remove(requiredResourceAccess);
                if (application.requiredResourceAccess.Count == 0)
                {
                    application.requiredResourceAccess = null;
                }
            }
        }

        /// <summary>
        /// An unsupported type throws here, before any entry is touched, but the add method may
        /// already have created the list and the group by then.
        /// </summary>
        private static string GetResourceAccessType(Permission perm)
        {
            if (perm.Type == PermissionType.Role)
            {
                return "Role";
            }
            if (perm.Type == PermissionType.Scope)
            {
                return "Scope";
            }

            throw new AzureApplicationException($"Unsupported permission type, {perm.Type}, detected for {perm.ResourceId} - {perm.Code}");
        }


        /// <summary>
        /// Filters applications on the appId property, while the password methods address the
        /// application by its ObjectId.
        /// </summary>
        public static MsGraphApplication GetApplication(IGraphApiConnection connection, string appId)
        {
            var applicationsApi = new MsGraphObjectsApi<MsGraphApplication>();
            return applicationsApi.GetByEqualFilter(connection, "appId", appId);
        }

        public static MsGraphPasswordCredential CreatePassword(IGraphApiConnection connection, MsGraphPasswordCredential credential, MsGraphApplication application)
        {
            // The action is posted under the application's own path, as in
            // RelativePath/ObjectId/addPassword, so ObjectId must be loaded.
            string requestUrl = $"{application.RelativePath}/{application.ObjectId}/addPassword";

            MsGraphPasswordCredentialRequest passwordRequest = new MsGraphPasswordCredentialRequest()
            {
                PasswordCredential = credential
            };

            return connection.Post<MsGraphPasswordCredentialRequest, MsGraphPasswordCredential>(passwordRequest, requestUrl);
        }

        public static void DeletePassword(IGraphApiConnection connection, string credentialKeyId, MsGraphApplication application)
        {
            string requestUrl = $"{application.RelativePath}/{application.ObjectId}/removePassword";
            // Only KeyId is set, and it picks the credential to remove; nothing is returned.
            var requestBody = new MsGraphPasswordCredential { KeyId = credentialKeyId };

            connection.Post<MsGraphPasswordCredential>(requestBody, requestUrl);
        }
    }
}
