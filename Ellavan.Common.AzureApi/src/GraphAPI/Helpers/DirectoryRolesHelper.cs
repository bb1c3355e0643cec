using Ellavan.Common.AzureApi.GraphApi.Models;
using Ellavan.Common.AzureApi.Resources;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Ellavan.Common.AzureApi.GraphApi.Helpers
{
#if !SMARTAPI_V_3_4
    /// <summary>
    /// See http://msdn.microsoft.com/en-us/library/azure/dn151678.aspx
    /// </summary>
    public class DirectoryRolesHelper
    {
        public const string DirectoryReadersRoleTemplateName = "Directory Readers";
        public const string DirectoryCompanyAdministratorsTemplateName = "Global Administrator";
        public const string DirectorySecurityReadersTemplateName = "Security Reader";
        public const string DirectorySecurityAdministratorTemplateName = "Security Administrator";

        public static DirectoryRole VerifyDirectoryReadersRoleExists(IGraphApiConnection gConn)
        {
            return VerifyDirectoryRoleExists(gConn, DirectoryReadersRoleTemplateName);
        }

        public static DirectoryRole VerifyCompanyAdministratorRoleExists(IGraphApiConnection gConn)
        {
            return VerifyDirectoryRoleExists(gConn, DirectoryCompanyAdministratorsTemplateName);
        }

        private static DirectoryRole VerifyDirectoryRoleExists(IGraphApiConnection gConn, string templateDisplayName)
        {
            var roleTemplate = GraphObjectsHelper.GetAll<DirectoryRoleTemplate>(gConn).SingleOrDefault(x => string.Compare(x.DisplayName, templateDisplayName, StringComparison.OrdinalIgnoreCase) == 0);
            if (roleTemplate == null)
            {
                Trace.TraceError("Expected directory role template object not found, look at https://msdn.microsoft.com/en-us/library/azure/dn151678.aspx for more details: " + templateDisplayName);
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }

            var directoryRole = GraphObjectsHelper.GetAll<DirectoryRole>(gConn)?.SingleOrDefault(x => string.Compare(x.roleTemplateId, roleTemplate.ObjectId, StringComparison.OrdinalIgnoreCase) == 0);
            if (directoryRole == null)
            {
                // we have to activate it according with read-write scenario if required.
                directoryRole = ActivateDirectoryRole(gConn, roleTemplate.ObjectId);
            }

            if (directoryRole.roleDisabled.HasValue && directoryRole.roleDisabled.Value)
            {
                // the role is disabled
                directoryRole.roleDisabled = false;
                Trace.TraceError("Directory role is disabled: " + templateDisplayName);
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
            return directoryRole;
        }

        // an operation is not idempotent,
        // so must be used only if required.
        private static DirectoryRole ActivateDirectoryRole(IGraphApiConnection gConn, string roleTemplateId)
        {
            var bodyTemplate = "{" + Environment.NewLine;
            bodyTemplate += " \"roleTemplateId\": \"" + roleTemplateId + "\"" + Environment.NewLine;
            bodyTemplate += "}";
            var bytesBody = Encoding.UTF8.GetBytes(bodyTemplate);

            using (var httpResponse = gConn.Post("DirectoryRoles/", bytesBody))
            {
                using (var stream = httpResponse.GetResponseStream())
                {
                    var jsonSerializer = new DataContractJsonSerializer(typeof(DirectoryRole));
                    return (DirectoryRole)jsonSerializer.ReadObject(stream);
                }
            }
        }

        public static void AddRoleMember(GraphApiConnection gConn, DirectoryRole role, string memberId)
        {
            var urlTemplate = "DirectoryRoles/" + string.Format("{0}/$links/members", role.ObjectId);
            var addMemberLinkRequest = string.Format("\"url\": \"{0}/{1}/directoryObjects/{2}\"",
                gConn.AzureADGraphEndpoint,
                gConn.Tenant,
                memberId);
            var bodyTemplate = "{" + Environment.NewLine;
            bodyTemplate += addMemberLinkRequest + Environment.NewLine;
            bodyTemplate += "}";
            var bytesBody = Encoding.UTF8.GetBytes(bodyTemplate);

            using (var httpResponse = gConn.Post(urlTemplate, bytesBody))
            {
            }
        }
    }
#endif
}
