/*
 * Holds one mailbox folder and its descendants as a tree, with DataMember names fixing the
 * serialized keys. Childs starts as an empty list so child folders can be added straight away
 * without a null check. The count properties are plain stored values and are not recomputed from
 * Childs.
 */
using Ellavan.Common.AzureApi.GraphApi.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.AzureAd.MsGraph
{
    /// <summary>
    /// Mailbox folder representation model.
    /// </summary>
    public class MailboxFolder
    {
        [DataMember(Name = "objectType", IsRequired = false)]
        public string ObjectType { get; set; }

        [DataMember(Name = "id", IsRequired = false)]
        public string ObjectId { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "mailboxGuid")]
        public Guid MailboxGuid { get; set; }

        [DataMember(Name = "securityDescriptorSddl")]
        public string SecurityDescriptorSddl { get; set; }

        [DataMember(Name = "parentFolderId")]
        public string ParentFolderId { get; set; }

        [DataMember(Name = "childFolderCount")]
        public int ChildFolderCount { get; set; }

        [DataMember(Name = "unreadItemCount")]
        public int UnreadItemCount { get; set; }

        [DataMember(Name = "totalItemCount")]
        public int TotalItemCount { get; set; }

        [DataMember(Name = "wellKnownName")]
        public string WellKnownName { get; set; }

        /// <summary>
        /// The key is spelled "childs", so serialized data must use that exact name for children to
        /// map here.
        /// </summary>
        [DataMember(Name = "childs")]
        public List<MailboxFolder> Childs { get; set; } = new List<MailboxFolder>();
    }
}
