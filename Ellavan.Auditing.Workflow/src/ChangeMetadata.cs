/*
 * Property bag passed with each item during conversion; AuditCoreChangesUploader fills the system,
 * object, name and item fields from the session and leaves both membership ids unset.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
    /// <summary>
    /// Describes the origin of uploaded changes.
    /// </summary>
    public class ChangeMetadata
    {
        public Guid AuditSystemGuid { get; set; }

        public Guid ManagedObjectGuid { get; set; }

        public String ManagedObjectDisplayName { get; set; }

        public Guid MembershipAccountId { get; set; }

        public Guid ObjectMembershipId { get; set; }

        public String AuditItemValue { get; set; }

        public String AuditItemType { get; set; }
    }
}
