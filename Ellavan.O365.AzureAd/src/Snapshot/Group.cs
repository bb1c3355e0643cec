/*
 * Holds one Azure AD group as read from a snapshot: settable name, description, mail and flag
 * properties, a list of type strings, member ids and creation time, plus a read-only list of
 * richer member records. GroupConverter fills all of these except MembersEx, and
 * GroupMembershipCreator copies DisplayName and ObjectId into a GroupMembership.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System;
    using System.Collections.Generic;

    public class Group : AzureAdObject
    {
        private string displayName;

        private string description;

        private string mail;

        private bool securityEnabled;

        private bool mailEnabled;

        /// <summary>
        /// Starts empty, but the GroupTypes setter can replace it with any list, including null.
        /// </summary>
        private System.Collections.Generic.List<string> groupTypes = new List<string>();

        /// <summary>
        /// Holds member object ids only; GroupConverter never adds entries that fail Guid parsing.
        /// </summary>
        private System.Collections.Generic.List<Guid> members = new List<Guid>();

        /// <summary>
        /// Readonly and exposed without a setter, so callers can change its contents but never
        /// replace the list itself.
        /// </summary>
        private readonly System.Collections.Generic.List<GroupMember> membersEx = new System.Collections.Generic.List<GroupMember>();

        private System.DateTimeOffset createdDateTime;

        /// <summary>
        /// The parameterless constructor leaves the text fields null, the flags false and
        /// CreatedDateTime at default(DateTimeOffset).
        /// </summary>
        public Group()
        {
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        public string Mail
        {
            get
            {
                return this.mail;
            }

            set
            {
                this.mail = value;
            }
        }

        public bool SecurityEnabled
        {
            get
            {
                return this.securityEnabled;
            }

            set
            {
                this.securityEnabled = value;
            }
        }

        public bool MailEnabled
        {
            get
            {
                return this.mailEnabled;
            }

            set
            {
                this.mailEnabled = value;
            }
        }

        public System.Collections.Generic.List<string> GroupTypes
        {
            get
            {
                return this.groupTypes;
            }

            set
            {
                this.groupTypes = value;
            }
        }

        public System.Collections.Generic.List<Guid> Members
        {
            get
            {
                return this.members;
            }

            set
            {
                this.members = value;
            }
        }

        /// <summary>
        ///     Gets or sets the date and time the group was created.
        /// </summary>
        public System.DateTimeOffset CreatedDateTime
        {
            get
            {
                return this.createdDateTime;
            }

            set
            {
                this.createdDateTime = value;
            }
        }

        /// <summary>
        /// Returns the same list instance on every call.
        /// </summary>
        public System.Collections.Generic.List<GroupMember> MembersEx
        {
            get
            {
                return this.membersEx;
            }
        }
    }
}
