// Lost from the tree; written from MaapiAzureAdConverter: the field names of an Azure AD record of the Office 365 Management Activity API (its published schema), the identity type codes of its Actor/Target entries and its event type codes. Where the name is no field of that schema (a result status or a name the converter gives), the key stands as text.
namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal static class AzureAdAuditData
    {
        internal const string TimeGenerated = "CreationTime";
        internal const string ObjectId = "ObjectId";
        internal const string Id = "Id";
        internal const string UserId = "UserId";
        internal const string OperationType = "AzureActiveDirectoryEventType";
        internal const string Workload = "Workload";
        internal const string ResultStatus = "ResultStatus";
        internal const string Operation = "Operation";
        internal const string ClientIp = "ClientIP";
        internal const string UserKey = "UserKey";
        internal const string Error = "LogonError";
        internal const string UserType = "UserType";
        internal const string ModifiedProperties = "ModifiedProperties";
        internal const string Actor = "Actor";
        internal const string Target = "Target";
        internal const string ExtendedProperties = "ExtendedProperties";
        internal const string AccountId = "ID";
        internal const string Type = "Type";
        internal const string Name = "Name";
        internal const string DeviceProperties = "DeviceProperties";
        internal const string ModifiedExtendedProperties = "ModifiedExtendedProperties";
        internal const string Success = "Success";
        internal const string Succeeded = "Succeeded";
        internal const string DisabledAccount = "DisabledAccount";
        internal const string AuthenticationDetail = "AuthenticationDetail";
        // The Actor name of a record made by an application (101's MicrosoftGraphEventFilter drops
        // team updates by it), as the management API writes it.
        internal const string AppValueOfActor = "Application";
    }
    internal static class Aad
    {
        /// <summary>The identity type of an Actor/Target entry (IdentityType: Claim, Name, Other, PUID, SPN, UPN).</summary>
        internal enum RecordType { UserGuid = 0, UserName = 1, SharePointGuid = 2, Puid = 3, ServicePrincipalName = 4, PrincipalName = 5 }
    
        /// <summary>AzureActiveDirectoryEventType: 1 is an audit (change) event.</summary>
        internal enum OperationType { Modify = 1 }
    }
}
