/*
 * Describes one member of one group. Both sides are identified by name and SID, along with the
 * member's type and a disabled flag. Each property just reads or writes its backing field with no
 * checks, so any value is accepted and kept as given, including null strings.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ReportAudit;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.DataAccess;
using Ellavan.AuditCoreHelpers.Logger;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.Common.Services;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services.Common;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.AicIntegration
{
    internal class AicGroupMembership
    {
        /// <summary>
        /// The string fields start as null, because no constructor assigns them.
        /// </summary>
        private string groupName;
        private string groupSid;
        private string memberName;
        private string memberDisplayName;
        private string memberSid;
        /// <summary>
        /// Holds the enum's default value until a value is assigned.
        /// </summary>
        private AicMemberType memberType;
        /// <summary>
        /// Defaults to false, so an entry that is never marked counts as not disabled.
        /// </summary>
        private bool isDisabled;
        /// <summary>
        /// Setters store values unchanged, with no trimming, case folding or null check, so code
        /// that compares names later sees exactly what was assigned.
        /// </summary>
        public string GroupName
        {
            get
            {
                return this.groupName;
            }

            set
            {
                this.groupName = value;
            }
        }
        /// <summary>
        /// The SID is kept as plain text and never parsed here, so a malformed value is accepted.
        /// </summary>
        public string GroupSid
        {
            get
            {
                return this.groupSid;
            }

            set
            {
                this.groupSid = value;
            }
        }
        public string MemberName
        {
            get
            {
                return this.memberName;
            }

            set
            {
                this.memberName = value;
            }
        }
        public string MemberDisplayName
        {
            get
            {
                return this.memberDisplayName;
            }

            set
            {
                this.memberDisplayName = value;
            }
        }
        /// <summary>
        /// Held as text like GroupSid; nothing checks that the value has a valid SID format.
        /// </summary>
        public string MemberSid
        {
            get
            {
                return this.memberSid;
            }

            set
            {
                this.memberSid = value;
            }
        }
        public AicMemberType MemberType
        {
            get
            {
                return this.memberType;
            }

            set
            {
                this.memberType = value;
            }
        }
        public bool IsDisabled
        {
            get
            {
                return this.isDisabled;
            }

            set
            {
                this.isDisabled = value;
            }
        }
    }
}
