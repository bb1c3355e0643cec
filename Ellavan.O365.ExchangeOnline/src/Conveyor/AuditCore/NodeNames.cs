// Missing from the tree; written from its callers (Conveyor/AuditCore: ExchangeOnlineChangeToNodeConverter,
// SubjectToNodeConverter): the node types and attribute names of a change node. Their values stand
// nowhere in the tree and are not recreated: each name stands as its own text (the stand-in rule).
namespace Ellavan.O365.ExchangeOnline.Conveyor.AuditCore
{
    internal static class NodeNames
    {
        internal const string AttChangeAccountId = "AttChangeAccountId";
        internal const string AttChangeAction = "AttChangeAction";
        internal const string AttChangeAuditItemType = "AttChangeAuditItemType";
        internal const string AttChangeAuditItemValue = "AttChangeAuditItemValue";
        internal const string AttChangeAuditSystemGuid = "AttChangeAuditSystemGuid";
        internal const string AttChangeChangeTimeInFileTimeFormat = "AttChangeChangeTimeInFileTimeFormat";
        internal const string AttChangeDetailPropertyName = "AttChangeDetailPropertyName";
        internal const string AttChangeDetailPropertyNameInternal = "AttChangeDetailPropertyNameInternal";
        internal const string AttChangeDetailPropertyValue = "AttChangeDetailPropertyValue";
        internal const string AttChangeDuplicateId = "AttChangeDuplicateId";
        internal const string AttChangeManagedObjectDisplayName = "AttChangeManagedObjectDisplayName";
        internal const string AttChangeManagedObjectGuid = "AttChangeManagedObjectGuid";
        internal const string AttChangeModificationTimeInFileTimeFormat = "AttChangeModificationTimeInFileTimeFormat";
        internal const string AttChangeObjectMembershipId = "AttChangeObjectMembershipId";
        internal const string AttChangeObjectPath = "AttChangeObjectPath";
        internal const string AttChangeObjectType = "AttChangeObjectType";
        internal const string AttChangeOrigin = "AttChangeOrigin";
        internal const string AttChangeWhoId = "AttChangeWhoId";
        internal const string AttChangeWhoName = "AttChangeWhoName";
        internal const string AttSubjectUserIp = "AttSubjectUserIp";
        internal const string AttSubjectUserMac = "AttSubjectUserMac";
        internal const string ChangeDeatailCurrentValue = "ChangeDeatailCurrentValue";
        internal const string ChangeDeatailPreviousValue = "ChangeDeatailPreviousValue";
        internal const string ChangeDetailCollection = "ChangeDetailCollection";
        internal const string ChangeDetailString = "ChangeDetailString";
        internal const string ChangeDetailUid = "ChangeDetailUid";
        internal const string ChangeWho = "ChangeWho";
        internal const string ChangeWhoSession = "ChangeWhoSession";
        internal const string ChangeWhoSessionName = "ChangeWhoSessionName";
        internal const string CollectionChangeDetails = "CollectionChangeDetails";
        internal const string CollectionObjectProperties = "CollectionObjectProperties";
        internal const string NodeChange = "NodeChange";
    }
}
