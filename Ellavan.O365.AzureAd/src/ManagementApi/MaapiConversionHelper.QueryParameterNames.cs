// Added: lost from MaapiConversionHelper; written from its caller (MaapiExchangeConverter): the
// field names of an Exchange record of the Office 365 Management Activity API, each named as the
// field it stands for.
namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal static partial class MaapiConversionHelper
    {
        internal static class QueryParameterNames
        {
            public const string AffectedItems = "AffectedItems";
            public const string ClientInfoString = "ClientInfoString";
            public const string ClientIpAddress = "ClientIpAddress";
            public const string ClientMachineName = "ClientMachineName";
            public const string ClientProcessName = "ClientProcessName";
            public const string ClientVersion = "ClientVersion";
            public const string CreationTime = "CreationTime";
            public const string CrossMailboxOperation = "CrossMailboxOperation";
            public const string DestFolder = "DestFolder";
            public const string ExternalAccess = "ExternalAccess";
            public const string Folder = "Folder";
            public const string Folders = "Folders";
            public const string Item = "Item";
            public const string LogonType = "LogonType";
            public const string LogonUserDisplayName = "LogonUserDisplayName";
            public const string LogonUserSid = "LogonUserSid";
            public const string MailboxGuid = "MailboxGuid";
            public const string MailboxOwnerSid = "MailboxOwnerSid";
            public const string MailboxOwnerUpn = "MailboxOwnerUpn";
            public const string ObjectId = "ObjectId";
            public const string Operation = "Operation";
            public const string OrganizationId = "OrganizationId";
            public const string OrganizationName = "OrganizationName";
            public const string OriginatingServer = "OriginatingServer";
            public const string Parameters = "Parameters";
            public const string RecordType = "RecordType";
            public const string ResultStatus = "ResultStatus";
            public const string SendAsUserMailboxGuid = "SendAsUserMailboxGuid";
            public const string SendAsUserSmtp = "SendAsUserSmtp";
            public const string SendOnBehalfOfUserMailboxGuid = "SendOnBehalfOfUserMailboxGuid";
            public const string SendOnBehalfOfUserSmtp = "SendOnBehalfOfUserSmtp";
            public const string UserId = "UserId";
            public const string UserKey = "UserKey";
            public const string UserType = "UserType";
            public const string Workload = "Workload";
        }
    }
}
