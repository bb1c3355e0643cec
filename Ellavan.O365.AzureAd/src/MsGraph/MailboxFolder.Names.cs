// The lost halves of MailboxFolderCollector and MailboxFolderBatchedCollectorTest: the Microsoft Graph mailFolder property names (its published schema) and, as key text (hidden strings), their request patterns and messages.
namespace Ellavan.O365.AzureAd.MsGraph
{
    public partial class MailboxFolderCollector
    {
        internal const string HexIdOfDisabledSecurityFolderGraphConst = "HexIdOfDisabledSecurityFolderGraphConst";
        internal const string HexIdOfDisabledRulesFolderGraphConst = "HexIdOfDisabledRulesFolderGraphConst";
        internal const string GetMailboxRootFolderUriPatternGraphConst = "GetMailboxRootFolderUriPatternGraphConst";
        internal const string GetMailboxSubFolderUriPatternGraphConst = "GetMailboxSubFolderUriPatternGraphConst";
        internal const string GetSpecificSubFolderUriPatternGraphConst = "GetSpecificSubFolderUriPatternGraphConst";
        internal const string NoRootFolderForMailboxMessage = "NoRootFolderForMailboxMessage";
        internal const string InternalErrorCollectMailboxFolderMessage = "InternalErrorCollectMailboxFolderMessage";
    }
    public partial class MailboxFolderBatchedCollectorTest
    {
        internal const string HexIdOfDisabledSecurityFolderGraphConst = "HexIdOfDisabledSecurityFolderGraphConst";
        internal const string HexIdOfDisabledRulesFolderGraphConst = "HexIdOfDisabledRulesFolderGraphConst";
        internal const string GetMailboxRootFolderUriPatternGraphConst = "GetMailboxRootFolderUriPatternGraphConst";
        internal const string GetMailboxSubFolderUriPatternGraphConst = "GetMailboxSubFolderUriPatternGraphConst";
        internal const string GetSpecificSubFolderUriPatternGraphConst = "GetSpecificSubFolderUriPatternGraphConst";
        internal const string NoRootFolderForMailboxMessage = "NoRootFolderForMailboxMessage";
        internal const string NoSubFoldersForRootMessage = "NoSubFoldersForRootMessage";
        internal const string InternalErrorCollectMailboxFolderMessage = "InternalErrorCollectMailboxFolderMessage";
        internal const string IdGraphConst = "id";
        internal const string DisplayNameGraphConst = "displayName";
        internal const string ParentFolderIdGraphConst = "parentFolderId";
        internal const string ChildFolderCountGraphConst = "childFolderCount";
        internal const string UnreadItemCountGraphConst = "unreadItemCount";
        internal const string TotalItemCountGraphConst = "totalItemCount";
        internal const string ODataTypeGraphConst = "@odata.type";
        internal const string ValueGraphConst = "value";
        internal const string WellKnownNameGraphConst = "wellKnownName";
        internal const string SingleValueExtendedPropertiesGraphConst = "singleValueExtendedProperties";
    }
    public partial class MsGraphAuditLogCollectorManager
    {
        internal const string BatchingParametersFormatMessageTmpl = "BatchingParametersFormatMessageTmpl";
        internal const string BatchingParametersMessageTmpl = "BatchingParametersMessageTmpl";
        internal const string IntervalIsSmallMessage = "IntervalIsSmallMessage";
        internal const string ExceptionWasThrownMessage = "ExceptionWasThrownMessage";
        internal const string MailboxAccessedAuditLogOperationCodeUriPart = "MailboxAccessedAuditLogOperationCodeUriPart";
        internal const string MerlotSubscriptionId = "MerlotSubscriptionId";
    }
}
namespace Ellavan.O365.AzureAd.MsGraph.Membership
{
    public partial class MsGraphMembershipResolver
    {
        internal const string MembershipAsMsGraphPropertyNameMembership = "MembershipAsMsGraphPropertyNameMembership";
        internal const string InternalErrorResolveMembershipMessage = "InternalErrorResolveMembershipMessage";
    }
}
