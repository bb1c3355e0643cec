using System;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    /// <summary>
    /// Missing from the tree; written from its callers (115 PermissionCollectorWorkerCreator,
    /// GroupSubjectStorageFactory, MailboxMembershipCollector; 111's permission managers): a group
    /// seen as a permission trustee, kept in the group-subject store as JSON.
    /// </summary>
    public class Subject
    {
        public Guid ExchangeObjectId { get; set; }

        public string ObjectType { get; set; }

        public string UserFriendlyName { get; set; }

        public string Sid { get; set; }

        public string Name { get; set; }

        public string UserPrincipalName { get; set; }
    }
}
