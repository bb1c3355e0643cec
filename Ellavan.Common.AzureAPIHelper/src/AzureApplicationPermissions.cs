// Written from the callers (AppPermissionRequirementVerifier, RoleRequirementVerifier,
// ApplicationMetadata, TeamsCollectorCreationSource, AzureDelegatedAppCreationSource): what each
// kind of collector application must be granted. A pair is a service id and a permission name from
// GraphApiConstants; the mail permission of the state-in-time collector comes from the cloud's
// endpoint configuration (051), since national clouds name it differently.
using System.Collections.Generic;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.Common.AzureApiHelper
{
    /// <summary>Delegated permissions, by application type. A new list on each call.</summary>
    public static class AzureApplicationPermissions
    {
        public static List<KeyValuePair<string, string>> GetPermissions(AzureApplicationType type)
        {
            var result = new List<KeyValuePair<string, string>>
            {
                Pair(GraphApiConstants.AzureADid, GraphApiConstants.AzureADid_ReadAll),
                Pair(GraphApiConstants.MicrosoftGraphId, GraphApiConstants.MsGraphDirectoryReadAll)
            };
            if (type == AzureApplicationType.Teams)
            {
                result.Add(Pair(GraphApiConstants.MicrosoftGraphId, GraphApiConstants.MsGraphTeamMemberReadAll));
            }
            return result;
        }

        internal static KeyValuePair<string, string> Pair(string serviceId, string permission)
        {
            return new KeyValuePair<string, string>(serviceId, permission);
        }
    }

    /// <summary>Application permissions, by application type. A new list on each call.</summary>
    public static class AzureApplicationRoles
    {
        /// <summary>
        /// permissions may be null for every type but ExchangeOnlineStateInTime, whose mail
        /// permission is read from it.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetRoles(AzureApplicationType type, ApiEndpointPermissions permissions)
        {
            switch (type)
            {
                case AzureApplicationType.ExchangeOnline:
                    return new List<KeyValuePair<string, string>>
                    {
                        AzureApplicationPermissions.Pair(GraphApiConstants.ManagementAPIid, GraphApiConstants.ManagementAPIClaimId_ActivityFeed),
                        AzureApplicationPermissions.Pair(GraphApiConstants.AzureADid, GraphApiConstants.AzureADid_ReadAll)
                    };
                case AzureApplicationType.AzureAd:
                    return new List<KeyValuePair<string, string>>
                    {
                        AzureApplicationPermissions.Pair(GraphApiConstants.ManagementAPIid, GraphApiConstants.ManagementAPIClaimId_ActivityFeed),
                        AzureApplicationPermissions.Pair(GraphApiConstants.AzureADid, GraphApiConstants.AzureADid_ReadAll),
                        AzureApplicationPermissions.Pair(GraphApiConstants.MicrosoftGraphId, GraphApiConstants.MsGraphAuditLogReadAll)
                    };
                case AzureApplicationType.ExchangeOnlineStateInTime:
                    return new List<KeyValuePair<string, string>>
                    {
                        AzureApplicationPermissions.Pair(GraphApiConstants.MicrosoftGraphId, GraphApiConstants.MsGraphDirectoryReadAll),
                        AzureApplicationPermissions.Pair(GraphApiConstants.MicrosoftGraphId, permissions.ExchangeOnlineStateInTimeMailReadPermission)
                    };
                case AzureApplicationType.ExchangeOnlinePowershell:
                    return new List<KeyValuePair<string, string>>
                    {
                        AzureApplicationPermissions.Pair(GraphApiConstants.ExchangeOnlineId, GraphApiConstants.ExchangeManageAsApp),
                        AzureApplicationPermissions.Pair(GraphApiConstants.AzureADid, GraphApiConstants.AzureADid_ReadAll)
                    };
                case AzureApplicationType.Teams:
                    return new List<KeyValuePair<string, string>>
                    {
                        AzureApplicationPermissions.Pair(GraphApiConstants.MicrosoftGraphId, GraphApiConstants.MsGraphDirectoryReadAll),
                        AzureApplicationPermissions.Pair(GraphApiConstants.MicrosoftGraphId, GraphApiConstants.MsGraphTeamMemberReadAll)
                    };
            }
            return new List<KeyValuePair<string, string>>();
        }
    }

    /// <summary>Directory roles the application's service principal must hold.</summary>
    public static class AzureApplicationRoleNames
    {
        public static IEnumerable<string> GetRoles(AzureApplicationType type)
        {
            // Exchange Online PowerShell run as an application needs the Exchange administrator role.
            return type == AzureApplicationType.ExchangeOnlinePowershell
                ? new[] { "Exchange Administrator" }
                : new string[0];
        }
    }

    public static class AzureApplicationTypeExtensions
    {
        public static List<KeyValuePair<string, string>> GetRequiredApplicationPermissions(this AzureApplicationType type, ApiEndpointPermissions permissions)
        {
            return AzureApplicationRoles.GetRoles(type, permissions);
        }
    }

    public static class AzureApplicationMetadataHelper
    {
        public static List<KeyValuePair<string, string>> GetRequiredApplicationPermissions(AzureApplicationType type, ApiEndpointPermissions permissions)
        {
            return AzureApplicationRoles.GetRoles(type, permissions);
        }
    }

    public static class CollectorApplicationPermissionModeller
    {
        public static List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions(AzureApplicationType type)
        {
            return AzureApplicationPermissions.GetPermissions(type);
        }
    }
}
