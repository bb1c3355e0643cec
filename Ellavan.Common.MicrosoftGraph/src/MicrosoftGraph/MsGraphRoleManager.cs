/*
 * Reads and changes Microsoft Graph directory-role data: it compares role sets, lists the roles
 * held by a user or a service principal, and finds or creates a directory role by its template
 * name. Reads send GET requests through the connection and parse the JSON body into
 * MsGraphDirectoryRole objects. Writes build small JSON bodies by hand and POST them. To give a
 * principal a role, call GetDirectoryRole first, which creates the role from its template if none
 * exists. Then pass its result to AddRoleMember.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.MicrosoftGraph.Models;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.ObjectsApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Ellavan.Common.MicrosoftGraph
{
    public static class MsGraphRoleManager
    {
        /// <summary>
        /// All roles are required!
        /// </summary>
        /// <param name="roles">collection of assigned roles</param>
        /// <param name="neededRoles">collection of required roles</param>
        /// <returns>true if all specified roles were assigned to the object</returns>
        public static bool CheckAllRoles(ICollection<MsGraphDirectoryRole> roles, ICollection<MsGraphDirectoryRole> neededRoles)
        {
            // An empty neededRoles returns true. Otherwise each needed role must match an assigned
            // role by ObjectId parsed as a Guid, so upper- and lower-case forms of the same id
            // compare equal. A null or non-GUID ObjectId makes the Guid constructor throw. The
            // assigned roles are projected again for every needed role.
            foreach (var r in neededRoles)
            {
                if (!roles.Select(a => new Guid(a.ObjectId)).Contains(new Guid(r.ObjectId)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// At least one role of the 'neededRoles' collection is required!
        /// </summary>
        /// <param name="roles">collection of assigned roles</param>
        /// <param name="neededRoles">collection of roles</param>
        /// <returns>true if user in at least one role</returns>
        public static bool CheckAnyRole(ICollection<MsGraphDirectoryRole> roles, ICollection<MsGraphDirectoryRole> neededRoles){
            // Works the other way from CheckAllRoles: the first needed role found among the
            // assigned ones returns true, and an empty neededRoles gives false. The same Guid
            // parsing rules apply.
            foreach (var r in neededRoles)
            {
                if (roles.Select(a => new Guid(a.ObjectId)).Contains(new Guid(r.ObjectId)))
                    return true;
            }
            return false;
        }

        public static ICollection<MsGraphDirectoryRole> GetUserRoles(IGraphApiConnection gConn, string userName)
        {
            ICollection<MsGraphDirectoryRole> ret;

            var userApi = GraphObjectsApiFactory.GraphObjectsApiFactoryInstance.CreateGraphObjectsApi<AzureApi.Common.IGraphUser>(gConn);
            // userName is passed as the key to GetByObjectId. The memberOf path below uses the
            // ObjectId of the returned user, not the input string.
            var user = userApi.GetByObjectId(gConn, userName);

            // The microsoft.graph.directoryRole cast segment narrows memberOf to directory roles,
            // leaving out groups and other objects the user belongs to.
            var rolesResponse = gConn.Get($"v1.0/users/{user.ObjectId}/memberOf/microsoft.graph.directoryRole", null, null);

            var respStream = rolesResponse.GetResponseStream();
            // A response with no body raises an exception with no message instead of returning an
            // empty list.
            if (respStream == null)
                throw new InvalidOperationException();

            using (var reader = new StreamReader(respStream))
            {
                // ToList materializes the parsed roles before the reader, and with it the response
                // stream, is disposed.
                ret = MsGraphObjectsHelper.GetDirectoryRolesInternal(reader.ReadToEnd()).ToList();
            }
            return ret;
        }

        public static ICollection<MsGraphDirectoryRole> GetApplicationRoles(IGraphApiConnection gConn, string appId)
        {
            ICollection<MsGraphDirectoryRole> ret;

            // Same flow as GetUserRoles, but the member is the service principal found by
            // application id, and its ObjectId is what goes into the path.
            var svcPrincipal = MsGraphServicePrincipalHelper.GetServicePrincipalByAppId(gConn, appId);
            var rolesResponse = gConn.Get($"v1.0/servicePrincipals/{svcPrincipal.ObjectId}/memberOf/microsoft.graph.directoryRole", null, null);

            var respStream = rolesResponse.GetResponseStream();
            if (respStream == null)
                throw new InvalidOperationException();

            using (var reader = new StreamReader(respStream))
            {
                ret = MsGraphObjectsHelper.GetDirectoryRolesInternal(reader.ReadToEnd()).ToList();
            }
            return ret;
        }
        public static ICollection<MsGraphDirectoryRole> GetAllRoles(IGraphApiConnection gConn)
        {
            return GraphObjectsApiFactory.GraphObjectsApiFactoryInstance.CreateGraphObjectsApi<MsGraphDirectoryRole>(gConn).GetAll(gConn).ToList();
        }

        public static MsGraphDirectoryRole GetDirectoryRole(IGraphApiConnection connection, String roleName)
        {
            var r = new MsGraphObjectsApi<MsGraphDirectoryRoleTemplate>();

            var roleTemplates = r.GetAll(connection);
            // Templates are matched on display name, ignoring case. SingleOrDefault throws if two
            // templates share the name, and no match is traced and turned into a generic
            // exception.
            var roleTemplate =
                roleTemplates.SingleOrDefault(
                    a => string.Compare(a.DisplayName, roleName, StringComparison.OrdinalIgnoreCase) == 0);
            if (roleTemplate == null)
            {
                Trace.TraceError("Can not get directory role: " + roleName);
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }

            var dRoles = new MsGraphObjectsApi<MsGraphDirectoryRole>();

            var allRoles = dRoles.GetAll(connection);
            // A directory role is linked to its template through roleTemplateId, compared
            // case-insensitively with the template's ObjectId. A null list is treated as no match.
            var role = allRoles?.SingleOrDefault(a =>
                string.Compare(a.roleTemplateId, roleTemplate.ObjectId, StringComparison.OrdinalIgnoreCase) == 0);

            // A missing role is created from the template instead of being returned as null.
            return role ?? AddRole(connection, roleTemplate.ObjectId);
        }

        private static MsGraphDirectoryRole AddRole(IGraphApiConnection connection, string roleTemplateId)
        {
            // Builds the JSON by concatenation. For template id T the body is an opening brace,
            // the line "roleTemplateId": "T", then a closing brace.
            var body = "{" + Environment.NewLine;
            body += @"""roleTemplateId"": " + @""""+roleTemplateId+@""" " + Environment.NewLine;
            body += @" }";

            var bodyData = Encoding.UTF8.GetBytes(body);

            using (var response = connection.Post(@"v1.0/directoryRoles", bodyData))
            {
                using (var respStream = response.GetResponseStream())
                {
                    // The created role is read from the POST response body with the data-contract
                    // serializer. The stream and then the response are disposed.
                    var jsonFormatter = new DataContractJsonSerializer(typeof(MsGraphDirectoryRole));
                    return (MsGraphDirectoryRole)(jsonFormatter.ReadObject(respStream));
                }
            }
        }

        public static void AddRoleMember(IGraphApiConnection connection, MsGraphDirectoryRole requiredRole, MsGraphServicePrincipal svc)
        {
            // Microsoft Graph adds a member through the members/$ref reference path.
            var endpoint = @"v1.0/directoryRoles/" + requiredRole.ObjectId + @"/members/$ref";

            // Membership is added by an @odata.id reference to the principal's directoryObjects
            // URL, not by an embedded object. The closing brace is appended after the string.
            var bodyPart = @"""@odata.id"": ""https://graph.microsoft.com/v1.0/directoryObjects/"+svc.ObjectId+@"""";
            // For object id X the body is an opening brace, the line "@odata.id":
            // ".../directoryObjects/X", then a closing brace.
            var body = "{" + Environment.NewLine + bodyPart + Environment.NewLine + @" }";

            var bodyData = Encoding.UTF8.GetBytes(body);
            // The response body is not read; the using block only releases the response.
            using(var response = connection.Post(endpoint, bodyData))
            { }
        }
    }
}
